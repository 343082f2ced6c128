using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Xml.Linq;

namespace BelviLix.Plugins.Models
{
    /// <summary>
    /// Customer specific settings of the plug-in. They are read from CustomerData.xml beside the plug-in assembly.
    /// </summary>
    public class CustomerData
    {
        private const string SettingsFileName = "CustomerData.xml";

        private static CustomerData customerSpecificData;

        /// <summary>
        /// Supported (manufacturer, QPD class) pairs of BelviLix database products.
        /// </summary>
        private List<Tuple<string, string>> mSupportedProducts = new List<Tuple<string, string>>();

        /// <summary>
        /// System colours as "#RRGGBB" text; empty when the default colour is used.
        /// </summary>
        private string mSupplySystemColor;
        private string mOutdoorSystemColor;
        private string mExtractSystemColor;
        private string mExhaustSystemColor;

        /// <summary>
        /// Gets the settings of the active customer, read once from the settings file.
        /// </summary>
        public static CustomerData CustomerSpecificData
        {
            get
            {
                if (customerSpecificData == null)
                {
                    customerSpecificData = Read(Path.Combine(Path.GetDirectoryName(typeof(CustomerData).Assembly.Location), SettingsFileName));
                }

                return customerSpecificData;
            }
        }

        /// <summary>
        /// Gets the application name shown to the user.
        /// </summary>
        public string ApplicationName { get; private set; }

        /// <summary>
        /// Gets the customer name, used in part types such as "Customer AHU".
        /// </summary>
        public string Customer { get; private set; }

        /// <summary>
        /// Gets the application name of the plug-in's Xrecords.
        /// </summary>
        public string XRecordApplicationName { get; private set; }

        /// <summary>
        /// Gets the variable name of the plug-in's Xrecords.
        /// </summary>
        public string XRecordVariableName { get; private set; }

        /// <summary>
        /// Gets a value indicating whether products inserted from the BelviLix database are supported.
        /// </summary>
        public bool SupportMcDatabaseProducts { get; private set; }

        /// <summary>
        /// Gets the path of the plug-in's QPD database, beside the settings file.
        /// </summary>
        public string QpdDBFilename { get; private set; }

        /// <summary>
        /// Gets the application whose QPD records are left out of product code searches.
        /// </summary>
        public string QPDExcludeApplicationValue { get; private set; }

        /// <summary>
        /// Gets the arrow colour of supply connections, null for the default colour.
        /// </summary>
        public Color? SupplySystemColor => ToColor(this.mSupplySystemColor);

        /// <summary>
        /// Gets the arrow colour of outdoor connections, null for the default colour.
        /// </summary>
        public Color? OutdoorSystemColor => ToColor(this.mOutdoorSystemColor);

        /// <summary>
        /// Gets the arrow colour of extract connections, null for the default colour.
        /// </summary>
        public Color? ExtractSystemColor => ToColor(this.mExtractSystemColor);

        /// <summary>
        /// Gets the arrow colour of exhaust connections, null for the default colour.
        /// </summary>
        public Color? ExhaustSystemColor => ToColor(this.mExhaustSystemColor);

        /// <summary>
        /// Tells whether a BelviLix database product is supported by the plug-in.
        /// </summary>
        /// <param name="manufacturer">Product manufacturer.</param>
        /// <param name="className">QPD class name of the product.</param>
        /// <returns>True if supported.</returns>
        public bool IsDBProductSupportedByPlugin(string manufacturer, string className)
        {
            return this.mSupportedProducts.Exists(product =>
                string.Equals(product.Item1, manufacturer, StringComparison.OrdinalIgnoreCase)
                && string.Equals(product.Item2, className, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gets the application name with the plug-in version.
        /// </summary>
        /// <returns>E.g. "BelviLix Plugin 1.0.0.0".</returns>
        public string GetApplicationNameVersion()
        {
            return $"{this.ApplicationName} {typeof(CustomerData).Assembly.GetName().Version}";
        }

        private static CustomerData Read(string fileName)
        {
            XElement root = XDocument.Load(fileName).Root;
            return new CustomerData
            {
                ApplicationName = (string)root.Element("ApplicationName"),
                Customer = (string)root.Element("Customer"),
                XRecordApplicationName = (string)root.Element("XRecordApplicationName"),
                XRecordVariableName = (string)root.Element("XRecordVariableName"),
                SupportMcDatabaseProducts = (bool?)root.Element("SupportMcDatabaseProducts") ?? false,
                QpdDBFilename = Path.Combine(Path.GetDirectoryName(fileName), (string)root.Element("QpdDBFilename")),
                QPDExcludeApplicationValue = (string)root.Element("QPDExcludeApplicationValue") ?? string.Empty,
                mSupportedProducts = root.Elements("SupportedProduct")
                    .Select(product => Tuple.Create((string)product.Attribute("Manufacturer"), (string)product.Attribute("Class")))
                    .ToList(),
                mSupplySystemColor = (string)root.Element("SupplySystemColor"),
                mOutdoorSystemColor = (string)root.Element("OutdoorSystemColor"),
                mExtractSystemColor = (string)root.Element("ExtractSystemColor"),
                mExhaustSystemColor = (string)root.Element("ExhaustSystemColor"),
            };
        }

        private static Color? ToColor(string rgbHex)
        {
            if (string.IsNullOrEmpty(rgbHex))
            {
                return null;
            }

            int rgb = int.Parse(rgbHex.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return Color.FromRgb((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
        }
    }
}
