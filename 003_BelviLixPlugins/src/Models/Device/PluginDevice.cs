namespace BelviLix.Plugins.Models.Device
{
    /// <summary>
    /// A device of a configurator that is sized from the ductwork, e.g. from a duct or bend picked in the drawing.
    /// </summary>
    public class PluginDevice
    {
        /// <summary>
        /// Gets the device values, e.g. Shape_ID, Width_mm, Height_mm, Diameter_mm, AirFlow_ls and Sounds_dB.
        /// </summary>
        public PropertyBag Properties { get; } = new PropertyBag();
    }
}
