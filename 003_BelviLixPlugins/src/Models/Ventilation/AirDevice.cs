using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Ventilation
{
    /// <summary>
    /// An air device product family, e.g. a supply or extract terminal device, with its variants.
    /// </summary>
    [XmlInclude(typeof(ClimateBeam))]
    [XmlInclude(typeof(FlowDamper))]
    [XmlInclude(typeof(FireDamper))]
    [XmlInclude(typeof(Silencer))]
    public class AirDevice
    {
        /// <summary>
        /// Gets or sets the product family key: the family's record id in the product database.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the QPD class name, e.g. dSupplyType.
        /// </summary>
        public string Class { get; set; }

        /// <summary>
        /// Gets or sets the manufacturer's article number.
        /// </summary>
        public string ManufArticleNumber { get; set; }

        /// <summary>
        /// Gets or sets the installation definition; its first letter is C (ceiling), W (wall), F (free) or S (attached).
        /// </summary>
        public string InstallationDefinition { get; set; }

        /// <summary>
        /// Gets or sets the size index of the selected variant in its family.
        /// </summary>
        public uint VariantSizeIndex { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the device is in the plug-in's product database; null if unknown.
        /// </summary>
        public bool? DatabaseExistent { get; set; }

        /// <summary>
        /// Gets or sets the temporary product database made for the device.
        /// </summary>
        [XmlIgnore]
        public string QpdTempFileName { get; set; }

        /// <summary>
        /// Gets or sets a product database of the device held in memory; null if none.
        /// </summary>
        [XmlIgnore]
        public MemoryStream QpdMemoryStream { get; set; }

        /// <summary>
        /// Gets or sets the product codes.
        /// </summary>
        public List<ProductCode> ProductCodes { get; set; } = new List<ProductCode>();

        /// <summary>
        /// Gets or sets the variants.
        /// </summary>
        public List<AirDeviceVariant> Variants { get; set; } = new List<AirDeviceVariant>();

        /// <summary>
        /// Gets the selected variant.
        /// </summary>
        /// <returns>The variant, null if none is selected.</returns>
        public AirDeviceVariant GetSelectedVariant()
        {
            return Variants.Find(variant => variant.Selected == "1");
        }

        /// <summary>
        /// Selects a variant.
        /// </summary>
        /// <param name="index">Index of the variant.</param>
        public void SetSelectedVariantWithIndex(int index)
        {
            for (int i = 0; i < Variants.Count; i++)
            {
                Variants[i].Selected = i == index ? "1" : "0";
            }
        }

        /// <summary>
        /// Gets the id of the selected variant.
        /// </summary>
        /// <returns>Variant id.</returns>
        public string GetSelectedVariantId()
        {
            return GetSelectedVariant().ID;
        }

        /// <summary>
        /// Sets the id of the selected variant.
        /// </summary>
        /// <param name="id">Variant id.</param>
        public void SetSelectedVariantId(string id)
        {
            GetSelectedVariant().ID = id;
        }

        /// <summary>
        /// Gets the user code of the selected variant.
        /// </summary>
        /// <returns>User code.</returns>
        public string GetSelectedVariantUserCode()
        {
            return GetSelectedVariant().UserCode;
        }

        /// <summary>
        /// Gets the product code of area ALL of the selected variant.
        /// </summary>
        /// <returns>Product code.</returns>
        public string GetSelectedVariantProductCodeAll()
        {
            return GetSelectedVariant().GetAirDeviceProductCodeAll();
        }

        /// <summary>
        /// Gets the product code of area ALL of the product family.
        /// </summary>
        /// <returns>The product code, null if none.</returns>
        public string GetAirDeviceProductCodeAll()
        {
            return ProductCode.FindCodeOfAllAreas(ProductCodes);
        }

        /// <summary>
        /// Gets the collar length of the selected variant from its model parameters.
        /// </summary>
        /// <returns>Collar length (mm), 0 if not given.</returns>
        public uint GetCollarLengthFromQmodelParams()
        {
            string parameters = GetSelectedVariant().QmodelParams ?? string.Empty;
            foreach (string parameter in parameters.Split(new[] { ' ', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] nameValue = parameter.Split('=');
                if (nameValue.Length == 2 && nameValue[0] == "CollarLength")
                {
                    return uint.Parse(nameValue[1], CultureInfo.InvariantCulture);
                }
            }

            return 0;
        }
    }
}
