using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Ventilation
{
    /// <summary>
    /// A variant of a climate beam with its cooling and heating.
    /// </summary>
    public class ClimateBeamVariant : AirDeviceVariant
    {
        /// <summary>
        /// Gets or sets the cooling system; null if not connected.
        /// </summary>
        [XmlIgnore]
        public BelviLixProjectSystem CoolingSystem { get; set; }

        /// <summary>
        /// Gets or sets the heating system; null if not connected.
        /// </summary>
        [XmlIgnore]
        public BelviLixProjectSystem HeatingSystem { get; set; }

        /// <summary>
        /// Gets or sets the cooling power (W).
        /// </summary>
        public double CoolingPower { get; set; }

        /// <summary>
        /// Gets or sets the heating power (W).
        /// </summary>
        public double HeatingPower { get; set; }
    }
}
