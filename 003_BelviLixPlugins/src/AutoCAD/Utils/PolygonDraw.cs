/*
 * Lets the user draw an outline one line at a time and returns its corner points. After a first
 * click, each pass runs a LineJigger drag from the last end point, adds the accepted line to model
 * space in its own transaction and records it in LineEntities. The loop stops when a line ends on
 * the first point, when Enter closes the outline with an extra line back to the first point, or on
 * cancel, which deletes every recorded line and empties the list.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System.Windows.Media.Media3D;
using System.Collections.Generic;

namespace BelviLix.Plugins.AutoCAD.Utils
{
    using Application = Autodesk.AutoCAD.ApplicationServices.Application;

    public class PolygonDraw
    {
        /// <summary>
        /// Prompts users to select first point. After that endless polyline until cancel
        /// </summary>
        /// <returns>Returns all click points</returns>
        public List<Point3D> StartPolygonDraw(string message)
        {
            var editor = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            var db = HostApplicationServices.WorkingDatabase;
            List<Point3D> polygonPoints = new List<Point3D>();
            // Returns null only when the first point is not picked; a later cancel returns an
            // empty list instead.
            PromptPointResult ppr = editor.GetPoint(message);
            if (ppr.Status != PromptStatus.OK)
                return null;

            // The first pick is in UCS and is moved into world coordinates once; every later start
            // is the last line's end, which the jig already gives in world coordinates.
            Point3d startPoint = ppr.Value.TransformBy( editor.CurrentUserCoordinateSystem );
            // firstPoint is never updated, so it always holds the first click and serves both
            // as the closing test and as the end of the closing line.
            Point3d firstPoint = startPoint;
            bool keepDrawing = true;
            while(keepDrawing)
            {
                Line line = new Line( startPoint, startPoint );
                LineJigger jig = new LineJigger( line );
                PromptResult pr = editor.Drag( jig );
                if( pr.Status == PromptStatus.OK )
                {
                    using( Transaction tr = db.TransactionManager.StartTransaction() )
                    {
                        BlockTable bt = tr.GetObject( db.BlockTableId, OpenMode.ForRead ) as BlockTable;
                        BlockTableRecord btr = tr.GetObject( bt[ BlockTableRecord.ModelSpace ], OpenMode.ForWrite ) as BlockTableRecord;

                        btr.AppendEntity( jig.LineEntity );
                        tr.AddNewlyCreatedDBObject( jig.LineEntity, true );

                        tr.Commit();
                    }

                    LineEntities.Add( jig.LineEntity );
                    // Only each line's start point is added, so every vertex appears once; for
                    // example, clicks A, B, C and then Enter give lines A-B, B-C and C-A and
                    // points [A, B, C].
                    polygonPoints.Add( jig.LineEntity.StartPoint.AcadPointToDotNetPoint() );
                    startPoint = jig.LineEntity.EndPoint;
                    // Ending a line on the first point stops the loop with no extra line, because
                    // that line already closes the outline.
                    if(firstPoint.IsEqualTo(startPoint))
                    {
                        keepDrawing = false;
                    }
                }
                else
                {
                    if(pr.Status == PromptStatus.None)
                    {
                        using( Transaction tr = db.TransactionManager.StartTransaction() )
                        {
                            BlockTable bt = tr.GetObject( db.BlockTableId, OpenMode.ForRead ) as BlockTable;
                            BlockTableRecord btr = tr.GetObject( bt[ BlockTableRecord.ModelSpace ], OpenMode.ForWrite ) as BlockTableRecord;
                            
                            Line closingLine = new Line( startPoint, firstPoint );

                            btr.AppendEntity( closingLine );
                            tr.AddNewlyCreatedDBObject( closingLine, true );

                            tr.Commit();

                            LineEntities.Add( closingLine );
                            // The end point of the last drawn line is the one vertex not yet in
                            // the list.
                            polygonPoints.Add( startPoint.AcadPointToDotNetPoint() );
                            Application.DocumentManager.MdiActiveDocument.Editor.Regen();
                        }
                    }
                    else if (pr.Status == PromptStatus.Cancel)
                    {
                        // LineEntities keeps every line this instance has added, including lines
                        // from earlier calls, and a cancel deletes them all.
                        ACADUtils.DeleteEntities(LineEntities);
                        polygonPoints.Clear();
                    }
                    // On this path the jigged line was never added to the drawing, so it is
                    // disposed; any status other than None or Cancel also ends the loop and keeps
                    // the points gathered so far.
                    line.Dispose();
                    keepDrawing = false;
                }
            }
            return polygonPoints;
        }

        public List<Entity> LineEntities { get; set; } = new List<Entity>();
    }
}
