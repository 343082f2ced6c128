using System.Collections.Generic;

namespace BelviLix.Plugins.Models.Ventilation
{
    /// <summary>
    /// Product code of a product in a market area.
    /// </summary>
    public class ProductCode
    {
        /// <summary>
        /// Gets or sets the market area; ALL for every area.
        /// </summary>
        public string Area { get; set; }

        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Finds the code of area ALL.
        /// </summary>
        /// <param name="codes">Product codes.</param>
        /// <returns>The code, null if none.</returns>
        internal static string FindCodeOfAllAreas(List<ProductCode> codes)
        {
            return codes?.Find(code => code.Area == "ALL")?.Value;
        }
    }
}
