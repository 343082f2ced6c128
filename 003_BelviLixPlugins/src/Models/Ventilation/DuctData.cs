namespace BelviLix.Plugins.Models.Ventilation
{
    /// <summary>
    /// Size, air flow and sound of a duct picked in the drawing.
    /// </summary>
    public class DuctData
    {
        /// <summary>
        /// Gets or sets the shape, a <see cref="Device.DeviceShape"/> value.
        /// </summary>
        public int DuctType { get; set; }

        /// <summary>
        /// Gets or sets the width (mm).
        /// </summary>
        public double Width_mm { get; set; }

        /// <summary>
        /// Gets or sets the height (mm).
        /// </summary>
        public double Height__mm { get; set; }

        /// <summary>
        /// Gets or sets the diameter (mm).
        /// </summary>
        public double Diameter_mm { get; set; }

        /// <summary>
        /// Gets or sets the air flow (l/s).
        /// </summary>
        public double AirFlow_ls { get; set; }

        /// <summary>
        /// Gets or sets the incoming sound per octave band (dB), separated by spaces.
        /// </summary>
        public string Sounds_dB { get; set; }
    }
}
