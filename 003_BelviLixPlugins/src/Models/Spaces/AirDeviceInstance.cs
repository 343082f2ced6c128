using System.Windows.Media.Media3D;

namespace BelviLix.Plugins.Models.Spaces
{
    /// <summary>
    /// An air device placed in a room.
    /// </summary>
    public class AirDeviceInstance : ProductInstance
    {
        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        public Point3D Position { get; set; }

        /// <summary>
        /// Gets or sets the direction (X, Y, Z).
        /// </summary>
        public Point3D Direction { get; set; }

        /// <summary>
        /// Gets or sets the normal (X, Y, Z).
        /// </summary>
        public Point3D Normal { get; set; }

        /// <summary>
        /// Gets or sets the air flow (l/s).
        /// </summary>
        public double AirFlow { get; set; }

        /// <summary>
        /// Gets or sets the pressure drop (Pa).
        /// </summary>
        public double PressureDrop { get; set; }

        /// <summary>
        /// Gets or sets the sound (dB), as BelviLix gives it.
        /// </summary>
        public string Sound { get; set; }
    }
}
