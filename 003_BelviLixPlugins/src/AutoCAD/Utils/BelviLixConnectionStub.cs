using System.Windows.Media.Media3D;

namespace BelviLix.Plugins.AutoCAD.Utils
{
    /// <summary>
    /// A connection of a connection stub to be created: place, orientation, duct size and system type.
    /// </summary>
    public class BelviLixConnectionStub : IBelviLixConnectionStub
    {
        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        public Point3D Position { get; set; }

        /// <summary>
        /// Gets or sets the direction.
        /// </summary>
        public Vector3D Direction { get; set; }

        /// <summary>
        /// Gets or sets the normal.
        /// </summary>
        public Vector3D Normal { get; set; }

        /// <summary>
        /// Gets or sets the shape id: 0 circular, 1 rectangular.
        /// </summary>
        public int ShapeID { get; set; }

        /// <summary>
        /// Gets or sets the diameter of a circular connection.
        /// </summary>
        public double Diameter { get; set; }

        /// <summary>
        /// Gets or sets the width of a rectangular connection.
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// Gets or sets the height of a rectangular connection.
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// Gets or sets the system type of the connection.
        /// </summary>
        public MagiDefines.EWA_SystemType SysType { get; set; }
    }
}
