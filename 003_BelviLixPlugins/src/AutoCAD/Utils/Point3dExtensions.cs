using Autodesk.AutoCAD.Geometry;

namespace BelviLix.Plugins.AutoCAD.Utils
{
    /// <summary>
    /// Extension methods of AutoCAD points.
    /// </summary>
    public static class Point3dExtensions
    {
        /// <summary>
        /// Converts the AutoCAD point to a .NET point.
        /// </summary>
        public static System.Windows.Media.Media3D.Point3D AcadPointToDotNetPoint(this Point3d p)
        {
            return ACADUtils.AcadPointToDotNetPoint(p);
        }
    }
}
