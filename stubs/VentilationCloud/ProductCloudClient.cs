// Stands in for the manufacturer's product cloud service: answers article-number queries from a local data file.
using System;
using System.Collections.Generic;
using System.IO;

namespace VentilationCloud
{
    /// <summary>
    /// Client of the product cloud service. The service address is a data file whose lines read
    /// "supplierArticleNumber;deviceClassId;manufacturerArticleNumber".
    /// </summary>
    public class ProductCloudClient
    {
        private readonly Dictionary<string, string> mArticles = new Dictionary<string, string>();

        /// <summary>
        /// Connects to the service at the given address.
        /// </summary>
        /// <param name="serviceAddress">Path of the data file.</param>
        public ProductCloudClient(string serviceAddress)
        {
            if (!File.Exists(serviceAddress))
            {
                return;
            }

            foreach (string line in File.ReadAllLines(serviceAddress))
            {
                string[] fields = line.Split(';');
                if (fields.Length == 3)
                {
                    mArticles[Key(fields[0].Trim(), fields[1].Trim())] = fields[2].Trim();
                }
            }
        }

        /// <summary>
        /// Finds the manufacturer's article number of a supplier article of the given device class.
        /// </summary>
        /// <returns>The article number, or null when the service does not know the article.</returns>
        public string GetManufacturerArticleNumber(string supplierArticleNumber, int deviceClassId)
        {
            mArticles.TryGetValue(Key(supplierArticleNumber, deviceClassId.ToString()), out string articleNumber);
            return articleNumber;
        }

        private static string Key(string supplierArticleNumber, string deviceClassId)
        {
            return supplierArticleNumber + ";" + deviceClassId;
        }
    }
}
