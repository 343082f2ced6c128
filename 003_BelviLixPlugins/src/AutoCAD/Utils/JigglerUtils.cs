/*
 * Drives the plug-in's interactive drags on the active document: Jigg moves and then rotates the
 * entities named by a list of hex handle strings, CancelJiggling stops a running Jigg from
 * outside, and StartRectangularJig picks two corners and can add the rectangle to the drawing.
 * Jigg and CancelJiggling share two static flags, which are set while a drag runs and cleared when
 * Jigg returns, so a cancel is only sent while Jigg is active. Edits reach the drawing only when a
 * transaction commits; an aborted or uncommitted transaction leaves the drawing unchanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System.Windows;

namespace BelviLix.Plugins.AutoCAD.Utils
{
    public class JigglerUtils
    {
        /// <summary>
        /// Ok is kept unless the loop ends by cancel, by a second empty response, by an unexpected
        /// prompt status or after a caught exception; after any of these the value stays Cancelled.
        /// </summary>
        public enum JigglingResult
        {
            JigglingResultOk,
            JigglingResultCancelled
        }

        public static JigglingResult Jigg(AcadHandlesList handles, Point3D position)
        {
            JigglingResult result = JigglingResult.JigglingResultOk;
            try
            {
                Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                // Locks the document so the transactions below can open the entities for write.
                using (DocumentLock acLckDoc = doc.LockDocument(DocumentLockMode.ProtectedAutoWrite, null, null, true))
                {
					// The WPF Point3D is copied into an AutoCAD Point3d, and the jig starts in
					// move mode, so the first drag places the entities before any rotation.
					Jiggler jig = new Jiggler(new Point3d(position.X, position.Y, position.Z))
					{
						JigAction = Jiggler.JigglerAction.JigglerActionMove
					};

					bool bDoneEscKey = false;
					Transaction tr = null;
					// After a commit the opened entities are closed, so this flag makes the next
					// pass start a new transaction and reopen them before the next drag.
					bool reAttachEntities = true;

					do
					{
						// While this is set, CancelJiggling sends Escape keys to end the pending
						// drag.
						jigglingStarted = true;

						try
						{
							if (reAttachEntities)
							{
								tr = db.TransactionManager.StartTransaction();
								jig.ClearEntities();

								// Read all IDs from dictionaries.
								foreach (string id in handles.GetHandlesList())
								{
									// Each handle is a hexadecimal string, for example "1A" parses
									// to 26.
									long longHandle = Convert.ToInt64(id, 16);
									Handle h = new Handle(longHandle);
									ObjectId oId = db.GetObjectId(false, h, 0);
									// Entities are opened for write so the jig can transform them;
									// an object that is not an Entity fails the cast and goes to
									// the catch below.
									Entity ent = (Entity)tr.GetObject(oId, OpenMode.ForWrite);
									jig.AddEntity(ent);
								}

								reAttachEntities = false;
							}



							// Perform the prompt
							PromptResult pr = doc.Editor.Drag(jig);

							if (pr.Status == PromptStatus.OK)
							{
								// Changes are committed only once both the position and the
								// rotation are chosen; until then they stay in the open
								// transaction.
								if (jig.IsPositionSelected && jig.IsRotationSelected)
								{
									jig.TransformEntities();

									tr.Commit();
									tr.Dispose();
								}
							}
							else if (pr.Status == PromptStatus.Keyword)
							{
								// The BasePoint keyword or a bare carriage return applies the
								// transform made so far and commits it, and the entities are
								// reopened on the next pass without changing the jig mode.
								if (pr.StringResult.CompareTo("BasePoint") == 0
									|| pr.StringResult.CompareTo("\r") == 0)
								{
									jig.TransformEntities();
									tr.Commit();
									tr.Dispose();
									reAttachEntities = true;
								}
							}
							else if (pr.Status == PromptStatus.None)
							{
								// The first empty response is ignored, and continue jumps to the
								// loop condition; the flag is never cleared, so any later empty
								// response aborts and cancels.
								if (bDoneEscKey)
								{
									tr.Abort();
									result = JigglingResult.JigglingResultCancelled;
									break;
								}
								else
								{
									bDoneEscKey = true;
									continue;
								}
							}
							else
							{
								tr.Abort();
								result = JigglingResult.JigglingResultCancelled;
								break;
							}

							// After an accepted point the next pass stays in move mode until a
							// position is chosen, then switches to rotate mode.
							if (pr.Status == PromptStatus.OK && jig.IsPositionSelected == false)
							{
								jig.JigAction = Jiggler.JigglerAction.JigglerActionMove;
							}
							else if (pr.Status == PromptStatus.OK && jig.IsRotationSelected == false)
							{
								jig.JigAction = Jiggler.JigglerAction.JigglerActionRotate;
							}
						}
						catch (System.Exception e)
						{
							tr.Abort();
							result = JigglingResult.JigglingResultCancelled;
							System.Windows.MessageBox.Show(e.Message);
							break;
						}
					}
					while (!(jig.IsPositionSelected && jig.IsRotationSelected));
                }
            }
            catch (System.Exception e)
            {
                result = JigglingResult.JigglingResultCancelled;
                System.Windows.MessageBox.Show(e.Message);
            }

            // The flags are cleared on every exit, so a later CancelJiggling sends nothing.
            jigglingStarted = false;
            cancelCalled = false;

            return result;
        }

        /// <summary>
        /// Sends two Escape characters to the active document's command line to end a pending Jigg
        /// drag, once per Jigg, and does nothing when no Jigg is running.
        /// </summary>
        public static void CancelJiggling()
        {
            if (jigglingStarted)
            {
                Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                if (cancelCalled == false)
                {
                    doc.SendStringToExecute("\x1b\x1b", false, false, false);
                    cancelCalled = true;
                }
            }
        }

        /// <summary>
        /// Start jigging a rectangle into AutoCAD from the DotNet side.
        /// </summary>
        /// <param name="firstPrompt">First message sent to the user. "Specify first corner"</param>
        /// <param name="secondPrompt">Second message sent to the user. "Specify other corner."</param>
        /// <param name="createFinalRect">create rect in ACAD</param>
        /// <returns>the corner points, or null if the user does not select a rectangle.</returns>
        public static List<Point3D> StartRectangularJig(string firstPrompt, string secondPrompt, bool createFinalRect, out Polyline createdRect)
        {
            List<Point3D> returnList = new List<Point3D>();
            createdRect = null;

            try
            {
                Database db = HostApplicationServices.WorkingDatabase;
                Editor ed = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;

                // setup our first point.
                PromptPointOptions promptPoints = new PromptPointOptions(firstPrompt);

                PromptPointResult pPR = ed.GetPoint(promptPoints);

                // Test for failure.
                if (pPR.Status != PromptStatus.OK) return null;

                // Setup our jig.
                RectangularJig jig = new RectangularJig(pPR.Value, secondPrompt);

                // Start our jig going.
                PromptResult pr = ed.Drag(jig);

                // Only a cancelled drag returns null; any other status goes on and uses the
                // corners the jig holds.
                if (pr.Status == PromptStatus.Cancel)
                    return null;

                // When createFinalRect is false this transaction is disposed without a commit, so
                // nothing is written to the drawing.
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTableRecord btr = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);

                    Polyline polyRect = new Polyline();
                    polyRect.SetDatabaseDefaults();

                    // Add each corner to our list and our polyline.
                    for (int i = 0; i < jig.Corners.Count; i++)
                    {
                        Point3d p = jig.Corners[i];

                        if (createFinalRect)
                        {
                            // Convert to 2d
                            Point2d p2 = new Point2d(p.X, p.Y);
                            // Only X and Y are kept, with straight segments and the drawing's
                            // default width; for example corners (0,0), (10,0), (10,5) and (0,5)
                            // give four vertices, and Closed adds the edge back to the first.
                            polyRect.AddVertexAt(i, p2, 0.0, db.Plinewid, db.Plinewid);
                        }
                        // The corner list is always filled, whether or not the rectangle is drawn.
                        returnList.Add(p.AcadPointToDotNetPoint());
                    }

                    if (createFinalRect)
                    {
                        polyRect.Closed = true;
                        // Applies the jig's UCS matrix so the 2D polyline is placed where the
                        // corners were picked.
                        polyRect.TransformBy(jig.UCS);
                        // Append polyline to database.
                        btr.AppendEntity(polyRect);
                        
                        tr.AddNewlyCreatedDBObject(polyRect, true);

                        // Save our data.
                        tr.Commit();

                        // createdRect is set only after the commit, so it stays null when no
                        // rectangle is drawn.
                        createdRect = polyRect;
                    }
                }
            }
            catch (System.Exception e)
            {
                // Leave this here for testing purposes.
                throw new System.Exception(e.Message);
            }

            return returnList;
        }

        private static bool jigglingStarted = false;
        private static bool cancelCalled = false;
    }
}
