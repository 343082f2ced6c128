using System.Windows.Media.Media3D;

namespace BelviLix.Plugins.Models.Spaces
{
    /// <summary>
    /// A straight piece of a room outline.
    /// </summary>
    public class SpaceCurve
    {
        /// <summary>
        /// Gets or sets the start point.
        /// </summary>
        public Point3D StartPoint { get; set; }

        /// <summary>
        /// Gets or sets the end point.
        /// </summary>
        public Point3D EndPoint { get; set; }
    }
}
