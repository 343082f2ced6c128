using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Ventilation
{
    /// <summary>
    /// A size or other variant of an air device.
    /// </summary>
    [XmlInclude(typeof(ClimateBeamVariant))]
    public class AirDeviceVariant
    {
        /// <summary>
        /// Gets or sets the product key: the variant's record id in the product database.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the user code.
        /// </summary>
        public string UserCode { get; set; }

        /// <summary>
        /// Gets or sets the BelviLix system id.
        /// </summary>
        public string SystemId { get; set; }

        /// <summary>
        /// Gets or sets the installation height offset (mm).
        /// </summary>
        public double Offset { get; set; }

        /// <summary>
        /// Gets or sets the air flow (l/s).
        /// </summary>
        public double AirFlow { get; set; }

        /// <summary>
        /// Gets or sets the pressure drop at the air flow (Pa).
        /// </summary>
        public double PressureDrop { get; set; }

        /// <summary>
        /// Gets or sets "1" when this is the selected variant of its device.
        /// </summary>
        public string Selected { get; set; }

        /// <summary>
        /// Gets or sets the model parameters, NAME=value pairs separated by spaces or semicolons, e.g. CollarLength=50.
        /// </summary>
        public string QmodelParams { get; set; }

        /// <summary>
        /// Gets or sets the product codes.
        /// </summary>
        public List<ProductCode> ProductCodes { get; set; } = new List<ProductCode>();

        /// <summary>
        /// Gets the product code of area ALL.
        /// </summary>
        /// <returns>The product code, null if none.</returns>
        public string GetAirDeviceProductCodeAll()
        {
            return ProductCode.FindCodeOfAllAreas(ProductCodes);
        }
    }
}
