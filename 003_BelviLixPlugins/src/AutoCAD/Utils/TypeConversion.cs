using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Media.Media3D;

namespace BelviLix.Plugins.AutoCAD.Utils
{
    /// <summary>
    /// Conversions of values to the text BelviLix reads and of collections between types.
    /// </summary>
    public static class TypeConversion
    {
        /// <summary>
        /// Point as "x y z" in the invariant culture.
        /// </summary>
        public static string NPVtoString(Point3D? point)
        {
            Point3D p = point.GetValueOrDefault();
            return string.Join(" ", NPVtoString(p.X), NPVtoString(p.Y), NPVtoString(p.Z));
        }

        /// <summary>
        /// Vector as "x y z" in the invariant culture.
        /// </summary>
        public static string NPVtoString(Vector3D? vector)
        {
            Vector3D v = vector.GetValueOrDefault();
            return string.Join(" ", NPVtoString(v.X), NPVtoString(v.Y), NPVtoString(v.Z));
        }

        /// <summary>
        /// Number in the invariant culture.
        /// </summary>
        public static string NPVtoString(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Text as it is.
        /// </summary>
        public static string NPVtoString(string value)
        {
            return value;
        }

        /// <summary>
        /// Limits the value to the range [min, max].
        /// </summary>
        public static double Clamp(double value, double min, double max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        /// <summary>
        /// Bytes as upper-case hexadecimal text, two characters a byte.
        /// </summary>
        public static string ByteArrayToHexString(byte[] data)
        {
            return BitConverter.ToString(data).Replace("-", string.Empty);
        }

        /// <summary>
        /// Values joined with spaces in the invariant culture; empty if there are none.
        /// </summary>
        public static string GetSpaceDelimeteredString<T>(IEnumerable<T> values)
        {
            if (values == null)
            {
                return string.Empty;
            }

            return string.Join(" ", values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Casts each item of the collection to TOut.
        /// </summary>
        public static IEnumerable<TOut> ConvertCollectionToCollectionOf<TIn, TOut>(IEnumerable<TIn> source)
        {
            return source.Cast<TOut>().ToList();
        }
    }
}
