// Stand-in for the AutoCAD host's Autodesk.AutoCAD.Geometry API as this plug-in uses it: value
// types with real vector and matrix arithmetic.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Geometry
{
    /// <summary>
    /// Tolerances used when comparing points.
    /// </summary>
    public class Tolerance
    {
        private Tolerance(double equalPoint)
        {
            EqualPoint = equalPoint;
        }

        public static Tolerance Global { get; } = new Tolerance(1e-10);

        /// <summary>
        /// Two points closer than this are equal.
        /// </summary>
        public double EqualPoint { get; }
    }

    /// <summary>
    /// A point in 3D space. The default value is the origin.
    /// </summary>
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Point3d Origin => new Point3d(0, 0, 0);

        /// <summary>
        /// Returns the point transformed by the matrix, translation included.
        /// </summary>
        public Point3d TransformBy(Matrix3d m)
        {
            return new Point3d(m[0, 0] * X + m[0, 1] * Y + m[0, 2] * Z + m[0, 3],
                               m[1, 0] * X + m[1, 1] * Y + m[1, 2] * Z + m[1, 3],
                               m[2, 0] * X + m[2, 1] * Y + m[2, 2] * Z + m[2, 3]);
        }

        public bool IsEqualTo(Point3d p)
        {
            return IsEqualTo(p, Tolerance.Global);
        }

        public bool IsEqualTo(Point3d p, Tolerance tolerance)
        {
            return (this - p).Length <= tolerance.EqualPoint;
        }

        public Vector3d GetVectorTo(Point3d p)
        {
            return p - this;
        }

        public static Vector3d operator -(Point3d a, Point3d b)
        {
            return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static Point3d operator +(Point3d p, Vector3d v)
        {
            return new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        }
    }

    public struct Point2d
    {
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }
    }

    /// <summary>
    /// A vector in 3D space.
    /// </summary>
    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        public double Length => Math.Sqrt(LengthSqrd);

        public double LengthSqrd => X * X + Y * Y + Z * Z;

        /// <summary>
        /// Returns the vector transformed by the matrix; translation does not apply to vectors.
        /// </summary>
        public Vector3d TransformBy(Matrix3d m)
        {
            return new Vector3d(m[0, 0] * X + m[0, 1] * Y + m[0, 2] * Z,
                                m[1, 0] * X + m[1, 1] * Y + m[1, 2] * Z,
                                m[2, 0] * X + m[2, 1] * Y + m[2, 2] * Z);
        }

        /// <summary>
        /// Returns the unit vector in the same direction; a zero vector is returned unchanged.
        /// </summary>
        public Vector3d GetNormal()
        {
            double length = Length;
            return length == 0 ? this : this * (1.0 / length);
        }

        /// <summary>
        /// Returns a vector perpendicular to this one, chosen by the arbitrary axis rule: the cross
        /// product with the world Y axis when this vector is close to the Z axis, otherwise with
        /// the world Z axis.
        /// </summary>
        public Vector3d GetPerpendicularVector()
        {
            const double limit = 1.0 / 64.0;
            Vector3d n = GetNormal();
            return Math.Abs(n.X) < limit && Math.Abs(n.Y) < limit ? YAxis.CrossProduct(this) : ZAxis.CrossProduct(this);
        }

        /// <summary>
        /// Rotates the vector by angle (radians, right-hand rule) about axis.
        /// </summary>
        public Vector3d RotateBy(double angle, Vector3d axis)
        {
            Vector3d k = axis.GetNormal();
            double cos = Math.Cos(angle);
            return this * cos + k.CrossProduct(this) * Math.Sin(angle) + k * (k.DotProduct(this) * (1 - cos));
        }

        public Vector3d CrossProduct(Vector3d v)
        {
            return new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        }

        internal double DotProduct(Vector3d v)
        {
            return X * v.X + Y * v.Y + Z * v.Z;
        }

        /// <summary>
        /// Returns the unsigned angle to v in radians, from 0 to pi.
        /// </summary>
        public double GetAngleTo(Vector3d v)
        {
            double cos = DotProduct(v) / (Length * v.Length);
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, cos)));
        }

        public static Vector3d operator -(Vector3d v)
        {
            return new Vector3d(-v.X, -v.Y, -v.Z);
        }

        public static Vector3d operator +(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3d operator *(Vector3d v, double s)
        {
            return new Vector3d(v.X * s, v.Y * s, v.Z * s);
        }

        public static Vector3d operator *(double s, Vector3d v)
        {
            return v * s;
        }
    }

    public struct Vector2d
    {
        public Vector2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }

        public double Length => Math.Sqrt(X * X + Y * Y);

        /// <summary>
        /// Returns the unsigned angle to v in radians, from 0 to pi.
        /// </summary>
        public double GetAngleTo(Vector2d v)
        {
            double cos = (X * v.X + Y * v.Y) / (Length * v.Length);
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, cos)));
        }

        /// <summary>
        /// Rotates the vector counter-clockwise by angle in radians.
        /// </summary>
        public Vector2d RotateBy(double angle)
        {
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);
            return new Vector2d(X * cos - Y * sin, X * sin + Y * cos);
        }
    }

    public struct CoordinateSystem3d
    {
        internal CoordinateSystem3d(Point3d origin, Vector3d xAxis, Vector3d yAxis, Vector3d zAxis)
        {
            Origin = origin;
            Xaxis = xAxis;
            Yaxis = yAxis;
            Zaxis = zAxis;
        }

        public Point3d Origin { get; }
        public Vector3d Xaxis { get; }
        public Vector3d Yaxis { get; }
        public Vector3d Zaxis { get; }
    }

    /// <summary>
    /// A 4x4 transformation matrix stored row-major, applied to column vectors, so the last column
    /// holds the translation. The default value is all zeros.
    /// </summary>
    public struct Matrix3d
    {
        private readonly double[] mValues;

        /// <summary>
        /// Creates a matrix from 16 values in row-major order.
        /// </summary>
        public Matrix3d(double[] values)
        {
            mValues = (double[])values.Clone();
        }

        internal static Matrix3d Identity => new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

        public double this[int row, int col] => mValues == null ? 0.0 : mValues[row * 4 + col];

        /// <summary>
        /// The coordinate system the matrix maps the world system to: the translation column is
        /// the origin and the first three columns are the axes.
        /// </summary>
        public CoordinateSystem3d CoordinateSystem3d =>
            new CoordinateSystem3d(new Point3d(this[0, 3], this[1, 3], this[2, 3]),
                                   new Vector3d(this[0, 0], this[1, 0], this[2, 0]),
                                   new Vector3d(this[0, 1], this[1, 1], this[2, 1]),
                                   new Vector3d(this[0, 2], this[1, 2], this[2, 2]));

        public double[] ToArray()
        {
            return mValues == null ? new double[16] : (double[])mValues.Clone();
        }

        /// <summary>
        /// Returns this * m, which applies m first and this matrix second.
        /// </summary>
        public Matrix3d PostMultiplyBy(Matrix3d m)
        {
            return this * m;
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            double[] r = new double[16];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    r[i * 4 + j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j] + a[i, 3] * b[3, j];
                }
            }

            return new Matrix3d(r);
        }

        /// <summary>
        /// Returns the inverse of this affine matrix (its last row is 0 0 0 1): the 3x3 part is
        /// inverted through cross products of its columns, and the translation is undone.
        /// </summary>
        public Matrix3d Inverse()
        {
            CoordinateSystem3d cs = CoordinateSystem3d;
            Vector3d r0 = cs.Yaxis.CrossProduct(cs.Zaxis);
            Vector3d r1 = cs.Zaxis.CrossProduct(cs.Xaxis);
            Vector3d r2 = cs.Xaxis.CrossProduct(cs.Yaxis);
            double det = cs.Xaxis.DotProduct(r0);
            if (det == 0)
            {
                throw new InvalidOperationException("The matrix is singular and has no inverse.");
            }

            r0 = r0 * (1 / det);
            r1 = r1 * (1 / det);
            r2 = r2 * (1 / det);
            Vector3d t = cs.Origin - Point3d.Origin;
            return new Matrix3d(new double[]
            {
                r0.X, r0.Y, r0.Z, -r0.DotProduct(t),
                r1.X, r1.Y, r1.Z, -r1.DotProduct(t),
                r2.X, r2.Y, r2.Z, -r2.DotProduct(t),
                0, 0, 0, 1
            });
        }

        public static Matrix3d Displacement(Vector3d v)
        {
            return new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });
        }

        /// <summary>
        /// A rotation by angle (radians, right-hand rule) about the axis through center.
        /// </summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d k = axis.GetNormal();
            double c = Math.Cos(angle);
            double s = Math.Sin(angle);
            double t = 1 - c;
            Matrix3d r = new Matrix3d(new double[]
            {
                t * k.X * k.X + c,       t * k.X * k.Y - s * k.Z, t * k.X * k.Z + s * k.Y, 0,
                t * k.X * k.Y + s * k.Z, t * k.Y * k.Y + c,       t * k.Y * k.Z - s * k.X, 0,
                t * k.X * k.Z - s * k.Y, t * k.Y * k.Z + s * k.X, t * k.Z * k.Z + c,       0,
                0, 0, 0, 1
            });
            Vector3d toCenter = center - Point3d.Origin;
            return Displacement(toCenter) * r * Displacement(-toCenter);
        }

        /// <summary>
        /// The matrix that carries the first coordinate system onto the second: the first origin
        /// goes to the second origin and each first axis to the matching second axis.
        /// </summary>
        public static Matrix3d AlignCoordinateSystem(Point3d fromOrigin, Vector3d fromXAxis, Vector3d fromYAxis, Vector3d fromZAxis,
                                                     Point3d toOrigin, Vector3d toXAxis, Vector3d toYAxis, Vector3d toZAxis)
        {
            return FromAxes(toOrigin, toXAxis, toYAxis, toZAxis) * FromAxes(fromOrigin, fromXAxis, fromYAxis, fromZAxis).Inverse();
        }

        private static Matrix3d FromAxes(Point3d o, Vector3d x, Vector3d y, Vector3d z)
        {
            return new Matrix3d(new double[] { x.X, y.X, z.X, o.X, x.Y, y.Y, z.Y, o.Y, x.Z, y.Z, z.Z, o.Z, 0, 0, 0, 1 });
        }
    }

    /// <summary>
    /// An axis-aligned box. It is mutable: AddPoint, AddExtents and TransformBy change it in place.
    /// A default box is empty and takes the first point added as both corners.
    /// </summary>
    public struct Extents3d
    {
        private Point3d mMin;
        private Point3d mMax;
        private bool mIsSet;

        public Extents3d(Point3d min, Point3d max)
        {
            mMin = min;
            mMax = max;
            mIsSet = true;
        }

        public Point3d MinPoint => mMin;

        public Point3d MaxPoint => mMax;

        /// <summary>
        /// Grows the box to hold p.
        /// </summary>
        public void AddPoint(Point3d p)
        {
            if (!mIsSet)
            {
                mMin = mMax = p;
                mIsSet = true;
                return;
            }

            mMin = new Point3d(Math.Min(mMin.X, p.X), Math.Min(mMin.Y, p.Y), Math.Min(mMin.Z, p.Z));
            mMax = new Point3d(Math.Max(mMax.X, p.X), Math.Max(mMax.Y, p.Y), Math.Max(mMax.Z, p.Z));
        }

        public void AddExtents(Extents3d other)
        {
            AddPoint(other.mMin);
            AddPoint(other.mMax);
        }

        /// <summary>
        /// Replaces the box by the box around its eight transformed corners.
        /// </summary>
        public void TransformBy(Matrix3d m)
        {
            Point3d a = mMin;
            Point3d b = mMax;
            mIsSet = false;
            for (int i = 0; i < 8; i++)
            {
                AddPoint(new Point3d((i & 1) == 0 ? a.X : b.X, (i & 2) == 0 ? a.Y : b.Y, (i & 4) == 0 ? a.Z : b.Z).TransformBy(m));
            }
        }
    }

    /// <summary>
    /// An ordered list of points.
    /// </summary>
    public class Point3dCollection : List<Point3d>
    {
    }
}
