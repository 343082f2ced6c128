using System;
using log4net;
using VentilationCloud;

namespace BelviLix.Plugins.Application.Ventilation
{
    /// <summary>
    /// Connection to the manufacturer's product cloud service.
    /// </summary>
    public class VentilationConnectionModule
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(VentilationConnectionModule));

        private readonly ProductCloudClient mCloudClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="VentilationConnectionModule"/> class.
        /// </summary>
        /// <param name="serviceAddress">Address of the product cloud service.</param>
        public VentilationConnectionModule(string serviceAddress)
        {
            mCloudClient = new ProductCloudClient(serviceAddress);
        }

        /// <summary>
        /// Asks the cloud service for the manufacturer's article number of a supplier article.
        /// </summary>
        /// <param name="supplierArticleNumber">Article number (product key) of the supplier.</param>
        /// <param name="deviceClassId">QPD class id of the device.</param>
        /// <returns>The manufacturer's article number, or an empty string when it is not found.</returns>
        public string CloudGetManufacturerArticleNumber(string supplierArticleNumber, int deviceClassId)
        {
            try
            {
                return mCloudClient.GetManufacturerArticleNumber(supplierArticleNumber, deviceClassId) ?? string.Empty;
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                return string.Empty;
            }
        }
    }
}
