/*
 * Shows drawing content in a preview window embedded in a host control. GraphicsSystemPreview
 * must get Init with the document and the control's window handle first. Content then goes in through
 * AddCurrentSpaceToView or AddEntity, which also grow the shared ViewExtents box that SetView,
 * SetViewFromDB and ZoomExtents use to frame the view. The host forwards its mouse and size
 * events, which drive the pan, orbit and zoom state.
 */
#region Namespaces
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;

using Acad = Autodesk.AutoCAD.DatabaseServices;
using System.Windows.Media.Media3D;
#endregion

namespace BelviLix.Plugins.AutoCAD.Utils
{
    /// <summary>
    /// Owns one graphics-system view, model, device and kernel bound to a host window. Every public
    /// method except Init, Dispose, ErasePreview and OnSizeChanged does nothing until Init has
    /// created all four objects.
    /// </summary>
    public class GraphicsSystemPreview : IDisposable
    {
        /// <summary>
        /// Taken from the document in Init. Dispose only drops it and never disposes it.
        /// </summary>
        public Autodesk.AutoCAD.GraphicsSystem.Manager mpManager;
        public Autodesk.AutoCAD.GraphicsSystem.Device mpDevice;
        public Autodesk.AutoCAD.GraphicsSystem.Model mpModel;
        public Autodesk.AutoCAD.GraphicsSystem.View mpView;
        public Autodesk.AutoCAD.GraphicsSystem.GraphicsKernel mpGraphicsKernel;

        /// <summary>
        /// Drag flags set by OnMouseDown and cleared by OnMouseUp; OnMouseMove pans or orbits only
        /// while the matching flag is true.
        /// </summary>
        private bool mbPanning = false;
        private bool mbOrbiting = false;
        /// <summary>
        /// Accumulated bounding box of everything added to the view. It is reset by ErasePreview,
        /// replaced by AddCurrentSpaceToView and grown by both AddEntity overloads.
        /// </summary>
        Extents3d ViewExtents = new Extents3d();
        /// <summary>
        /// Last mouse position seen. PanView and OrbitView work from the change since this point
        /// and return the new position, so each mouse move applies only a small step.
        /// </summary>
        System.Drawing.Point mStartPoint;

        public GraphicsSystemPreview()
        {
        }

        /// <summary>
        /// The kernel is not part of this check.
        /// </summary>
        private bool IsInitialized()
        {
            return (mpManager != null && mpDevice != null && mpModel != null && mpView != null);
        }
        /// <summary>
        /// Tears down in a fixed order: the view is detached from the device first, then the kernel
        /// and view are released, then the model and device. Each step is guarded by null and
        /// IsDisposed checks, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (mpDevice != null && !mpDevice.IsDisposed)
            {
                mpDevice.Erase(mpView);
            }

            if (mpView != null && !mpView.IsDisposed)
            {
                mpGraphicsKernel.Dispose();
                mpGraphicsKernel = null;

                mpView.EraseAll();
                mpView.Dispose();
                mpView = null;
            }

            if (mpManager != null && !mpManager.IsDisposed)
            {
                if (mpModel != null && !mpModel.IsDisposed)
                {
                    mpModel.Dispose();
                    mpModel = null;
                }

                if (mpDevice != null && !mpDevice.IsDisposed)
                {
                    mpDevice.EraseAll();
                    mpDevice.Dispose();
                    mpDevice = null;
                }

                mpManager = null;
            }
        }

        /// <summary>
        /// Runs only once, while mpManager is still null, so later calls with another document or
        /// window keep the first binding. The model and the device share one kernel, and the view
        /// has to be added to the device before anything drawn into it can appear.
        /// </summary>
        public void Init(Document doc, IntPtr control_hwnd)
        {
            if (mpManager == null)
            {
                mpManager = doc.GraphicsManager;
                mpView = new Autodesk.AutoCAD.GraphicsSystem.View();
                mpGraphicsKernel = new Autodesk.AutoCAD.GraphicsSystem.GraphicsKernel();
                mpModel = mpManager.CreateAutoCADModel(mpGraphicsKernel);
                mpDevice = mpManager.CreateAutoCADDevice(mpGraphicsKernel, control_hwnd);
                mpDevice.Add(mpView);
            }
        }

        /// <summary>
        /// Clears the drawn content and the framing box, but keeps the view, model and device, so
        /// new content can be added right away.
        /// </summary>
        public void ErasePreview()
        {
            if (mpView != null)
            {
                mpView.EraseAll();        
                ViewExtents = new Extents3d();
            }
        }

        public void AddCurrentSpaceToView(Autodesk.AutoCAD.DatabaseServices.Database db)
        {
            if (!IsInitialized())
            {
                return;
            }

            // Opens the current model or paper space read-only. The two extra arguments also allow
            // an erased record and force it open on a locked layer, and the record is closed when
            // the using block ends.
            using (BlockTableRecord active_block = db.CurrentSpaceId.Open(OpenMode.ForRead, true, true) as BlockTableRecord)
            {
                mpView.Add(active_block, mpModel);
            }

            // Any inverted axis means the database holds no valid extents. Fixed values are then
            // written back into the database itself, so the framing below has a non-empty box.
            if ((db.Extmax.X < db.Extmin.X) || (db.Extmax.Y < db.Extmin.Y) || (db.Extmax.Z < db.Extmin.Z))
            {
                db.Extmin = new Autodesk.AutoCAD.Geometry.Point3d(0, 0, 0);
                db.Extmax = new Autodesk.AutoCAD.Geometry.Point3d(400, 400, 400);
            }
            // Replaces the framing box, not merges it, so anything added earlier with AddEntity no
            // longer counts toward framing.
            ViewExtents = new Extents3d(db.Extmin, db.Extmax); 
        }
        
        /// <summary>
        /// Frames the whole ViewExtents box when looking along the given direction, with no twist.
        /// </summary>
        public void SetView(System.Windows.Media.Media3D.Vector3D ViewDirection)
        {
            if (!IsInitialized())
            {
                return;
            }

            Autodesk.AutoCAD.Geometry.Vector3d vecDir = ACADUtils.dotNetVectorToAcadVector(ViewDirection);
            vecDir = vecDir.GetNormal();
            // Any perpendicular serves as the in-plane axis; the rotation by 0 leaves it
            // unchanged.
            Autodesk.AutoCAD.Geometry.Vector3d upVec = vecDir.GetPerpendicularVector().GetNormal();
            upVec = upVec.RotateBy(0, -vecDir);
            Autodesk.AutoCAD.Geometry.Vector3d sideVec = vecDir.CrossProduct(upVec);

            // Centre of the framing box. For example, extents (0,0,0) to (10,20,30) give a centre
            // of (5,10,15).
            Autodesk.AutoCAD.Geometry.Point3d midPnt = ViewExtents.MinPoint + 0.5 * (ViewExtents.MaxPoint - ViewExtents.MinPoint);
            // The inverse matrix expresses points in a frame whose X axis is upVec and Y axis is
            // sideVec, both centred on midPnt. The box's extent along those axes then gives the
            // field width and height that the view needs in order to fit it.
            Autodesk.AutoCAD.Geometry.Matrix3d UCS = Autodesk.AutoCAD.Geometry.Matrix3d.AlignCoordinateSystem(midPnt, Autodesk.AutoCAD.Geometry.Vector3d.XAxis, Autodesk.AutoCAD.Geometry.Vector3d.YAxis,
                Autodesk.AutoCAD.Geometry.Vector3d.ZAxis, midPnt, upVec, sideVec, vecDir).Inverse();
            Extents3d tmpExtents = new Extents3d(ViewExtents.MinPoint, ViewExtents.MaxPoint);
            tmpExtents.TransformBy(UCS);
            double Width = Math.Abs(tmpExtents.MaxPoint.X - tmpExtents.MinPoint.X);
            double Height = Math.Abs(tmpExtents.MaxPoint.Y - tmpExtents.MinPoint.Y);
            // The camera sits one unit from the centre along the view direction and looks back at
            // the centre. sideVec is passed as the view's up vector, which makes upVec the
            // horizontal screen axis and matches Width and Height above.
            Autodesk.AutoCAD.Geometry.Point3d uViewTarget = midPnt + vecDir;

            mpView.SetView(uViewTarget, midPnt, sideVec, Width, Height);
        }

        /// <summary>
        /// Same framing as SetView, but the direction and twist come from the active viewport. The
        /// width, height and target filled in by GetActiveViewPortInfo are not used; framing still
        /// comes from ViewExtents.
        /// </summary>
        public void SetViewFromDB()
        {
            if (!IsInitialized())
            {
                return;
            }

            // Get the current view closest to the state to the current drawing state
            double dFieldWidth = 0.0;
            double dFieldHeight = 0.0;
            double dTwistAngle = 0.0;
            Autodesk.AutoCAD.Geometry.Point3d uTarget = new Autodesk.AutoCAD.Geometry.Point3d();
            Autodesk.AutoCAD.Geometry.Vector3d vecViewDir = new Autodesk.AutoCAD.Geometry.Vector3d();
            ACADUtils.GetActiveViewPortInfo(ref dFieldWidth, ref dFieldHeight, ref uTarget, ref vecViewDir, ref dTwistAngle, true);
            vecViewDir = vecViewDir.GetNormal();
            Autodesk.AutoCAD.Geometry.Vector3d upVec = vecViewDir.GetPerpendicularVector().GetNormal();
            // Applies the viewport's twist about the view direction, so the preview is rolled the
            // same way as the drawing view.
            upVec = upVec.RotateBy(dTwistAngle, -vecViewDir);
            Autodesk.AutoCAD.Geometry.Vector3d sideVec = vecViewDir.CrossProduct(upVec);

            Autodesk.AutoCAD.Geometry.Point3d midPnt = ViewExtents.MinPoint + 0.5 * (ViewExtents.MaxPoint - ViewExtents.MinPoint);
            Autodesk.AutoCAD.Geometry.Matrix3d UCS = Autodesk.AutoCAD.Geometry.Matrix3d.AlignCoordinateSystem(midPnt, Autodesk.AutoCAD.Geometry.Vector3d.XAxis, Autodesk.AutoCAD.Geometry.Vector3d.YAxis,
                Autodesk.AutoCAD.Geometry.Vector3d.ZAxis, midPnt, upVec, sideVec, vecViewDir).Inverse();
            Extents3d tmpExtents = new Extents3d(ViewExtents.MinPoint, ViewExtents.MaxPoint);
            tmpExtents.TransformBy(UCS);
            double Width = Math.Abs(tmpExtents.MaxPoint.X - tmpExtents.MinPoint.X);
            double Height = Math.Abs(tmpExtents.MaxPoint.Y - tmpExtents.MinPoint.Y);
            Autodesk.AutoCAD.Geometry.Point3d uViewTarget = midPnt + vecViewDir;

            mpView.SetView(uViewTarget, midPnt, sideVec, Width, Height);
        }
        
        public void AddEntity(Autodesk.AutoCAD.DatabaseServices.Entity entity)
        {
            if (!IsInitialized())
            {
                return;
            }

            // Reading GeometricExtents can throw for some entities. The exception is swallowed so
            // that the entity is still added to the view, just without adding to the framing box.
            try
            {
                if (entity.Bounds != null)
                {
                    ViewExtents.AddExtents(entity.GeometricExtents); 
                }
            }
            catch
            {
            }

            mpView.Add(entity, mpModel);
        }

        /// <summary>
        /// Grows the framing box by caller-supplied corners given as WPF points, then also by the
        /// entity's own extents through the other overload.
        /// </summary>
        public void AddEntity(Autodesk.AutoCAD.DatabaseServices.Entity entity, Point3D ext_min, Point3D ext_max)
        {
            if (!IsInitialized())
            {
                return;
            }

            ViewExtents.AddPoint(new Autodesk.AutoCAD.Geometry.Point3d(ext_min.X, ext_min.Y, ext_min.Z));
            ViewExtents.AddPoint(new Autodesk.AutoCAD.Geometry.Point3d(ext_max.X, ext_max.Y, ext_max.Z));
            AddEntity(entity);
        }


        public void ZoomExtents()
        {
            if (!IsInitialized())
            {
                return;
            }
            // Fits the view to the accumulated box and does not repaint; RefreshView is still
            // needed afterwards.
            mpView.ZoomExtents(ViewExtents.MinPoint, ViewExtents.MaxPoint); 
        }

        public void RefreshView()
        {
            if (!IsInitialized())
            {
                return;
            }

            // Invalidate marks the view as stale and Update repaints it, so both are needed for a
            // change to show.
            mpView.Invalidate();
            mpView.Update();
        }

        public void SetVisualStyle(Autodesk.AutoCAD.GraphicsInterface.VisualStyleType vs)
        {
            if (!IsInitialized())
            {
                return;
            }

            // The old style is disposed only after the new one is assigned, so the view never
            // points at a disposed style.
            Autodesk.AutoCAD.GraphicsInterface.VisualStyle oldVS = mpView.VisualStyle;
            mpView.VisualStyle = new Autodesk.AutoCAD.GraphicsInterface.VisualStyle(vs);
            if (oldVS != null)
            {
                oldVS.Dispose();
            }
        }


        /// <summary>
        /// Pans by the mouse movement since mStartPoint, then returns the new location for the
        /// caller to store as the next start point.
        /// </summary>
        System.Drawing.Point PanView(System.Drawing.Point location)
        {
            double scale = 10;

            // Screen X is negated and Y kept as is. For example, moving from (100,100) to (110,95)
            // gives (-10,-5,0), and the scale of 10 makes that (-100,-50,0) before the dolly.
            Autodesk.AutoCAD.Geometry.Vector3d panDir = new Autodesk.AutoCAD.Geometry.Vector3d((-(location.X - mStartPoint.X)), (location.Y - mStartPoint.Y), 0);
            panDir = panDir * scale;
            panDir.TransformBy(mpView.ViewingMatrix * mpView.WorldToDeviceMatrix.Inverse());
            mpView.Dolly(panDir);

            return location;
        }

        public void ZoomView(double ZoomFactor)
        {
            if (!IsInitialized())
            {
                return;
            }

            mpView.Zoom(ZoomFactor);
        }

        /// <summary>
        /// Virtual-trackball orbit. The last and current mouse points are lifted onto a unit sphere
        /// centred on the viewport, and the view turns by the rotation that carries one onto the
        /// other.
        /// </summary>
        System.Drawing.Point OrbitView(System.Drawing.Point location, System.Drawing.Size client_rectangle_size)
        {
            double deltaAlpha = 1.570796326795;
            System.Drawing.Rectangle viewportRectangle;
            // Viewport extents are fractions of the client area, so multiplying by the client size
            // gives pixels.
            Autodesk.AutoCAD.Geometry.Point2d vpExtents_Min = new Autodesk.AutoCAD.Geometry.Point2d(mpView.ViewportExtents.MinPoint.X * client_rectangle_size.Width,
                mpView.ViewportExtents.MinPoint.Y * client_rectangle_size.Height);
            Autodesk.AutoCAD.Geometry.Point2d vpExtents_Max = new Autodesk.AutoCAD.Geometry.Point2d(mpView.ViewportExtents.MaxPoint.X * client_rectangle_size.Width,
                mpView.ViewportExtents.MaxPoint.Y * client_rectangle_size.Height);

            viewportRectangle = new System.Drawing.Rectangle((int)vpExtents_Min.X, (int)vpExtents_Min.Y, 
                (int)Math.Abs(vpExtents_Max.X - vpExtents_Min.X), (int)Math.Abs(vpExtents_Max.Y - vpExtents_Min.Y));

            int normWidth = viewportRectangle.Right - viewportRectangle.Left + 1;
            int normHeight = viewportRectangle.Bottom - viewportRectangle.Top + 1;
            int normCenterX = (int)((normWidth) / 2.0f + viewportRectangle.Left);
            int normCenterY = (int)((normHeight) / 2.0f + viewportRectangle.Top);
            // Sphere radius is 40% of the shorter side. For a 400x300 client with full-window
            // extents: normWidth 401, normHeight 301, centre (200,150), radius 120.4.
            double normRadius = (Math.Min(normWidth, normHeight)) * 0.4f;

            // Screen Y grows downward, so it is negated to make the sphere's Y point up.
            Autodesk.AutoCAD.Geometry.Vector3d startVector = new Autodesk.AutoCAD.Geometry.Vector3d((mStartPoint.X - normCenterX) / normRadius, -(mStartPoint.Y - normCenterY) / normRadius, 0);
            Autodesk.AutoCAD.Geometry.Vector3d posVector = new Autodesk.AutoCAD.Geometry.Vector3d((location.X - normCenterX) / normRadius, -(location.Y - normCenterY) / normRadius, 0);
            // Points outside the circle are pulled to the rim with Z = 0; points inside get Z =
            // sqrt(1 - x² - y²), so both vectors always have length 1.
            if (startVector.LengthSqrd > 1.0)
            {
                startVector = new Autodesk.AutoCAD.Geometry.Vector3d(startVector.X / startVector.Length, startVector.Y / startVector.Length, startVector.Z / startVector.Length);
            }
            else
            {
                startVector = new Autodesk.AutoCAD.Geometry.Vector3d(startVector.X, startVector.Y, Math.Sqrt(1.0 - startVector.X * startVector.X - startVector.Y * startVector.Y));
            }
            if (posVector.LengthSqrd > 1.0)
            {
                posVector = new Autodesk.AutoCAD.Geometry.Vector3d(posVector.X / posVector.Length, posVector.Y / posVector.Length, posVector.Z / posVector.Length);
            }
            else
            {
                posVector = new Autodesk.AutoCAD.Geometry.Vector3d(posVector.X, posVector.Y, Math.Sqrt(1.0 - posVector.X * posVector.X - posVector.Y * posVector.Y));
            }
            // For unit vectors the cross product is the rotation axis, and its length is the sine
            // of the angle between them. In the 400x300 example, dragging from (200,150) to
            // (260,150) gives start (0,0,1) and current (0.498,0,0.867), so the axis is
            // (0,0.498,0).
            Autodesk.AutoCAD.Geometry.Vector3d orthoVec = startVector;
            orthoVec = orthoVec.CrossProduct(posVector);
            Autodesk.AutoCAD.Geometry.Vector3d cp1 = orthoVec;
            cp1 = new Autodesk.AutoCAD.Geometry.Vector3d(cp1.X, cp1.Y, 0.0);
            // Roll angle that turns the axis's in-plane part onto a fixed direction. It is 0 in
            // the example, where the axis lies on Y.
            double x = Math.Atan2(cp1.X, cp1.Y);
            double vecLength = orthoVec.Length;
            // Tilt from the axis's angle to Z plus the constant deltaAlpha. A zero-length axis,
            // from identical points, leaves only deltaAlpha.
            double dy = (vecLength != 0.0) ? (Math.Acos(orthoVec.Z / vecLength) + deltaAlpha) : deltaAlpha;
            // Clamped so rounding cannot push Asin past its domain of [-1,1].
            if (vecLength > 1.0)
            {
                vecLength = 1.0;
            }
            // Turn angle, equal to the angle between the two sphere points: asin(0.498) ≈ 0.521
            // rad in the example.
            double dx = Math.Asin(vecLength);
            // Roll and tilt to bring the axis into place, orbit by dx, then undo the tilt and the
            // roll in reverse order, so the net effect is a turn of dx about the trackball axis.
            mpView.Roll(x);
            mpView.Orbit(0, dy);
            mpView.Orbit(dx, 0);
            mpView.Orbit(0, -dy);
            mpView.Roll(-x);

            return location;
        }

        /// <summary>
        /// Any negative wheel delta halves the zoom factor; zero or positive multiplies it by 1.5.
        /// The size of delta is ignored.
        /// </summary>
        public void OnMouseWheel(int delta)
        {
            if (!IsInitialized())
            {
                return;
            }

            if (delta < 0)
            {
                ZoomView(0.5);
            }
            else
            {
                ZoomView(1.5);
            }

            RefreshView();
        }

        public void OnMouseMove(
            bool mb_left,
            bool mb_right,
            bool mb_middle,
            System.Drawing.Point location,
            System.Drawing.Size client_rectangle_size
            )
        {
            if (!IsInitialized())
            {
                return;
            }

            // The two checks are independent, so both a pan and an orbit run if both flags are
            // set. The button flags passed in are not consulted here.
            if (mbPanning)
            {
                mStartPoint = PanView(location);
                RefreshView();
            }
            if (mbOrbiting)
            {
                mStartPoint = OrbitView(location, client_rectangle_size);
                RefreshView();
            }
        }

        // Mouse down event handler
        public void OnMouseDown(bool mb_left, bool mb_right, bool mb_middle, System.Drawing.Point location)
        {
            if (!IsInitialized())
            {
                return;
            }

            // Left starts orbiting and middle starts panning, with left winning if both are down.
            // The start point is recorded for any button, including right.
            if (mb_left)
            {
                mbOrbiting = true;
            }
            else if (mb_middle)
            {
                mbPanning = true;
            }
            mStartPoint = location;
        }

        // Mouse up event handler
        public void OnMouseUp(bool mb_left, bool mb_right, bool mb_middle, System.Drawing.Point location)
        {
            if (!IsInitialized())
            {
                return;
            }

            // Clears only the flag for the button reported as released, so releasing the right
            // button never ends a drag.
            if (mb_left)
            {
                mbOrbiting = false;
            }
            else if (mb_middle)
            {
                mbPanning = false;
            }
        }

        /// <summary>
        /// Needs only the device, so a resize is passed through even when the view or model is
        /// missing.
        /// </summary>
        public void OnSizeChanged(System.Drawing.Size size)
        {
            if (mpDevice == null)
            {
                return;
            }

            mpDevice.OnSize(size);
        }
    }
}
