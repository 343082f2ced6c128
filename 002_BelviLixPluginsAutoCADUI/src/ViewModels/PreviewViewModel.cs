/*
 * Owns the AutoCAD graphics preview for one unit and redraws it on demand. The constructor builds
 * a Windows Forms control, binds a GraphicsSystemPreview to the active document and that control's
 * window handle, and attempts a first draw. UpdatePreview, serialised by a lock shared by all
 * instances, clears the preview and then, under a document lock and a transaction, finds or
 * creates an entity for the unit. It adds a system-coloured arrow for each connection to the
 * preview, not to the drawing, and frames the result. Entities built here are collected in createdEntities
 * and disposed when the preview is next erased or disposed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using BelviLix.Plugins.AutoCAD.AHU;
using BelviLix.Plugins.AutoCAD.Utils;
using BelviLix.Plugins.MagiCOM;
using BelviLix.Plugins.Models.AHU;
using Welvidor.WPFAPI.ViewModels;

namespace BelviLix.Plugins.AutoCAD.UI.ViewModels
{
    /// <summary>
    /// Viewmodel for the AHU installer preview
    /// </summary>
    public class PreviewViewModel : VMBase
    {
        /// <summary>
        /// Lock object to sync updates
        /// </summary>
        private static object updatePreviewLocker = new object();
        /// <summary>
        /// Bound to the document and the control handle in the constructor; Dispose sets it to
        /// null.
        /// </summary>
        private GraphicsSystemPreview graphicsPreview;
        private GraphicsSystemPreviewControl graphicsPreviewControl;
        /// <summary>
        /// The active document captured at construction. UpdatePreview reads the current space from
        /// this document's database.
        /// </summary>
        private Autodesk.AutoCAD.ApplicationServices.Document document;
        PluginAhu ahu;
        /// <summary>
        /// Holds the block references and arrows built for rendering. They are disposed when the
        /// preview is erased for the next update, and in Dispose.
        /// </summary>
        HashSet<Entity> createdEntities;

        /// <summary>
        /// Constructor
        /// </summary>
        public PreviewViewModel()
        {
            // Stays false until the hosting view has loaded, so Ahu changes made before then do
            // not redraw.
            PreviewViewLoaded = false;
            createdEntities = new HashSet<Entity>();

            GraphicsPreviewControl = new GraphicsSystemPreviewControl();
            // Gives the control a starting size of 100 by 100 until the host lays it out.
            GraphicsPreviewControl.Size = new System.Drawing.Size(100, 100);

            graphicsPreview = new GraphicsSystemPreview();

            document = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Reading Handle makes Windows Forms create the native window now, so the preview can
            // bind to it before the control is shown.
            graphicsPreview.Init(document, GraphicsPreviewControl.Handle);
            GraphicsPreviewControl.SetGSPreview(graphicsPreview);
            // In a new instance the unit is still null, so this call returns at its type check.
            UpdatePreview();
        }

        /// <summary>
        /// PreviewViewLoaded
        /// </summary>
        public bool PreviewViewLoaded { get; set; }

        /// <summary>
        /// PluginAhu
        /// </summary>
        public PluginAhu Ahu
        {
            get => ahu;
            set
            {
                // Uses reference comparison, so reassigning the same unit object does not redraw
                // even if its data has changed.
                if (ahu != value)
                {
                    ahu = value;
                    if (PreviewViewLoaded)
                    {
                        UpdatePreview();
                    }
                }
            }
        }

        /// <summary>
        /// GraphicsPreviewControl
        /// </summary>
        public GraphicsSystemPreviewControl GraphicsPreviewControl
        {
            get => graphicsPreviewControl;
            set
            {
                graphicsPreviewControl = value;
            }
        }

        /// <summary>
        /// Dispose associated resources
        /// </summary>
        public bool Dispose()
        {
            try
            {
                // The preview is disposed before the control whose handle it draws into.
                graphicsPreview.Dispose();
                graphicsPreview = null;
                DisposeCreatedEntities();

                GraphicsPreviewControl.Dispose();
                GraphicsPreviewControl = null;
            }
            catch(Exception)
            {
                // On failure the method returns false, and any fields already set to null stay
                // null.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates the preview of the current AHU together with its airflow arrows.
        /// </summary>
        public void UpdatePreview()
        {
            // The lock object is static, so updates from every preview instance run one at a time.
            lock (updatePreviewLocker)
            {
                // The pattern binds a local of the derived type that hides the field. Anything
                // that is not a BaseBelviLixAhu, including null, leaves the current preview
                // untouched.
                if (!(this.ahu is BaseBelviLixAhu ahu))
                {
                    return;
                }

                graphicsPreview.ErasePreview();
                // The erased preview no longer draws the entities built for it by the last update.
                DisposeCreatedEntities();
                graphicsPreview.SetVisualStyle(VisualStyleType.Conceptual);

                var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                // The document lock is needed to write from a dialog. The using blocks release the
                // lock and the transaction even if an exception is thrown.
                using (var documentLock = doc.LockDocument())
                {
                    using (Transaction tr = doc.TransactionManager.StartTransaction())
                    {
                        // Only read: the arrows are drawn in the preview, not added to it. If the
                        // as-cast gives null, the arrows and the view setup are skipped.
                        var blockTableRecord = tr.GetObject(document.Database.CurrentSpaceId, OpenMode.ForRead) as BlockTableRecord;
                        Entity entityToRender = null;
                        // A default Matrix3d is all zeros, not the identity. Every branch that
                        // sets entityToRender also replaces it.
                        Matrix3d ucsRotation = new Matrix3d();

                        // An existing drawing object is reused only when the handle is real and
                        // the action is Create or Replace. In every other case the DXF block path
                        // below is taken.
                        if (AcadHandlesList.IsRealAcadHandle(ahu.Handle))
                        {
                            if (ahu.UpdateAction == UpdateActions.Create || ahu.UpdateAction == UpdateActions.Replace)
                            {
                                DBObject obj = tr.GetObject(ACADUtils.GetObjectId(ahu.Handle), OpenMode.ForRead);
                                if (obj is Entity entity)
                                {
                                    entityToRender = entity;
                                    BlockReference br = entityToRender as BlockReference;
                                    if (br != null)
                                    {
                                        // For a block reference, its block transform becomes the
                                        // matrix used to place the arrows.
                                        ucsRotation = br.BlockTransform;
                                        graphicsPreview.AddEntity(br);
                                    }
                                    else
                                    {
                                        MagiComUtils mcu = MagiComUtils.GetMagiComUtilsInstance();
                                        // Other entities use the unit's own transformation matrix
                                        // instead.
                                        ucsRotation = ACADUtils.dotNetMatrixToAcadMatrix(ahu.GetTransformationMatrix());
                                        System.Windows.Media.Media3D.Point3D ObjTransformedMin = new System.Windows.Media.Media3D.Point3D(0, 0, 0);
                                        System.Windows.Media.Media3D.Point3D ObjTransformedMax = new System.Windows.Media.Media3D.Point3D(0, 0, 0);
                                        
                                        // The extents start at the origin and are filled by
                                        // reference. When they are available, they are moved into
                                        // world coordinates and passed along with the entity;
                                        // otherwise the entity is added on its own.
                                        if (mcu.GetPartCustomExtents(ahu.Handle, ref ObjTransformedMin, ref ObjTransformedMax))
                                        {
                                            ObjTransformedMin = ahu.GetTransformationMatrix().Transform(ObjTransformedMin);
                                            ObjTransformedMax = ahu.GetTransformationMatrix().Transform(ObjTransformedMax);
                                            graphicsPreview.AddEntity(entityToRender, ObjTransformedMin, ObjTransformedMax);
                                        }
                                        else
                                        {
                                            graphicsPreview.AddEntity(entityToRender);
                                        }
                                    }
                                }
                            }
                        }

                        // Create dxf blockreference for empty handle
                        if (entityToRender == null)
                        {
                            // Falls back to a block built from the unit's DXF file when no drawing
                            // entity was found.
                            string safeBlockName = ACADUtils.GetSafeBlockNameFromDxfFileName(ahu.DxfFileName);
                            String blockHandle = ACADUtils.FindBlockByName(safeBlockName);
                            // The DXF is imported only on the first pass. After that, the block
                            // found by its safe name is reused.
                            if (ahu.DxfBlockCreatedOnce == false)
                            {
                                string ahuApplicationName = string.Empty;
                                if (ahu.CustomerData != null)
                                {
                                    ahuApplicationName = ahu.CustomerData.ApplicationName;
                                }
                                // Else create as needed, insert block
                                blockHandle = ACADUtils.InsertDxfBlock(
                                ahu.GetApplicationTempFilePath(ahu.DxfFileName,ahuApplicationName), 
                                safeBlockName
                                );
                            }

                            if (AcadHandlesList.IsRealAcadHandle(blockHandle))
                            {
                                // A new reference at the origin with the block's default
                                // transform. It is rendered and tracked here but never appended to
                                // the database.
                                BlockReference br = new BlockReference(new Point3d(), ACADUtils.GetObjectId(blockHandle));
                                ucsRotation = br.BlockTransform;
                                entityToRender = br;
                                graphicsPreview.AddEntity(entityToRender);
                                createdEntities.Add(entityToRender);

                                // Stores the handle of the block definition, not of the reference,
                                // on the unit. The flag stops the DXF from being imported again on
                                // later updates.
                                ahu.Handle = br.BlockId.Handle.ToString();
                                ahu.DxfBlockCreatedOnce = true;
                            }
                        }

                        // Arrows and view framing happen only when something was rendered and the
                        // current space opened as a block table record.
                        if (entityToRender != null && blockTableRecord != null)
                        {
                            //Create Direction Arrows
                            foreach (Entity arrow in CreateAirflowArrows(ucsRotation, ahu.CustomerData?.SupplySystemColor, ahu.CustomerData?.OutdoorSystemColor, ahu.CustomerData?.ExtractSystemColor, ahu.CustomerData?.ExhaustSystemColor))
                            {
                                // Like the unit's block reference, each arrow is rendered and
                                // tracked here but never appended to the database.
                                createdEntities.Add(arrow);
                                graphicsPreview.AddEntity(arrow);
                            }

                            graphicsPreview.SetView(new System.Windows.Media.Media3D.Vector3D(0, -1, 0)); //Set view as top view
                            // Fits the view to all the added entities, then applies a 0.8 zoom
                            // factor to the fitted view.
                            graphicsPreview.ZoomExtents();
                            graphicsPreview.ZoomView(0.8);
                        }
                        // Committing keeps the block definition imported from the DXF file.
                        tr.Commit();
                    }
                }
                // Runs after the locks are released, and also when nothing was found, in which
                // case it shows the cleared preview.
                graphicsPreview.RefreshView();
            }
        }

        /// <summary>
        /// Disposes the entities built for the preview and forgets them.
        /// </summary>
        private void DisposeCreatedEntities()
        {
            foreach (Entity entity in createdEntities)
            {
                entity.Dispose();
            }
            createdEntities.Clear();
        }

        /// <summary>
        /// Render arrowshape of airflow direction to preview 
        /// </summary>
        /// <param name="block_m">Block transformation</param>
        private List<Entity> CreateAirflowArrows(Matrix3d block_m, Color? supplySystem, Color? outdoorSystem, Color? extractSystem, Color? exhaustSystem)
        {
            // Builds one arrow per connection of the unit and returns them without adding them
            // anywhere; the caller renders them.
            List<Entity> result = new List<Entity>();

            //Check if Item is AHU
            if (ahu == null)
            {
                return result;
            }

            // Arrow length in drawing units, fixed whatever the size of the unit.
            double arrowlength = 500;

            // The AutoCAD matrix is converted back to a WPF matrix, because the connections take
            // that type.
            System.Windows.Media.Media3D.Matrix3D m = ACADUtils.AcadMatrixToDotNetMatrix(block_m);

            foreach (BelviLixAhuConnection con in ahu.Connections)
            {
                // Updates the connection with the placement matrix before its Position, Direction
                // and Normal are read.
                con.UpdateWCS(m, false);

                // The default colour comes from the system type. Duct connections of the four
                // listed types use the customer colour when it is set. For example, a supply duct
                // with SupplySystemColor null falls back to the default supply colour, and a
                // non-duct connection always uses the default.
                Color systemColor = MagiDefines.GetSystemColor(con.GetSystemTypeEWA());
                if (con.IsDuctConnection())
                {
                    switch (con.GetSystemTypeEWA())
                    {
                        case MagiDefines.EWA_SystemType.ewa_outdoor:
                            systemColor = outdoorSystem ?? MagiDefines.GetSystemColor(con.GetSystemTypeEWA());
                            break;
                        case MagiDefines.EWA_SystemType.ewa_supply:
                            systemColor = supplySystem ?? MagiDefines.GetSystemColor(con.GetSystemTypeEWA());
                            break;
                        case MagiDefines.EWA_SystemType.ewa_extract:
                            systemColor = extractSystem ?? MagiDefines.GetSystemColor(con.GetSystemTypeEWA());
                            break;
                        case MagiDefines.EWA_SystemType.ewa_exhaust:
                            systemColor = exhaustSystem ?? MagiDefines.GetSystemColor(con.GetSystemTypeEWA());
                            break;
                    }
                }

                // Faces outside of the unit, ie. into the casing
                ACADUtils.CreateArrow(ref result, con.Position, con.Direction, con.Normal, arrowlength, ACADUtils.GetACADColorIndexFromRGB(systemColor), con.IsFlowInsideUnit() && ahu.IsComponent == false);
            }

            // Returns an empty list when the unit is null, as well as when it has no connections.
            return result;
        }
    }
}
