namespace BelviLix.Plugins.Models.Spaces
{
    /// <summary>
    /// A climate beam placed in a room.
    /// </summary>
    public class ClimateBeamInstance : AirDeviceInstance
    {
        /// <summary>
        /// Gets or sets the cooling power (W).
        /// </summary>
        public double CoolingPower { get; set; }

        /// <summary>
        /// Gets or sets the heating power (W).
        /// </summary>
        public double HeatingPower { get; set; }

        /// <summary>
        /// Gets or sets the cooling system; null if not connected.
        /// </summary>
        public BelviLixProjectSystem CoolingSystem { get; set; }

        /// <summary>
        /// Gets or sets the heating system; null if not connected.
        /// </summary>
        public BelviLixProjectSystem HeatingSystem { get; set; }
    }
}
