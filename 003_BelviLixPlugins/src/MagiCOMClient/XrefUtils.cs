using System;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;

using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System.IO;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows.Data;

namespace BelviLix.Plugins.MagiCOMClient
{
    using Application = Autodesk.AutoCAD.ApplicationServices.Application;

    public class XrefUtils
    {
        /// <summary>
        /// Read xref path.
        /// </summary>
        /// <param name="objId">Object id.</param>
        public static String ReadXrefPath(ObjectId objId)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (Transaction transaction = doc.TransactionManager.StartTransaction())
            {
                BlockReference blockReference = transaction.GetObject(objId, OpenMode.ForRead, false) as BlockReference;
                if (blockReference != null)
                {
                    BlockTableRecord xref = transaction.GetObject(blockReference.BlockTableRecord, OpenMode.ForRead, false) as BlockTableRecord;
                    if (xref != null)
                    {
                        String xrefPath = xref.PathName;
                        if (xrefPath.Contains(@".\"))
                        {
                            // This is relative xref path.
                            // Need to resolve the relative pathname
                            Directory.SetCurrentDirectory(Path.GetDirectoryName(doc.Database.Filename));
                            xrefPath = Path.GetFullPath(xrefPath);
                        }
                        return xrefPath;
                    }
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Do passed in functionality for xref.
        /// </summary>
        /// <param name="file">File path of Xref.</param>
        /// <param name="readObjectsFromXref">Function to do</param>
        /// <param name="args">Argument for readObjectsFromXref.</param>
        public static object OpenXref(
  String file,
  Func<object, object> readObjectsFromXref,
  object args)
        {
            // Access the document manager.
            DocumentCollection docCollection
              = Application.DocumentManager;
            object result = null;
            // Ask AutoCAD to execute our code in application context.
            docCollection.ExecuteInApplicationContext((userData) =>
            {
                try
                {

                    // Remember the current document
                    Document current = docCollection.CurrentDocument;

                    // Get the Document object...
                    Document setCurrent = null;

                    // Loop through all open documents.
                    // Is "file" among them?
                    foreach (Document docX in docCollection)
                    {
                        if (docX.Name == file)
                        {
                            // We found it, it was already open.
                            // Keep doc X opened.
                            setCurrent = docX;
                            break;
                        }
                    }
                    
                    var fileOpen = false;

                    // If we don't have a current doc then open 
                    if (setCurrent == null)
                    {
                        // Open the inactive document
                        docCollection.AppContextOpenDocument(userData as string);
                        fileOpen = true;
                    }
                    else
                    {
                        // Switch current doc context to setCurrent if not 'inactive'
                        docCollection.CurrentDocument = setCurrent;
                        docCollection.MdiActiveDocument = setCurrent;
                    }

                    // UPDATES THE CURRENT DOCUMENT VARIABLE
                    Document curDoc = docCollection.CurrentDocument;
                    try
                    {
                        using (curDoc.LockDocument())
                        {

                            // PERFORM USE OF CURRENT DOCUMENT
                            result = readObjectsFromXref.DynamicInvoke(new object[] { args });
                        }
                    }
                    finally
                    {
                        if (fileOpen)
                        {
                            // Close it
                            curDoc.CloseAndDiscard();
                        }
                        else
                        {
                            // set back current
                            docCollection.CurrentDocument = current;
                            docCollection.MdiActiveDocument = current;

                        }
                    }

                }
                catch (System.Exception e)
                {
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(e.ToString());
                }
            }, file);
            return result;
        }
    }
}
