/*
 * Base class for test classes that need an AutoCAD drawing. Its constructor creates a new document
 * and makes it the active one, so every test instance starts from its own drawing. AddLine adds a
 * line to model space and returns the line's handle. The assembly attribute turns off parallel
 * test runs because the active document is shared static state.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelviLix.Plugins.Tests
{
    /// <summary>
    /// Gives each test a new active drawing of the AutoCAD stand-in.
    /// </summary>
    public abstract class AcadDocumentFixture
    {
        protected AcadDocumentFixture()
        {
            Document = new Document("Test.dwg");
            Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument = Document;
        }

        protected Document Document { get; }

        protected string AddLine(double length)
        {
            Database db = Document.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead))[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                var line = new Line(Point3d.Origin, new Point3d(length, 0, 0));
                space.AppendEntity(line);
                tr.AddNewlyCreatedDBObject(line, true);
                tr.Commit();
                // The handle comes back as its hexadecimal text, which the tests parse back with
                // base 16.
                return line.Handle.ToString();
            }
        }
    }
}
