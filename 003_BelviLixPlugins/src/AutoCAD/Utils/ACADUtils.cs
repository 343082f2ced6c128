/*
 * Static helpers that drive the active AutoCAD document: prompting for points, distances and
 * selections, creating and erasing entities, inserting blocks from DXF files, exploding blocks,
 * and converting points, vectors and matrices between AutoCAD geometry and WPF Media3D types. Most
 * methods fetch the active document on each call, lock it for writing and open a transaction.
 * Objects are passed back to callers as hexadecimal handle strings, which GetObjectId turns into
 * ObjectIds again. MeasureDistance shares mTrackPoint and mTrackedPoint with the point monitor
 * handler. InsertDxfBlock stores the UCS in mCurrentUCS, which RestoreCurrentCoordinateSystem can
 * apply again later. Calling GetLastObjectId before an operation and GetInstalledObjectHandles
 * after it lists the model space entities appended in between.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Globalization;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Colors;
using System.Collections.Generic;
using System.IO;

namespace BelviLix.Plugins.AutoCAD.Utils
{
    using Application = Autodesk.AutoCAD.ApplicationServices.Application;

    public class ACADUtils
    {
        static ACADUtils()
        {
        }

        /// <summary>
        /// Flag tested by Editor_PointMonitor; this class only ever assigns it false, so every
        /// monitor event records the cursor point.
        /// </summary>
        private static bool mTrackPoint;
        /// <summary>
        /// Last raw cursor point reported by the point monitor; MeasureDistance converts it with
        /// the inverse UCS matrix once the distance prompt ends.
        /// </summary>
        private static Point3d mTrackedPoint;
        public static Version GetAutoCADVersion()
        {
            // Returns the running application's version, whose Major and Minor parts
            // VersionToAutoCADYear maps to a release year.
            return Application.Version;
        }

        public static string GetAutoCadLanguage()
        {
            // ProductLcid is a Windows locale identifier; CultureInfo turns it into a culture and
            // the two-letter ISO code of its language is returned, for example "en" for locale
            // 1033.
            string autocad_language = new CultureInfo(SystemObjects.DynamicLinker.ProductLcid).TwoLetterISOLanguageName;
            return autocad_language;
        }

        public static string GetAutoCADTitle()
        {
            // Builds a display title from the release year, e.g. "AutoCAD 2021" when running
            // version 24.0; an unmapped version makes it throw whatever VersionToAutoCADYear
            // throws.
            return $"AutoCAD {GetAutoCADYear()}";
        }

        public static int GetAutoCADYear()
        {
            return VersionToAutoCADYear(GetAutoCADVersion());
        }

        public static int VersionToAutoCADYear(int acadRevisionMajor, int acadRevisionMinor = 0)
        {
            // Overload for separate revision numbers; Minor defaults to 0, so
            // VersionToAutoCADYear(23) gives 2019.
            return VersionToAutoCADYear(new Version(acadRevisionMajor, acadRevisionMinor));
        }

        public static int VersionToAutoCADYear(Version version)
        {
            // Maps the Major and Minor revision to a release year, and only the listed pairs
            // succeed. Several revisions share a year: 15.0 and 15.1 both give 2000, and 2.6 and
            // 9.0 both give 1987. Build and revision parts are ignored, so 24.1 with any build
            // gives 2022.
            switch (version.Major)
            {
                case 1:
                    switch (version.Minor)
                    {
                        case 0:
                            return 1982;
                        case 2:
                        case 3:
                        case 4:
                            return 1983;
                    }

                    // A minor number not listed for its major leaves the switch through this break
                    // and ends at the exception below, e.g. 1.1 or 16.3.
                    break;
                case 2:
                    switch (version.Minor)
                    {
                        case 0:
                            return 1984;
                        case 1:
                            return 1985;
                        case 5:
                            return 1986;
                        case 6:
                            return 1987;
                    }

                    break;
                case 9:
                    if (version.Minor == 0)
                        return 1987;
                    break;
                case 10:
                    if (version.Minor == 0)
                        return 1988;
                    break;
                case 11:
                    if (version.Minor == 0)
                        return 1990;
                    break;
                case 12:
                    if (version.Minor == 0)
                        return 1992;
                    break;
                case 13:
                    if (version.Minor == 0)
                        return 1994;
                    break;
                case 14:
                    if (version.Minor == 0)
                        return 1997;
                    break;
                case 15:
                    switch (version.Minor)
                    {
                        case 0:
                            return 2000;
                        case 1:
                            return 2000;
                        case 2:
                            return 2002;
                    }

                    break;
                case 16:
                    switch (version.Minor)
                    {
                        case 0:
                            return 2004;
                        case 1:
                            return 2005;
                        case 2:
                            return 2006;
                    }

                    break;
                case 17:
                    switch (version.Minor)
                    {
                        case 0:
                            return 2007;
                        case 1:
                            return 2008;
                        case 2:
                            return 2009;
                    }

                    break;
                case 18:
                    switch (version.Minor)
                    {
                        case 0:
                            return 2010;
                        case 1:
                            return 2011;
                        case 2:
                            return 2012;
                    }

                    break;
                case 19:
                    switch (version.Minor)
                    {
                        case 0:
                            return 2013;
                        case 1:
                            return 2014;
                    }

                    break;
                case 20:
                    switch (version.Minor)
                    {
                        case 0:
                            return 2015;
                        case 1:
                            return 2016;
                    }

                    break;
                case 21:
                    if (version.Minor == 0)
                        return 2017;
                    break;
                case 22:
                    if (version.Minor == 0)
                        return 2018;
                    break;
                case 23:
                    switch (version.Minor)
                    {
                        case 0:
                            return 2019;
                        case 1:
                            return 2020;
                    }

                    break;
                case 24:
                    switch (version.Minor)
                    {
                        case 0:
                            return 2021;
                        case 1:
                            return 2022;
                    }

                    break;
                    
            }

            // Reached for every unmatched pair, such as major 25 or version 21.1; GetAutoCADYear
            // and GetAutoCADTitle do not catch it.
            throw new ArgumentOutOfRangeException(nameof(version), "Given version is unknown AutoCAD version.");
        }

        /// <summary>
        /// Prompts for one point and returns it as a WPF point. A cancelled or failed prompt raises
        /// OperationCanceledException, which the catch rewraps, so callers see an
        /// ApplicationException that carries only the message text.
        /// </summary>
        public static System.Windows.Media.Media3D.Point3D AcquirePoint(string text)
        {
            try
            {

                Document acad_doc = Application.DocumentManager.MdiActiveDocument;
                PromptPointResult pPtRes;
                PromptPointOptions pPtOpts = new PromptPointOptions("");

                // The leading newline puts the prompt on its own command line row.
                pPtOpts.Message = "\n" + text;
                pPtRes = acad_doc.Editor.GetPoint(pPtOpts);
                // Any status other than OK, such as Cancel after Escape, stops here, and the
                // status is named in the message.
                if (pPtRes.Status != PromptStatus.OK)
                    throw new OperationCanceledException("No point picked: " + pPtRes.Status);

                Point3d clickedPoint = pPtRes.Value;

                // Coordinates are copied exactly as the editor returned them, with no coordinate
                // system conversion.
                return new System.Windows.Media.Media3D.Point3D(clickedPoint.X, clickedPoint.Y, clickedPoint.Z);
            }
            catch (System.Exception ex)
            {
                throw new ApplicationException(ex.Message);
            }

            return new System.Windows.Media.Media3D.Point3D(0, 0, 0);
        }

        /// <summary>
        /// Places a reference to the block definition named by blockHandle at insertPos in model
        /// space and returns the new reference's handle. blockHandle must be a hexadecimal handle
        /// string; GetObjectId throws on non-hex text before the document is locked.
        /// </summary>
        public static string InsertBlockToDrawing(Point3d insertPos, string blockHandle)
        {
            ObjectId oid = GetObjectId(blockHandle);

            Database acad_database = Application.DocumentManager.MdiActiveDocument.Database;
            // Locks the document for writing before starting the transaction; on return the
            // transaction is disposed first, then the lock.
            using (Application.DocumentManager.MdiActiveDocument.LockDocument(DocumentLockMode
                .ExclusiveWrite, null, null, true))
                using (Transaction t = acad_database.TransactionManager.StartTransaction())
                {
                    ObjectId block_table_id = acad_database.BlockTableId;
                    BlockTable blockTable = block_table_id.GetObject(OpenMode.ForRead) as BlockTable;
                    ObjectId block_table_record_id = blockTable[BlockTableRecord.ModelSpace];
                    // Model space is opened for write because the new reference is appended to it.
                    BlockTableRecord model_block_table_record = block_table_record_id.GetObject(OpenMode.ForWrite) as BlockTableRecord;
                    BlockReference blockRef = new BlockReference(insertPos, oid);
                    model_block_table_record.AppendEntity(blockRef);
                    // Registers the new reference with the transaction so it is committed with it;
                    // its handle is read after Commit.
                    t.AddNewlyCreatedDBObject(blockRef, true);
                    t.Commit();
                    return blockRef.Handle.ToString();
                }
        }

        /// <summary>
        /// Prompts for a distance, typed or picked with two points, and returns the value. When
        /// callCancelCommand is true, two Escape characters are queued afterward to end the active
        /// command. If anything throws, 0 is returned, which cannot be told apart from a zero
        /// distance.
        /// </summary>
        public static double GetDistance(string text, bool callCancelCommand = true)
        {
            try
            {
                Document mdiActiveDocument = Application.DocumentManager.MdiActiveDocument;
                // The newline is appended after the text, unlike AcquirePoint, which puts it
                // before.
                PromptDistanceOptions promptDistanceOptions = new PromptDistanceOptions(text + "\n");
                // Adds a keyword that is enabled but not displayed; a keyword reply ends
                // GetDistance with status Keyword rather than OK.
                promptDistanceOptions.Keywords.Add("\r", "", "", false, true);
                PromptDoubleResult node = mdiActiveDocument.Editor.GetDistance(promptDistanceOptions);
                if (callCancelCommand)
                    CancelCommand();
                return node.Value;
              
            }
            catch (System.Exception ex)
            {
                new ApplicationException(ex.Message);
            }

            return 0d;
        }

        /// <summary>
        /// PointMonitor handler used by MeasureDistance. Because mTrackPoint is false while
        /// measuring, each cursor move stores the raw cursor point in mTrackedPoint, so after the
        /// distance prompt ends it holds the last position the cursor reported.
        /// </summary>
        public static void Editor_PointMonitor(object sender, PointMonitorEventArgs e)
        {
            if (!mTrackPoint)
            {
                mTrackedPoint = e.Context.RawPoint;
                mTrackPoint = false;
            }
        }

        /// <summary>
        /// Has the user pick a base point and then a second point through a rubber-band distance
        /// prompt, and returns the base point and the vector from it to the second point through
        /// the ref parameters. The vector comes from the last point the monitor saw, not from the
        /// typed distance. Returns false when either prompt is not accepted or something throws,
        /// and the ref parameters are written only on success.
        /// </summary>
        public static bool MeasureDistance(string text, ref System.Windows.Media.Media3D.Point3D startPoint, ref System.Windows.Media.Media3D.Vector3D vector)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            bool result = true;
            try
            {
                mTrackPoint = false;
                // Subscribing before the first prompt makes mTrackedPoint follow the cursor
                // through both prompts; the handler is removed after the try block, which every
                // path reaches because the catch takes any exception.
                doc.Editor.PointMonitor += new PointMonitorEventHandler(Editor_PointMonitor);

                Point3d clickedPoint;
                 result = AcquirePoint3d(text, out clickedPoint);
                if (result)
                {
                    // The base point is flattened to Z = 0 before it serves as the rubber-band
                    // origin and as the vector's start.
                    clickedPoint = new Point3d(clickedPoint.X, clickedPoint.Y, 0);
                    PromptDistanceOptions measureDistanceOptions = new PromptDistanceOptions("");
                    measureDistanceOptions.BasePoint = clickedPoint;
                    measureDistanceOptions.UseBasePoint = true;
                    // Same hidden keyword as in GetDistance; the status test below accepts Keyword
                    // as well as OK.
                    measureDistanceOptions.Keywords.Add("\r", "", "", false, true);
                    PromptDoubleResult rv = doc.Editor.GetDistance(measureDistanceOptions);

                    if (rv.Status == PromptStatus.OK || rv.Status == PromptStatus.Keyword)
                    {
                        // The monitored point is converted with the inverse of the current UCS
                        // matrix, which brings it into the same coordinates as the picked point
                        // before subtracting.
                        Point3d pointToUse = mTrackedPoint.TransformBy(Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem.Inverse());
                        bool orthMode = IsOrthModeOn();
                        // Example: base (0,0,0) and tracked point (10,3,5) give the vector
                        // (10,3,5).
                        Vector3D vector3d = new Vector3D(pointToUse.X - clickedPoint.X, pointToUse.Y - clickedPoint.Y, pointToUse.Z - clickedPoint.Z);
                        // With ortho on, the shorter of the X and Y parts is zeroed, so (10,3,5)
                        // becomes (10,0,5). Z is kept, and when the X and Y parts are equally long
                        // neither is zeroed.
                        if (orthMode)
                        {
                            Vector2d vectorx = new Vector2d(pointToUse.X - clickedPoint.X, 0);
                            Vector2d vectory = new Vector2d(0, pointToUse.Y - clickedPoint.Y);
                            if (vectorx.Length < vectory.Length)
                                vector3d.X = 0;
                            else if (vectory.Length < vectorx.Length)
                                vector3d.Y = 0;
                        }
                        vector = vector3d;
                        // startPoint is the flattened base point, so its Z is 0 even when the
                        // picked point had a height.
                        startPoint = AcadPointToDotNetPoint(clickedPoint);
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                new ApplicationException(ex.Message);
                result = false;
            }
            // Removes with a new delegate for the same static method; delegate equality makes this
            // detach the handler added above.
            doc.Editor.PointMonitor -= new PointMonitorEventHandler(Editor_PointMonitor);

            if (!result)
            {
                // On any failure two Escape characters are queued to end the running command.
                CancelCommand();
            }

            return result;
        }

        /// <summary>
        /// Euclidean distance: (0,0,0) to (3,4,0) gives sqrt(9 + 16 + 0) = 5.
        /// </summary>
        public static double CalculateDistance(System.Windows.Media.Media3D.Point3D point1, System.Windows.Media.Media3D.Point3D point2)
        {
            return System.Math.Sqrt(System.Math.Pow((System.Math.Abs(point1.X - point2.X)), 2) + System.Math.Pow((System.Math.Abs(point1.Y - point2.Y)), 2) + System.Math.Pow((System.Math.Abs(point1.Z - point2.Z)), 2));
        }

        /// <summary>
        /// Runs an interactive selection and returns the handles of the selected entities. retVal
        /// reports the outcome: OK, Cancelled, Error or None, with every other status counted as
        /// OK. If an exception is thrown during the selection, retVal becomes Error. An exception
        /// outside it leaves retVal as passed in, and the list gathered so far is returned.
        /// </summary>
        public static AcadHandlesList SelectObjects(string prompt, ref SelectObjectsRetVal retVal, bool singleOnly)
        {
            AcadHandlesList acadHandles = new AcadHandlesList();
            try
            {
                Document mdiActiveDocument = Application.DocumentManager.MdiActiveDocument;
                using (mdiActiveDocument.LockDocument(DocumentLockMode.ExclusiveWrite, null, null, true))
                {
                    // The transaction is only read from and never committed, so disposing it ends
                    // it without changes.
                    using (Transaction transaction_get_database = mdiActiveDocument.TransactionManager.StartTransaction())

                    {
                        try
                        {
                            PromptSelectionOptions pso = new PromptSelectionOptions();
                            pso.SingleOnly = singleOnly;
                            pso.SinglePickInSpace = singleOnly;
                            // MessageForAdding is the prompt shown while objects are being added
                            // to the selection.
                            pso.MessageForAdding = prompt;

                            PromptSelectionResult psr = mdiActiveDocument.Editor.GetSelection(pso);

                            if (psr.Status == PromptStatus.OK)
                            {
                                foreach (SelectedObject o in psr.Value)
                                {
                                    if (o != null)
                                    {
                                        // Objects that do not open as an Entity are skipped, so
                                        // the list can hold fewer handles than were selected.
                                        Entity e = transaction_get_database.GetObject(o.ObjectId, OpenMode.ForRead) as Entity;
                                        if (e != null)
                                        {
                                            acadHandles.Add(e.Handle.ToString());
                                        }
                                    }
                                }
                                retVal = SelectObjectsRetVal.OK;
                            }
                            else if (psr.Status == PromptStatus.Cancel)
                            {
                                retVal = SelectObjectsRetVal.Cancelled;
                            }
                            else if (psr.Status == PromptStatus.Error)
                            {
                                retVal = SelectObjectsRetVal.Error;
                            }
                            else if (psr.Status == PromptStatus.None)
                            {
                                retVal = SelectObjectsRetVal.None;
                            }
                            else
                            {
                                retVal = SelectObjectsRetVal.OK;
                            }
                        }

                        catch (System.Exception e2)
                        {
                            transaction_get_database.Abort();
                            new ApplicationException(e2.Message);
                            retVal = SelectObjectsRetVal.Error;
                        }

                    }
                }
            }

            catch (System.Exception e)
            {
                new ApplicationException(e.Message);
            }

            return acadHandles;
        }

        /// <summary>
        /// Looks at the pickfirst set, the objects selected before the call, and succeeds only when
        /// it holds exactly one object, returning that object's handle. With two objects selected
        /// it returns false and handle stays empty; an empty selection or any exception also gives
        /// false.
        /// </summary>
        public static bool SingleObjectSelected(out string handle)
        {
            handle = string.Empty;
            try
            {
                Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
                PromptSelectionResult psr = ed.SelectImplied();
                if (psr.Status == PromptStatus.OK)
                {
                    ObjectId[] ids = psr.Value.GetObjectIds();
                    if (ids.Length == 1)
                        handle = ids.First().Handle.ToString();

                    return ids.Length == 1;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        public static void CancelCommand()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // Queues two Escape characters without activating the document or echoing them;
            // SendStringToExecute runs them once control returns to AutoCAD, not during this call.
            doc.SendStringToExecute("\x1b\x1b", false, false, false);
        }

        /// <summary>
        /// Adds a model space line between two points given in current UCS coordinates and returns
        /// its handle, or an empty string if anything fails.
        /// </summary>
        public static string AddLine(System.Windows.Media.Media3D.Point3D startPoint, System.Windows.Media.Media3D.Point3D endPoint)
        {
            try
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;

                using (doc.LockDocument(DocumentLockMode.ExclusiveWrite, null, null, true))
                    using (Transaction t = doc.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            BlockTable bt = t.GetObject(doc.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                            BlockTableRecord btr = t.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                            var line = new Line(new Point3d(startPoint.X, startPoint.Y, startPoint.Z), new Point3d(endPoint.X, endPoint.Y, endPoint.Z));

                            // Transforming by the UCS matrix turns the UCS coordinates into world
                            // coordinates, which the database stores; under the world UCS the line
                            // is left as built.
                            line.TransformBy(doc.Editor.CurrentUserCoordinateSystem);
                            ObjectId id = btr.AppendEntity(line);
                            t.AddNewlyCreatedDBObject(line, true);
                            t.Commit();

                            // The handle comes from the id that AppendEntity returned and is read
                            // after the commit.
                            return id.Handle.ToString();
                        }
                        catch (System.Exception e2)
                        {
                            t.Abort();
                            new ApplicationException(e2.Message);
                        }
                    }
            }
            catch (System.Exception e)
            {
                new ApplicationException(e.Message);
            }
            return "";
        }

        /// <summary>
        /// Builds an arrow from two solids, a cylindrical shaft and a cone head, and adds them to
        /// entities without putting them into any database; the caller has to append them. For
        /// length L the head is L/5 long with radius L/5 and the shaft is 3L/5 long with radius
        /// L/15, so L = 10 gives a head 2 long with radius 2 and a shaft 6 long with radius about
        /// 0.667. color is an ACI index.
        /// </summary>
        public static void CreateArrow(ref List<Entity> entities, System.Windows.Media.Media3D.Point3D start_pt, System.Windows.Media.Media3D.Vector3D arrow_direction, System.Windows.Media.Media3D.Vector3D arrow_normal, double length, int color, bool mirror)
        {
            double head_length = length / 5.0;
            double head_scale = head_length;
            double tail_length = length - (head_length * 2);
            double tail_scale = head_scale / 3.0;
            System.Windows.Media.Media3D.Point3D top_cone_pos = start_pt;
            // With mirror set, the base moves to the far end of the length and the direction is
            // reversed, so the arrow points back toward start_pt.
            if (mirror)
            {
                top_cone_pos += (arrow_direction * length);
                arrow_direction = -arrow_direction;
            }
            else
            {
                top_cone_pos += (arrow_direction * head_length * 2);     // Moving head a little forward in direction of arrow

            }

            Solid3d top_cone = new Solid3d();
            Solid3d bottom_cone = new Solid3d();

            // CreateFrustum takes the height, the base X and Y radii and the top radius. A top
            // radius of 0 makes the head a cone, and equal radii make the shaft a cylinder. Both
            // solids are centred on the origin along the Z axis.
            top_cone.CreateFrustum(head_length, head_scale, head_scale, 0);
            bottom_cone.CreateFrustum(tail_length, tail_scale, tail_scale, tail_scale);

            bottom_cone.ColorIndex = color;
            top_cone.ColorIndex = color;

            // Each solid is moved from its origin-centred, Z-aligned frame into one whose Z runs
            // along arrow_direction and whose X runs along arrow_normal. The shaft centre lands
            // tail_length/2 past top_cone_pos and the head centre tail_length past it; without
            // mirror and with L = 10 these are 7 and 10 units from start_pt.
            bottom_cone.TransformBy(dotNetMatrixToAcadMatrix(AlignCoordinateSystem(new Point3D(0, 0, 0), new Vector3D(0, 0, 1),
          new Vector3D(1, 0, 0), MovePointByVector(top_cone_pos, arrow_direction * (tail_length / 2)),
                              arrow_direction, arrow_normal)));
            top_cone.TransformBy(dotNetMatrixToAcadMatrix(AlignCoordinateSystem(new Point3D(0, 0, 0), new Vector3D(0, 0, 1),
            new Vector3D(1, 0, 0), MovePointByVector(top_cone_pos, arrow_direction * tail_length),
                                arrow_direction, arrow_normal)));

            entities.Add(bottom_cone);
            entities.Add(top_cone);
        }

        /// <summary>
        /// Reads a DXF file into a side database and copies it into the active drawing as a block
        /// definition named BlockName, returning the new block table record's handle. A missing
        /// file returns an empty string, as does any failure while reading or inserting. The
        /// current UCS is saved in mCurrentUCS first and written back at the end; a missing file
        /// returns before the write-back.
        /// </summary>
        public static string InsertDxfBlock(string DxfFileName, string BlockName)
        {
            mCurrentUCS = Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem;

            string symbol_id = "";
            if (!File.Exists(DxfFileName))
            {
                return string.Empty;
            }

            try
            {
                Database doc = Application.DocumentManager.MdiActiveDocument.Database;
                // Database(false, false) creates an empty database with no default drawing and no
                // document, ready for DxfIn; the using block disposes it after the copy.
                using (Database dxf_database = new Database(false, false))
                {
                    // DxfIn writes its log to a file in the temp folder.
                    dxf_database.DxfIn(DxfFileName, System.IO.Path.GetTempPath() + "\\InsertDxfBlock.log");
                    // With preserveSourceDatabase set to true, Insert copies the DXF contents into
                    // a new block named BlockName and leaves the side database intact until its
                    // own disposal.
                    ObjectId oid = doc.Insert(BlockName, dxf_database, true);
                    if (!oid.IsNull)
                    {
                        if (oid.IsValid)
                            symbol_id = oid.Handle.ToString();
                    }
                }
              

            }
            catch (System.Exception e)
            {
                new ApplicationException(e.Message);
            }

            Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem = mCurrentUCS;
            return symbol_id;
        }
        /// <summary>
        /// Derives a block name from a DXF path: GetSymbolNameFromPathName takes the file name
        /// without its "dxf" extension, and RepairSymbolName replaces characters that symbol names
        /// do not allow, with the vertical bar not allowed.
        /// </summary>
        public static String GetSafeBlockNameFromDxfFileName(String dxf_file_name)
        {
            string dxf_name_corrected = SymbolUtilityServices.RepairSymbolName(SymbolUtilityServices.GetSymbolNameFromPathName(dxf_file_name, "dxf"), false);
            return dxf_name_corrected;
        }

        /// <summary>
        /// Looks up a block definition by name and returns its handle, or an empty string when the
        /// name is absent or the lookup throws. The transaction only reads, so the finally block
        /// aborts it.
        /// </summary>
        public static String FindBlockByName(String BlockName)
        {
            string block_id = string.Empty;
            Database doc = Application.DocumentManager.MdiActiveDocument.Database;
            using (Application.DocumentManager.MdiActiveDocument.LockDocument(DocumentLockMode
                .ExclusiveWrite, null, null, true))
                using (Transaction t = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        // The extra arguments skip erased objects and allow opening on locked
                        // layers.
                        BlockTable blockTable = t.GetObject(doc.BlockTableId, OpenMode.ForRead, false, true) as BlockTable;
                        if (blockTable != null)
                        {
                            if (blockTable.Has(BlockName))
                            {
                                BlockTableRecord symbol = t.GetObject(blockTable[BlockName], OpenMode.ForRead, false, true) as BlockTableRecord;

                                if (symbol != null)
                                {
                                    block_id = symbol.Handle.ToString();
                                }
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        new ApplicationException(e.Message);
                    }
                    finally
                    {
                        t.Abort();
                    }
                }

            return block_id;
        }

        /// <summary>
        /// Measures the named block definition by building a temporary reference at the origin and
        /// reading its extents. On success it writes ext_min and ext_max and returns true;
        /// otherwise both are left unchanged and it returns false.
        /// </summary>
        public static bool GetBlockExtentsBlockByName(string BlockName, ref System.Windows.Media.Media3D.Point3D ext_min, ref System.Windows.Media.Media3D.Point3D ext_max)
        {
            bool result = false;
            Database doc = Application.DocumentManager.MdiActiveDocument.Database;
            using (Application.DocumentManager.MdiActiveDocument.LockDocument(DocumentLockMode
                .ExclusiveWrite, null, null, true))
                using (Transaction t = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        BlockTable blockTable = t.GetObject(doc.BlockTableId, OpenMode.ForRead, false, true) as BlockTable;
                        if (blockTable != null)
                        {
                            if (blockTable.Has(BlockName))
                            {
                                BlockTableRecord symbol = t.GetObject(blockTable[BlockName], OpenMode.ForRead, false, true) as BlockTableRecord;
                                if (symbol != null)
                                {
                                    // The reference is never added to the database. It exists only
                                    // to ask for GeometricExtents and is disposed right after.
                                    BlockReference blockRef = new BlockReference(new Point3d(), symbol.Id);
                                    if (blockRef != null)
                                    {
                                        // Bounds is a nullable Extents3d; when it is null,
                                        // GeometricExtents is not read and the result stays false.
                                        if (blockRef.Bounds != null)
                                        {
                                            var box = blockRef.GeometricExtents;
                                            ext_min = new System.Windows.Media.Media3D.Point3D { X = box.MinPoint.X, Y = box.MinPoint.Y, Z = box.MinPoint.Z };
                                            ext_max = new System.Windows.Media.Media3D.Point3D { X = box.MaxPoint.X, Y = box.MaxPoint.Y, Z = box.MaxPoint.Z };
                                            result = true;
                                        }
                                        blockRef.Dispose();
                                        blockRef = null;
                                    }
                                }
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        new ApplicationException(e.Message);
                    }
                    finally
                    {
                        t.Abort();
                    }
                }

            return result;
        }

        /// <summary>
        /// Returns the name of the block used by the reference with the given handle, or an empty
        /// string when the handle is not hexadecimal, does not resolve, or names something other
        /// than a block reference.
        /// </summary>
        public static string GetBlockNameByBlockReferenceHandle(string block_reference_handle)
        {
            string block_name = string.Empty;
            using (Application.DocumentManager.MdiActiveDocument.LockDocument(DocumentLockMode
                .ExclusiveWrite, null, null, true))
                using (Transaction t = Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
                {
                    try
                    {
                        // GetObject on the document's transaction manager opens the object through
                        // the top transaction, which is t started above.
                        BlockReference blockReference = Application.DocumentManager.MdiActiveDocument.TransactionManager.GetObject(GetObjectId(block_reference_handle), OpenMode.ForRead) as BlockReference;
                        if (blockReference != null)
                        {
                            block_name = blockReference.Name;
                        }
                    }
                    catch (System.Exception e)
                    {
                        new ApplicationException(e.Message);
                    }
                    finally
                    {
                        t.Abort();
                    }
                }

            return block_name;
        }
      


        /// <summary>
        /// Explodes a block reference and the nested references it yields inside a transaction of
        /// its own, then commits it.
        /// </summary>
        public static void ExplodeBlock(Database db, ObjectId id, Boolean erase)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                ExplodeBlock(tr, db, id, erase);
                tr.Commit();
            }
        }

        /// <summary>
        /// Explodes the reference into the space that owns it, then repeats for each block
        /// reference the explosion creates, so nested blocks are exploded level by level. With
        /// erase set, every exploded reference, nested ones included, is erased, leaving only the
        /// non-block entities. An id that is not a block reference returns without changes. The
        /// caller must commit tr.
        /// </summary>
        public static void ExplodeBlock(Transaction tr, Database db, ObjectId id, Boolean erase)
        {
            BlockReference br = tr.GetObject(id, OpenMode.ForRead) as BlockReference;
            if (br == null) return;

            ObjectIdCollection toExplode = new ObjectIdCollection();
            // Collects the ids of block references appended to db while the explosion runs;
            // ExplodeToOwnerSpace appends each resulting entity, which raises ObjectAppended.
            ObjectEventHandler eh = new ObjectEventHandler((s, e) =>
            {
                if (e.DBObject is BlockReference)
                    toExplode.Add(e.DBObject.ObjectId);
            });
            db.ObjectAppended += eh;
            br.ExplodeToOwnerSpace();
            // Detaching before recursing keeps each level's list to its own direct results, since
            // the recursive calls attach handlers of their own.
            db.ObjectAppended -= eh;

            foreach (ObjectId id2 in toExplode)
            {
                // Go Recursive!!
                ExplodeBlock(tr, db, id2, erase);
            }
            toExplode.Clear();

            if (erase)
            {
                // The reference was opened for read, so it is upgraded to write for Erase and
                // downgraded again afterward.
                br.UpgradeOpen();
                br.Erase();
                br.DowngradeOpen();
            }
        }

        /// <summary>
        /// Erases the entity with the given handle inside its own locked transaction. Errors are
        /// caught, so an unknown handle or a non-entity leaves the drawing as it was and nothing is
        /// reported.
        /// </summary>
        public static void RemoveObject(String handle)
        {
            try
            {
                ObjectId oid = GetObjectId(handle);

                Document doc = Application.DocumentManager.MdiActiveDocument;
                using (doc.LockDocument(DocumentLockMode.ExclusiveWrite, null, null, true))
                    using (Transaction t = doc.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            Entity ent = t.GetObject(oid, OpenMode.ForWrite) as Entity;
                            ent.Erase();
                            t.Commit();
                        }
                        catch (System.Exception e2)
                        {
                            t.Abort();
                            new ApplicationException(e2.Message);
                        }
                    }
            }
            catch (System.Exception e)
            {

                new ApplicationException(e.Message);
            }
        }

        /// <summary>
        /// Turns a hexadecimal handle string into an ObjectId of the active database, e.g. "2A"
        /// parses to 42. The parsing happens before the try block, so non-hex text throws
        /// FormatException to the caller.
        /// </summary>
        public static ObjectId GetObjectId(string handleStr)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;

            Int64 value = System.Convert.ToInt64(handleStr, 16);
            Handle h = new Handle(value);
            ObjectId oid = new ObjectId();
            try
            {
                // createIfNotFound is false, so an unknown handle throws instead of creating an
                // id, and the catch turns that into ObjectId.Null.
                oid = doc.Database.GetObjectId(false, h, 0);
            }
            catch (System.Exception)
            {
                oid = ObjectId.Null;
                return oid;
            }
            return oid;
        }

        public static bool IsOrthModeOn()
        {
            try
            {
                // ORTHOMODE reads as 1 when ortho is on; any value above 0 counts as on, and a
                // failed read gives false.
                return System.Convert.ToInt32(Autodesk.AutoCAD.ApplicationServices.Core.Application.TryGetSystemVariable("ORTHOMODE")) > 0;
            }
            catch (System.Exception)
            {
            }

            return false;
        }

        public static short GetACADColorIndexFromRGB(System.Windows.Media.Color rgb_color)
        {
            // Drops the alpha channel, builds an AutoCAD true color from the red, green and blue
            // parts and returns its ColorIndex.
            return (Autodesk.AutoCAD.Colors.Color.FromColor(System.Drawing.Color.FromArgb(rgb_color.R, rgb_color.G, rgb_color.B))).ColorIndex;
        }

        public static System.Windows.Media.Color GetRGBFromACADColorIndex(short color_index)
        {
            // Builds an ACI color from the index and copies its red, green and blue parts into an
            // opaque WPF color.
            Autodesk.AutoCAD.Colors.Color retVal = Autodesk.AutoCAD.Colors.Color.FromColorIndex(ColorMethod.ByAci, color_index);
            return System.Windows.Media.Color.FromRgb(retVal.Red, retVal.Green, retVal.Blue);
        }

        /// <summary>
        /// Copies the height, width, target, view direction and twist angle of the active tiled
        /// viewport into the ref parameters and returns true; exceptions reach the caller.
        /// </summary>
        public static bool GetActiveViewPortInfo(ref double height, ref double width, ref Point3d target, ref Vector3d viewDir, ref double viewTwist, bool getViewCenter)
        {
            // Writes the on-screen state of the tiled viewports into the database first, so the
            // record read below matches what is displayed.
            Application.DocumentManager.MdiActiveDocument.Editor.UpdateTiledViewportsInDatabase();
            Database db = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
            using (Application.DocumentManager.MdiActiveDocument.LockDocument(DocumentLockMode
                .ExclusiveWrite, null, null, true))
                using (Transaction t = db.TransactionManager.StartTransaction())
                {
                    ViewportTable table = (ViewportTable)t.GetObject(db.ViewportTableId, OpenMode.ForRead);
                    // "*Active" names the record of the current viewport in the viewport table.
                    ViewportTableRecord view = (ViewportTableRecord)t.GetObject(table["*Active"], OpenMode.ForRead);

                    height = view.Height;
                    width = view.Width;
                    target = view.Target;
                    viewDir = view.ViewDirection;
                    viewTwist = view.ViewTwist;

                    // The viewport data was only read, so the transaction is aborted.
                    t.Abort();
                }
            return true;
        }

        /// <summary>
        /// Converts a point given in current UCS coordinates into world coordinates. The matrix
        /// maps the world origin and axes onto the UCS origin and axes: with a UCS whose origin is
        /// (100,0,0) and whose axes are parallel to the world ones, (1,2,3) becomes (101,2,3).
        /// </summary>
        public static System.Windows.Media.Media3D.Point3D TransformPointToWCS(System.Windows.Media.Media3D.Point3D pointToTransform)
        {
            Point3d tr_point = dotNetPointToAcadPoint(pointToTransform);
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Matrix3d transformationMatrix = new Matrix3d();

            // transformation matrix from the "current ucs" matrix -> "world ucs" matrix.
            // Multiply a point in WCS by this matrix to get a point in the current ucs.
            Matrix3d currentUCSMatrix = ed.CurrentUserCoordinateSystem;
            CoordinateSystem3d cs = currentUCSMatrix.CoordinateSystem3d;
            transformationMatrix = Matrix3d.AlignCoordinateSystem(Point3d.Origin,
                                     Vector3d.XAxis,
                                     Vector3d.YAxis,
                                     Vector3d.ZAxis,
                                     cs.Origin,
                                     cs.Xaxis,
                                     cs.Yaxis,
                                     cs.Zaxis);
            tr_point = tr_point.TransformBy(transformationMatrix);
            return AcadPointToDotNetPoint(tr_point);

        }

        /// <summary>
        /// Same conversion as the WPF overload, working on an AutoCAD point directly.
        /// </summary>
        public static Point3d TransformPointToWCS(Point3d pointToTransform)
        {
            Point3d tr_point = pointToTransform;

            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Matrix3d transformationMatrix = new Matrix3d();

            // transformation matrix from the "current ucs" matrix -> "world ucs" matrix.
            // Multiply a point in WCS by this matrix to get a point in the current ucs.
            Matrix3d currentUCSMatrix = ed.CurrentUserCoordinateSystem;
            CoordinateSystem3d cs = currentUCSMatrix.CoordinateSystem3d;
            transformationMatrix = Matrix3d.AlignCoordinateSystem(Point3d.Origin,
                                     Vector3d.XAxis,
                                     Vector3d.YAxis,
                                     Vector3d.ZAxis,
                                     cs.Origin,
                                     cs.Xaxis,
                                     cs.Yaxis,
                                     cs.Zaxis);
            tr_point = tr_point.TransformBy(transformationMatrix);
            return tr_point;
        }

        /// <summary>
        /// Converts a UCS direction into world coordinates; a vector is only rotated by the matrix,
        /// so the UCS origin has no effect on it.
        /// </summary>
        public static System.Windows.Media.Media3D.Vector3D TransformVectorToWCS(System.Windows.Media.Media3D.Vector3D vectorToTransForm)
        {
            Vector3d transform_vector = dotNetVectorToAcadVector(vectorToTransForm);
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Matrix3d transformationMatrix = new Matrix3d();

            // transformation matrix from the "current ucs" matrix -> "world ucs" matrix.
            // Multiply a point in WCS by this matrix to get a point in the current ucs.
            Matrix3d currentUCSMatrix = ed.CurrentUserCoordinateSystem;
            CoordinateSystem3d cs = currentUCSMatrix.CoordinateSystem3d;
            transformationMatrix = Matrix3d.AlignCoordinateSystem(Point3d.Origin,
                                     Vector3d.XAxis,
                                     Vector3d.YAxis,
                                     Vector3d.ZAxis,
                                     cs.Origin,
                                     cs.Xaxis,
                                     cs.Yaxis,
                                     cs.Zaxis);
            transform_vector = transform_vector.TransformBy(transformationMatrix);
            return AcadVectorToDotNetVector(transform_vector);
        }

        /// <summary>
        /// Applies the UCS matrix directly, which for a vector gives the same result as
        /// TransformVectorToWCS: UCS directions become world directions.
        /// </summary>
        public static System.Windows.Media.Media3D.Vector3D TransformByUCS(System.Windows.Media.Media3D.Vector3D vector)
        {
            Vector3d acad_vector = dotNetVectorToAcadVector(vector);
            acad_vector = acad_vector.TransformBy(Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem);
            return AcadVectorToDotNetVector(acad_vector);
        }

        /// <summary>
        /// Converts a UCS point into world coordinates with the UCS matrix itself; the result
        /// matches TransformPointToWCS.
        /// </summary>
        public static System.Windows.Media.Media3D.Point3D TransformByUCSNoInverse(System.Windows.Media.Media3D.Point3D point)
        {
            Point3d acad_point = dotNetPointToAcadPoint(point);
            acad_point = acad_point.TransformBy(Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem);
            return AcadPointToDotNetPoint(acad_point);
        }

        /// <summary>
        /// UCS saved by InsertDxfBlock; it keeps its default value until that method runs.
        /// </summary>
        static Autodesk.AutoCAD.Geometry.Matrix3d mCurrentUCS;

        /// <summary>
        /// Writes the saved UCS back to the editor unless its X axis equals both its Y and Z axes,
        /// which is true of a matrix that was never assigned, since all of its axes are zero.
        /// </summary>
        public static void RestoreCurrentCoordinateSystem()
        {
            if (!(mCurrentUCS.CoordinateSystem3d.Xaxis.Equals(mCurrentUCS.CoordinateSystem3d.Yaxis)
                && mCurrentUCS.CoordinateSystem3d.Xaxis.Equals(mCurrentUCS.CoordinateSystem3d.Zaxis)))
            {
                Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem = mCurrentUCS;
            }
        }

        /// <summary>
        /// Converts a world point into current UCS coordinates with the inverse UCS matrix, the
        /// reverse of TransformByUCSNoInverse: with the UCS origin at (100,0,0) and axes parallel
        /// to the world ones, (101,2,3) becomes (1,2,3).
        /// </summary>
        public static System.Windows.Media.Media3D.Point3D TransformByUCS(System.Windows.Media.Media3D.Point3D point)
        {
            Point3d acad_point = dotNetPointToAcadPoint(point);
            acad_point = acad_point.TransformBy(Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem.Inverse());
            return AcadPointToDotNetPoint(acad_point);
        }

        /// <summary>
        /// Copies X, Y and Z into the WPF type; this and the three converters below change no
        /// coordinate system.
        /// </summary>
        public static System.Windows.Media.Media3D.Point3D AcadPointToDotNetPoint(Point3d acadPoint)
        {
            return new System.Windows.Media.Media3D.Point3D(acadPoint.X, acadPoint.Y, acadPoint.Z);
        }

        public static Point3d dotNetPointToAcadPoint(System.Windows.Media.Media3D.Point3D dotNetPoint)
        {
            return new Point3d(dotNetPoint.X, dotNetPoint.Y, dotNetPoint.Z);
        }

        public static System.Windows.Media.Media3D.Vector3D AcadVectorToDotNetVector(Vector3d acadVector)
        {
            return new System.Windows.Media.Media3D.Vector3D(acadVector.X, acadVector.Y, acadVector.Z);
        }

        public static Vector3d dotNetVectorToAcadVector(System.Windows.Media.Media3D.Vector3D dotNetVector)
        {
            return new Vector3d(dotNetVector.X, dotNetVector.Y, dotNetVector.Z);
        }

        /// <summary>
        /// WPF Matrix3D multiplies row vectors and keeps the translation in OffsetX, OffsetY and
        /// OffsetZ. AutoCAD Matrix3d multiplies column vectors and takes 16 values row by row, with
        /// the translation in the last column. The array therefore lists the WPF matrix transposed:
        /// the offsets form the fourth column, and M14 to M34 form the last row, ending with M44.
        /// </summary>
        public static Matrix3d dotNetMatrixToAcadMatrix(System.Windows.Media.Media3D.Matrix3D m)
        {
            double[] matrix = { m.M11, m.M21, m.M31, m.OffsetX,
          m.M12, m.M22, m.M32, m.OffsetY,
          m.M13, m.M23, m.M33, m.OffsetZ,
          m.M14, m.M24, m.M34, m.M44 };
            return new Matrix3d(matrix);
        }

        /// <summary>
        /// Reverse of dotNetMatrixToAcadMatrix: each AutoCAD column becomes a WPF row, so m[0,3],
        /// m[1,3] and m[2,3] land in OffsetX, OffsetY and OffsetZ, and converting one way and back
        /// gives the matrix it started from.
        /// </summary>
        public static System.Windows.Media.Media3D.Matrix3D AcadMatrixToDotNetMatrix(Matrix3d m)
        {
            return new System.Windows.Media.Media3D.Matrix3D(
          m[0, 0], m[1, 0], m[2, 0], m[3, 0],
          m[0, 1], m[1, 1], m[2, 1], m[3, 1],
          m[0, 2], m[1, 2], m[2, 2], m[3, 2],
          m[0, 3], m[1, 3], m[2, 3], m[3, 3]);


        }

        /// <summary>
        /// Rotates the XY part of rotateByAngle about the origin by the angle between the XY parts
        /// of angleFrom and angleTo, keeping Z. GetAngleTo gives the unsigned angle from 0 to π,
        /// and RotateBy turns counterclockwise by it. Example: from (1,0) to (0,1) the angle is
        /// π/2, which turns (1,0,5) into (0,1,5).
        /// </summary>
        public static System.Windows.Media.Media3D.Point3D RotateVectorByAngle(System.Windows.Media.Media3D.Vector3D angleFrom, System.Windows.Media.Media3D.Vector3D angleTo, System.Windows.Media.Media3D.Point3D rotateByAngle)
        {
            Vector2d v1 = new Vector2d(angleFrom.X, angleFrom.Y);
            Vector2d v2 = new Vector2d(angleTo.X, angleTo.Y);
            Vector2d rbA = new Vector2d(rotateByAngle.X, rotateByAngle.Y);


            double angle = v1.GetAngleTo(v2);
            rbA = rbA.RotateBy(angle);
            rotateByAngle.X = rbA.X;
            rotateByAngle.Y = rbA.Y;

            return rotateByAngle;
        }

        /// <summary>
        /// Returns the vector from the nearest point on the infinite line through surfacePoint1 and
        /// surfacePoint2 to point, the part of point − surfacePoint1 perpendicular to the line,
        /// whose Length is the distance to the line. Example: the line (0,0,0)-(2,0,0) and point
        /// (1,3,0) give t = 2/4 = 0.5 and the result (0,3,0). Equal surface points make dir zero,
        /// and the division yields NaN components.
        /// </summary>
        public static System.Windows.Media.Media3D.Vector3D GetDistanceFromLineVector(System.Windows.Media.Media3D.Point3D point, System.Windows.Media.Media3D.Point3D surfacePoint1, System.Windows.Media.Media3D.Point3D surfacePoint2)
        {
            System.Windows.Media.Media3D.Vector3D p_s = new System.Windows.Media.Media3D.Vector3D(point.X - surfacePoint1.X, point.Y - surfacePoint1.Y, point.Z - surfacePoint1.Z);
            System.Windows.Media.Media3D.Vector3D dir = new System.Windows.Media.Media3D.Vector3D(surfacePoint2.X - surfacePoint1.X, surfacePoint2.Y - surfacePoint1.Y, surfacePoint2.Z - surfacePoint1.Z);
            double t = System.Windows.Media.Media3D.Vector3D.DotProduct(p_s, dir) / dir.LengthSquared;
            return p_s - t * dir;
        }

        /// <summary>
        /// Rotates the XY part counterclockwise about the Z axis by angle radians and keeps Z, so
        /// (1,0,7) by π/2 gives (0,1,7).
        /// </summary>
        public static System.Windows.Media.Media3D.Vector3D RotateVector(System.Windows.Media.Media3D.Vector3D vector, double angle)
        {
            Vector2d v = new Vector2d(vector.X, vector.Y);
            Vector2d new_v = v.RotateBy(angle);
            vector.X = new_v.X;
            vector.Y = new_v.Y;

            return vector;
        }

        /// <summary>
        /// Rotates about an axis through the origin by angle radians following the right-hand rule,
        /// so (1,0,0) by π/2 about (0,0,1) gives (0,1,0).
        /// </summary>
        public static System.Windows.Media.Media3D.Vector3D RotateVector(System.Windows.Media.Media3D.Vector3D vector, double angle, System.Windows.Media.Media3D.Vector3D axis)
        {
            Vector3d v = new Vector3d(vector.X, vector.Y, vector.Z);
            Vector3d a = new Vector3d(axis.X, axis.Y, axis.Z);

            Vector3d new_v = v.RotateBy(angle, a);

            vector.X = new_v.X;
            vector.Y = new_v.Y;
            vector.Z = new_v.Z;

            return vector;
        }

        /// <summary>
        /// Unsigned angle between the vectors in radians, from 0 to π; the order of the arguments
        /// does not change it.
        /// </summary>
        public static double GetAngle(System.Windows.Media.Media3D.Vector3D vector1, System.Windows.Media.Media3D.Vector3D vector2)
        {
            Vector3d v1 = new Vector3d(vector1.X, vector1.Y, vector1.Z);
            Vector3d v2 = new Vector3d(vector2.X, vector2.Y, vector2.Z);
            return v1.GetAngleTo(v2);
        }

        /// <summary>
        /// Moves the point with a matrix whose last column holds the vector, which is the same as
        /// adding the vector: (1,1,1) moved by (2,0,-1) gives (3,1,0).
        /// </summary>
        public static System.Windows.Media.Media3D.Point3D MovePointByVector(System.Windows.Media.Media3D.Point3D position, System.Windows.Media.Media3D.Vector3D moveByVector)
        {
            double[] rb = { 1.0, 0.0, 0.0, moveByVector.X,
                   0.0, 1.0, 0.0, moveByVector.Y,
                   0.0, 0.0, 1.0, moveByVector.Z,
                   0.0, 0.0, 0.0, 1.0 };

            Matrix3d m = new Matrix3d(rb);

            Point3d ep = new Point3d(position.X, position.Y, position.Z);
            ep = ep.TransformBy(m);
            return new System.Windows.Media.Media3D.Point3D(ep.X, ep.Y, ep.Z);
        }


        // First system
        //  p0 - point
        //  dir0 - view-direction
        //  nor0 - normal-direction

        // Second system
        //  p1 - point
        //  dir1 - view-direction
        //  nor1 - normal-direction

        public static System.Windows.Media.Media3D.Matrix3D AlignCoordinateSystem(System.Windows.Media.Media3D.Point3D p0, System.Windows.Media.Media3D.Vector3D dir0, System.Windows.Media.Media3D.Vector3D nor0,
                                                                                  System.Windows.Media.Media3D.Point3D p1, System.Windows.Media.Media3D.Vector3D dir1, System.Windows.Media.Media3D.Vector3D nor1)
        {
            Vector3d direction0 = new Vector3d(dir0.X, dir0.Y, dir0.Z);
            Vector3d normal0 = new Vector3d(nor0.X, nor0.Y, nor0.Z);

            Vector3d direction1 = new Vector3d(dir1.X, dir1.Y, dir1.Z);
            Vector3d normal1 = new Vector3d(nor1.X, nor1.Y, nor1.Z);
            // Builds each frame from its point, with the direction as X, the normal as Z and
            // normal × direction as Y, then returns the AutoCAD matrix that maps the first frame
            // onto the second, in WPF form. CreateArrow passes Z as dir0 and X as nor0, so a
            // solid's Z axis ends up along dir1 and its X axis along nor1. With perpendicular unit
            // directions and normals the result is a rigid motion.
            Matrix3d m = Matrix3d.AlignCoordinateSystem(new Point3d(p0.X, p0.Y, p0.Z), direction0, normal0.CrossProduct(direction0), normal0, new Point3d(p1.X, p1.Y, p1.Z),
                                                                                        direction1, normal1.CrossProduct(direction1), normal1);

            return AcadMatrixToDotNetMatrix(m);
        }

        /// <summary>
        /// Matrix that carries the world frame to pos: world X goes to dir, world Z to nor and
        /// world Y to nor × dir. For dir (1,0,0) and nor (0,0,1), nor × dir is (0,1,0), so the
        /// result is a pure move to pos.
        /// </summary>
        public static System.Windows.Media.Media3D.Matrix3D GetTransformationMatrix(System.Windows.Media.Media3D.Point3D pos, System.Windows.Media.Media3D.Vector3D dir, System.Windows.Media.Media3D.Vector3D nor)
        {

            Point3d position = dotNetPointToAcadPoint(pos);
            Vector3d direction = dotNetVectorToAcadVector(dir);
            Vector3d normal = dotNetVectorToAcadVector(nor);
            Vector3d binormal = normal.CrossProduct(direction);


            // Default system uses origin (0,0,0), look-direction towards X-axis and normal towards Z-axis
            return AcadMatrixToDotNetMatrix(Matrix3d.AlignCoordinateSystem(new Point3d(),
                                                                                        new Vector3d(1, 0, 0), new Vector3d(0, 1, 0), new Vector3d(0, 0, 1),
                                                                                        position, direction, binormal, normal));
        }

        public static System.Windows.Media.Media3D.Vector3D GetViewPortViewDirection()
        {
            Document mdiActiveDocument = Application.DocumentManager.MdiActiveDocument;
            ViewTableRecord viewTableRecord = mdiActiveDocument.Editor.GetCurrentView();
            string viewName = mdiActiveDocument.Editor.GetCurrentView().Name;
            Vector3d viewDirection = viewTableRecord.ViewDirection;
            // Returns the current view's direction scaled to length 1.
            return AcadVectorToDotNetVector(viewDirection.GetNormal());
        }

        /// <summary>
        /// Adds an MText to model space on layerName with the text style styleName, creating either
        /// one if missing, and returns its ObjectId boxed as object. The current layer is restored
        /// before the commit, but the current text style stays set to styleName afterward.
        /// </summary>
        public static object CreateMultilineText(string text, System.Windows.Media.Media3D.Point3D point, System.Windows.Media.Media3D.Vector3D dir, double width, string layerName, string styleName, double defaultTextHeight)
        {

            Point3d position = new Point3d(point.X, point.Y, point.Z);

            Vector3d direction = dotNetVectorToAcadVector(dir);

            ObjectId txt_id = new ObjectId();

            Database db = Application.DocumentManager.MdiActiveDocument.Database;

            ObjectId old_layer_id = db.Clayer;  // Remember old current layer ID

            using (var dl = Application.DocumentManager.MdiActiveDocument.LockDocument(DocumentLockMode
   .ExclusiveWrite, null, null, true))
                using (Transaction t = db.TransactionManager.StartTransaction())
                {
                    db.Clayer = GetLayer(t, db, layerName);   // Switch to our layer

                    // Create or get text style record
                    TextStyleTableRecord style_record = null;
                    // The style table is opened for write from the start, as a new style may have
                    // to be added to it.
                    TextStyleTable style_table = (TextStyleTable)t.GetObject(db.TextStyleTableId, OpenMode.ForWrite);
                    if (style_table.Has(styleName))
                    {
                        style_record = (TextStyleTableRecord)t.GetObject(style_table[styleName], OpenMode.ForRead);
                    }
                    if (style_record == null)
                    {
                        style_record = new TextStyleTableRecord();
                        style_record.Name = styleName;
                        // A new style gets the isocp font and a last-used height of 125; an
                        // existing style is used unchanged.
                        style_record.Font = new FontDescriptor("isocp", false, false, 0, 0);
                        style_record.PriorSize = 125.0;

                        style_table.Add(style_record);
                        t.AddNewlyCreatedDBObject(style_record, true);
                    }
                    db.Textstyle = style_record.Id;


                    // Create the MText
                    BlockTable blockTable = t.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord blockTableRecord = t.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                    MText mtext = new MText();
                    mtext.SetDatabaseDefaults();
                    mtext.Location = position;
                    mtext.Direction = direction;
                    mtext.Width = width;
                    mtext.Contents = text;
                    mtext.TextStyleId = style_record.Id;     // Use our text style
                    mtext.ShowBorders = true;
                    mtext.SetLayerId(db.Clayer, true);       // Use our layer

                    blockTableRecord.AppendEntity(mtext);
                    t.AddNewlyCreatedDBObject(mtext, true);

                    txt_id = mtext.Id;                      // For the return value

                    db.Clayer = old_layer_id;               // Restore the old current layer
                    t.Commit();
                }

            return txt_id;
        }

        /// <summary>
        /// Returns the id of layerName, adding the layer with ACI color 3 if the table lacks it; if
        /// the table cannot be read as a LayerTable, the current layer is returned. It needs an
        /// open transaction on db.
        /// </summary>
        public static ObjectId GetLayer(Transaction trans, Database db, string layerName)
        {
            LayerTable layerTable = trans.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
            if (layerTable != null)
            {
                if (!layerTable.Has(layerName))
                {
                    using (LayerTableRecord layerTableRecord = new LayerTableRecord())
                    {
                        layerTableRecord.Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(ColorMethod.ByAci, 3);
                        layerTableRecord.Name = layerName;

                        // Add the new layer table record to the layer table.
                        trans.GetObject(db.LayerTableId, OpenMode.ForWrite);
                        layerTable.Add(layerTableRecord);
                        trans.AddNewlyCreatedDBObject(layerTableRecord, true);
                    }
                }
            }

            if (layerTable != null && layerTable.Has(layerName))
            {
                return layerTable[layerName];
            }
            else
            {
                return db.Clayer;
            }
        }

        /// <summary>
        /// Erases the entity with the given handle and regenerates the display. Returns false if
        /// the handle cannot be resolved or erasing throws, true otherwise. Unlike RemoveObject it
        /// takes no document lock and works on the working database.
        /// </summary>
        public static bool DeleteObject(string handle)
        {
            try
            {
                ObjectId oid = GetObjectId(handle);

                using (Transaction t = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    Entity ent = t.GetObject(oid, OpenMode.ForWrite) as Entity;
                    ent.Erase();
                    t.Commit();
                    Application.DocumentManager.MdiActiveDocument.Editor.Regen();

                }
            }
            catch (System.Exception)
            {

                return false;
            }
            return true;
        }

        /// <summary>
        /// Erases every entity in the list in one transaction, reopening each by its Id, so each
        /// must already be in the working database. An exception stops the whole batch and reaches
        /// the caller; otherwise the display is regenerated and true is returned.
        /// </summary>
        public static bool DeleteEntities(List<Entity> entities)
        {
            using (Transaction t = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                foreach (Entity ent in entities)
                {
                    Entity e = t.GetObject(ent.Id, OpenMode.ForWrite) as Entity;
                    e.Erase();
                }
                t.Commit();
                Application.DocumentManager.MdiActiveDocument.Editor.Regen();
            }

            return true;
        }

        /// <summary>
        /// Returns the id of the last entity in model space order, or a null id when model space is
        /// empty. Taken before an operation, it lets GetInstalledObjectHandles list what was
        /// appended after it.
        /// </summary>
        public static ObjectId GetLastObjectId()
        {
            ObjectId last_oid = new ObjectId();
            Database acad_database = Application.DocumentManager.MdiActiveDocument.Database;


            using (Transaction transaction_get_database = acad_database.TransactionManager.StartTransaction())
            {
                BlockTable bt = transaction_get_database.GetObject(acad_database.BlockTableId, OpenMode.ForRead) as BlockTable;

                if (bt == null)
                {
                    return last_oid;
                }
                BlockTableRecord bt_rec = (BlockTableRecord)transaction_get_database.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                if (bt_rec == null)
                {
                    return last_oid;
                }
                // Walks the whole of model space, keeping the id seen last.
                BlockTableRecordEnumerator btre_enumerator = bt_rec.GetEnumerator();
                while (btre_enumerator.MoveNext())
                {
                    last_oid = btre_enumerator.Current;
                }

                return last_oid;
            }

        }

        /// <summary>
        /// Lists the handles of model space entities that come after lastObjectId in enumeration
        /// order. Example: with entities A, B and C and lastObjectId B, only C's handle is
        /// returned. A null lastObjectId returns every handle, and an id not found in model space
        /// gives an empty list.
        /// </summary>
        public static List<string> GetInstalledObjectHandles(ObjectId lastObjectId)
        {
            List<string> block_reference_list = new List<string>();

            Document mdiActiveDocument = Application.DocumentManager.MdiActiveDocument;
            Database acad_database = mdiActiveDocument.Database;

            using (Transaction transaction_get_database = mdiActiveDocument.TransactionManager.StartTransaction())
            {
                BlockTable bt = transaction_get_database.GetObject(acad_database.BlockTableId, OpenMode.ForRead) as BlockTable;

                if (bt == null)
                {
                    return block_reference_list;
                }
                BlockTableRecord bt_rec = (BlockTableRecord)transaction_get_database.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                if (bt_rec == null)
                {
                    return block_reference_list;
                }
                BlockTableRecordEnumerator btre_enumerator = bt_rec.GetEnumerator();
                // Adding starts at once only for a null id; otherwise it waits until the marker
                // has been passed, and the marker itself is left out.
                bool start_to_add_bikit = lastObjectId.IsNull;
                while (btre_enumerator.MoveNext())
                {
                    ObjectId oid = btre_enumerator.Current;
                    if (start_to_add_bikit)
                    {
                        block_reference_list.Add(oid.Handle.ToString());
                    }
                    else
                    {
                        if (oid == lastObjectId)
                        {
                            start_to_add_bikit = true;
                        }
                    }
                }
            }
            return block_reference_list;
        }

        /// <summary>
        /// Returns the handles of all model space entities in enumeration order; exceptions are
        /// written to the console and rethrown.
        /// </summary>
        public static List<String> GetAllObjectHandles()
        {
            List<string> handles = new List<string>();

            {
                Database doc = Application.DocumentManager.MdiActiveDocument.Database;

                try
                {
                    using (Transaction tr = doc.TransactionManager.StartTransaction())
                    {
                        BlockTable bt = tr.GetObject(doc.BlockTableId, OpenMode.ForRead) as BlockTable;
                        if (bt == null)
                        {
                            return handles;
                        }
                        // Looks model space up by its block table name rather than through
                        // BlockTableRecord.ModelSpace; both name the same record.
                        ObjectId block_table_record_id = bt["*MODEL_SPACE"];
                        BlockTableRecord btr = tr.GetObject(block_table_record_id, OpenMode.ForRead) as BlockTableRecord;
                        if (btr == null)
                        {
                            return handles;
                        }

                        BlockTableRecordEnumerator btre_enumerator = btr.GetEnumerator();
                        while(btre_enumerator.MoveNext())
                           handles.Add(btre_enumerator.Current.Handle.ToString());

                    }
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine(ex);
                    throw;
                }

            }
            return handles;
        }
        /// <summary>
        /// Version of AcquirePoint that reports failure through its bool result instead of
        /// throwing; on failure point is set to (0,0,0).
        /// </summary>
        private static bool AcquirePoint3d(string text, out Point3d point)
        {
            try
            {

                Document acad_doc = Application.DocumentManager.MdiActiveDocument;
                PromptPointResult pPtRes;
                PromptPointOptions pPtOpts = new PromptPointOptions("");

                pPtOpts.Message = "\n" + text;
                pPtRes = acad_doc.Editor.GetPoint(pPtOpts);

                if (pPtRes.Status == PromptStatus.OK)
                {
                    point = pPtRes.Value;
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                new ApplicationException(ex.Message);
            }

            point = new Point3d();
            return false;
        }
    }
}
