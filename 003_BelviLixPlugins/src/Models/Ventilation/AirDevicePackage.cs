using System.Collections.Generic;

namespace BelviLix.Plugins.Models.Ventilation
{
    /// <summary>
    /// Devices installed together: a roof cowl or an outdoor/exhaust combination device, optionally with a roof inlet.
    /// </summary>
    public class AirDevicePackage
    {
        /// <summary>
        /// Gets or sets the devices: one, or an exhaust and an outdoor device.
        /// </summary>
        public List<AirDevice> Devices { get; set; } = new List<AirDevice>();

        /// <summary>
        /// Gets or sets the roof inlet; null if none.
        /// </summary>
        public RoofInlet Inlet { get; set; }

        /// <summary>
        /// Gets or sets the user code.
        /// </summary>
        public string UserCode { get; set; }

        /// <summary>
        /// Gets or sets the exhaust system id.
        /// </summary>
        public string ExhaustSystemID { get; set; }

        /// <summary>
        /// Gets or sets the outdoor system id.
        /// </summary>
        public string OutdoorSystemID { get; set; }

        /// <summary>
        /// Gets or sets the exhaust air flow (l/s).
        /// </summary>
        public double ExhaustAirflow { get; set; }

        /// <summary>
        /// Gets or sets the outdoor air flow (l/s).
        /// </summary>
        public double OutdoorAirflow { get; set; }

        /// <summary>
        /// Gets or sets the installation height (mm).
        /// </summary>
        public double HeightLevel { get; set; }

        /// <summary>
        /// Gets a value indicating whether the package has a roof inlet.
        /// </summary>
        public bool IncludesRoofInlet => Inlet != null;

        /// <summary>
        /// Gets a value indicating whether the package has an exhaust device.
        /// </summary>
        public bool IncludesExhaustDevice => Devices.Exists(device => device.Class == "dExhaustType");
    }
}
