using System.Windows.Media.Media3D;

namespace BelviLix.Plugins.AutoCAD.Utils
{
    /// <summary>
    /// A connection of a BelviLix connection stub: place, orientation and duct size.
    /// </summary>
    public interface IBelviLixConnectionStub
    {
        Point3D Position { get; }

        Vector3D Direction { get; }

        Vector3D Normal { get; }

        /// <summary>
        /// Gets the shape id: 0 circular, 1 rectangular.
        /// </summary>
        int ShapeID { get; }

        double Diameter { get; }

        double Width { get; }

        double Height { get; }
    }
}
