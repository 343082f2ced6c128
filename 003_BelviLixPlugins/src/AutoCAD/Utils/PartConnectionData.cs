using System.Windows.Media.Media3D;

namespace BelviLix.Plugins.AutoCAD.Utils
{
    /// <summary>
    /// Data of one connection of a BelviLix part.
    /// </summary>
    public class PartConnectionData
    {
        public Point3D Position { get; set; }

        public Vector3D Direction { get; set; }

        public Vector3D Normal { get; set; }

        /// <summary>
        /// Gets or sets the shape id: 0 circular, 1 rectangular.
        /// </summary>
        public int ShapeId { get; set; }

        public double Diameter { get; set; }

        public double Height { get; set; }

        public double Width { get; set; }
    }
}
