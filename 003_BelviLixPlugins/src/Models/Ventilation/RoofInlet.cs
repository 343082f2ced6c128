namespace BelviLix.Plugins.Models.Ventilation
{
    /// <summary>
    /// The roof inlet under a roof cowl, with its one variant.
    /// </summary>
    public class RoofInlet : AirDevice
    {
        /// <summary>
        /// Gets or sets the variant.
        /// </summary>
        public AirDeviceVariant Variant { get; set; }
    }
}
