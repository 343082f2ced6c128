// Stand-in for the AutoCAD host's Autodesk.AutoCAD.GraphicsSystem and
// Autodesk.AutoCAD.GraphicsInterface API as this plug-in uses it: views, devices and models as
// plain objects that keep what is added to them and the camera of each view.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.GraphicsInterface
{
    public enum VisualStyleType
    {
        Conceptual
    }

    public class VisualStyle : IDisposable
    {
        private readonly VisualStyleType mType;

        public VisualStyle(VisualStyleType type)
        {
            mType = type;
        }

        public void Dispose()
        {
        }
    }

    public class WorldDraw
    {
        internal WorldDraw()
        {
        }

        public WorldGeometry Geometry { get; } = new WorldGeometry();
    }

    /// <summary>
    /// Takes drawn objects under a stack of model transforms.
    /// </summary>
    public class WorldGeometry
    {
        private readonly Stack<Matrix3d> mTransforms = new Stack<Matrix3d>();
        private readonly List<KeyValuePair<DBObject, Matrix3d>> mDrawn = new List<KeyValuePair<DBObject, Matrix3d>>();

        internal WorldGeometry()
        {
            mTransforms.Push(Matrix3d.Identity);
        }

        /// <summary>
        /// Makes later draws go through transform, on top of the transforms already pushed.
        /// </summary>
        public bool PushModelTransform(Matrix3d transform)
        {
            mTransforms.Push(mTransforms.Peek() * transform);
            return true;
        }

        public bool PopModelTransform()
        {
            mTransforms.Pop();
            return true;
        }

        /// <summary>
        /// Draws the object under the current model transform.
        /// </summary>
        public bool Draw(DBObject value)
        {
            mDrawn.Add(new KeyValuePair<DBObject, Matrix3d>(value, mTransforms.Peek()));
            return true;
        }
    }
}

namespace Autodesk.AutoCAD.GraphicsSystem
{
    public class GraphicsKernel : IDisposable
    {
        private bool mDisposed;

        public void Dispose()
        {
            mDisposed = true;
        }
    }

    public class Manager
    {
        internal Manager()
        {
        }

        public bool IsDisposed { get; }

        public Model CreateAutoCADModel(GraphicsKernel kernel)
        {
            return new Model();
        }

        /// <summary>
        /// Creates a device that draws into the window with the handle hwnd.
        /// </summary>
        public Device CreateAutoCADDevice(GraphicsKernel kernel, IntPtr hwnd)
        {
            return new Device();
        }
    }

    public class Model : IDisposable
    {
        internal Model()
        {
        }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    public class Device : IDisposable
    {
        private readonly List<View> mViews = new List<View>();

        internal Device()
        {
        }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// The window size in pixels, as given to OnSize.
        /// </summary>
        internal System.Drawing.Size Size { get; private set; } = new System.Drawing.Size(1, 1);

        public bool Add(View view)
        {
            mViews.Add(view);
            view.Device = this;
            return true;
        }

        public bool Erase(View view)
        {
            view.Device = null;
            return mViews.Remove(view);
        }

        public void EraseAll()
        {
            mViews.ForEach(v => v.Device = null);
            mViews.Clear();
        }

        public void OnSize(System.Drawing.Size size)
        {
            Size = size;
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    /// <summary>
    /// A camera on drawables: it looks from a position at a target with an up vector, and its
    /// field covers width by height drawing units around the target.
    /// </summary>
    public class View : IDisposable
    {
        private readonly List<DBObject> mDrawables = new List<DBObject>();
        private Point3d mPosition = new Point3d(0, 0, 1);
        private Point3d mTarget = Point3d.Origin;
        private Vector3d mUp = Vector3d.YAxis;
        private double mWidth = 1.0;
        private double mHeight = 1.0;
        private bool mValid;

        public bool IsDisposed { get; private set; }

        public Autodesk.AutoCAD.GraphicsInterface.VisualStyle VisualStyle { get; set; }

        internal Device Device { get; set; }

        /// <summary>
        /// The part of the device the view covers, as fractions of the device size.
        /// </summary>
        public Extents3d ViewportExtents => new Extents3d(Point3d.Origin, new Point3d(1, 1, 0));

        /// <summary>
        /// Maps world coordinates to eye coordinates: X right, Y up and Z towards the viewer, with
        /// the camera position at the origin.
        /// </summary>
        public Matrix3d ViewingMatrix
        {
            get
            {
                GetAxes(out Vector3d x, out Vector3d y, out Vector3d z);
                Vector3d p = mPosition - Point3d.Origin;
                return new Matrix3d(new double[]
                {
                    x.X, x.Y, x.Z, -x.DotProduct(p),
                    y.X, y.Y, y.Z, -y.DotProduct(p),
                    z.X, z.Y, z.Z, -z.DotProduct(p),
                    0, 0, 0, 1
                });
            }
        }

        /// <summary>
        /// Maps world coordinates to device pixels: the field is fitted to the device, with the
        /// target at the centre and pixel Y growing downwards.
        /// </summary>
        public Matrix3d WorldToDeviceMatrix
        {
            get
            {
                System.Drawing.Size size = Device?.Size ?? new System.Drawing.Size(1, 1);
                double w = Math.Max(size.Width, 1);
                double h = Math.Max(size.Height, 1);
                double depth = (mTarget - mPosition).Length;
                Matrix3d toDevice = new Matrix3d(new double[]
                {
                    w / Math.Max(mWidth, 1e-9), 0, 0, w / 2,
                    0, -h / Math.Max(mHeight, 1e-9), 0, h / 2,
                    0, 0, 1, depth,
                    0, 0, 0, 1
                });
                return toDevice * ViewingMatrix;
            }
        }

        /// <summary>
        /// Adds a drawable, drawn through the model.
        /// </summary>
        public bool Add(DBObject drawable, Model model)
        {
            mDrawables.Add(drawable);
            mValid = false;
            return true;
        }

        public void EraseAll()
        {
            mDrawables.Clear();
            mValid = false;
        }

        public void SetView(Point3d position, Point3d target, Vector3d upVector, double fieldWidth, double fieldHeight)
        {
            mPosition = position;
            mTarget = target;
            mUp = upVector;
            mWidth = fieldWidth;
            mHeight = fieldHeight;
        }

        /// <summary>
        /// Centres the view on the box and fits the field to the box as seen from the current
        /// direction, keeping the camera distance.
        /// </summary>
        public void ZoomExtents(Point3d minPoint, Point3d maxPoint)
        {
            Point3d center = minPoint + 0.5 * (maxPoint - minPoint);
            mPosition = center + (mPosition - mTarget);
            mTarget = center;
            Extents3d box = new Extents3d(minPoint, maxPoint);
            box.TransformBy(ViewingMatrix);
            mWidth = box.MaxPoint.X - box.MinPoint.X;
            mHeight = box.MaxPoint.Y - box.MinPoint.Y;
        }

        public void Invalidate()
        {
            mValid = false;
        }

        public void Update()
        {
            mValid = true;
        }

        /// <summary>
        /// Moves camera and target together by the vector, given in eye coordinates.
        /// </summary>
        public void Dolly(Vector3d vector)
        {
            GetAxes(out Vector3d x, out Vector3d y, out Vector3d z);
            Vector3d move = x * vector.X + y * vector.Y + z * vector.Z;
            mPosition = mPosition + move;
            mTarget = mTarget + move;
        }

        /// <summary>
        /// Magnifies by the factor: a factor above 1 narrows the field.
        /// </summary>
        public void Zoom(double factor)
        {
            mWidth /= factor;
            mHeight /= factor;
        }

        /// <summary>
        /// Turns the camera about the target: by x radians about the up axis, then by y radians
        /// about the horizontal screen axis.
        /// </summary>
        public void Orbit(double x, double y)
        {
            GetAxes(out Vector3d side, out Vector3d up, out Vector3d back);
            Vector3d offset = (mPosition - mTarget).RotateBy(x, up);
            side = side.RotateBy(x, up);
            offset = offset.RotateBy(y, side);
            mUp = up.RotateBy(y, side);
            mPosition = mTarget + offset;
        }

        /// <summary>
        /// Turns the up vector by the angle about the viewing direction.
        /// </summary>
        public void Roll(double angle)
        {
            mUp = mUp.RotateBy(angle, mTarget - mPosition);
        }

        public void Dispose()
        {
            IsDisposed = true;
        }

        /// <summary>
        /// The eye axes in world coordinates: x right, y up, z from target to camera.
        /// </summary>
        private void GetAxes(out Vector3d x, out Vector3d y, out Vector3d z)
        {
            z = (mPosition - mTarget).GetNormal();
            x = mUp.CrossProduct(z);
            if (x.Length < 1e-12)
            {
                x = z.GetPerpendicularVector();
            }

            x = x.GetNormal();
            y = z.CrossProduct(x);
        }
    }
}
