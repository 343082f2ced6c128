using BelviLix.Plugins.Models.Ventilation;
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Utils
{
    /// <summary>
    /// Reads products from their XML form, as written by XmlSerializeUtils.
    /// </summary>
    public static class ProductXmlExtensions
    {
        private static readonly Type[] ProductTypes = { typeof(AirDevice), typeof(ClimateBeam), typeof(FlowDamper), typeof(FireDamper), typeof(Silencer) };

        /// <summary>
        /// Reads an air device, or one of its kinds, chosen by the root element of the XML.
        /// </summary>
        /// <param name="xml">Product XML.</param>
        /// <returns>The product, or null for bad data.</returns>
        public static AirDevice DeserializeToProduct(this string xml)
        {
            try
            {
                foreach (Type type in ProductTypes)
                {
                    XmlSerializer serializer = new XmlSerializer(type);
                    using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                    {
                        if (serializer.CanDeserialize(reader))
                        {
                            return (AirDevice)serializer.Deserialize(reader);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }
    }
}
