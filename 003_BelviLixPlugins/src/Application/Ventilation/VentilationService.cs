using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Ventilation;

namespace BelviLix.Plugins.Application.Ventilation
{
    /// <summary>
    /// Inserts and reads ventilation products on a CAD platform. The platform classes derive from this one;
    /// the base has no drawing to work on and returns no results.
    /// </summary>
    public class VentilationService
    {
        /// <summary>
        /// Inserts an air device into the project.
        /// </summary>
        /// <param name="airDevice">Air device to be inserted.</param>
        /// <param name="showInsertView">If the insert view is shown or the device is inserted from the command line.</param>
        /// <param name="settings">Platform settings.</param>
        /// <returns>Product code of the inserted variant, or null.</returns>
        public virtual string InsertAirDevice(AirDevice airDevice, bool showInsertView, PlatformSettings settings = null)
        {
            return null;
        }

        /// <summary>
        /// Inserts a device package into the project.
        /// </summary>
        /// <param name="devicePackage">Device package to be inserted.</param>
        /// <param name="customerData">Customer specific data.</param>
        /// <returns>Product code of the created device variant, or an empty string.</returns>
        public virtual string InsertAirDevicePackage(AirDevicePackage devicePackage, CustomerData customerData)
        {
            return string.Empty;
        }

        /// <summary>
        /// Reads the air device the user selects.
        /// </summary>
        /// <returns>The air device, or null.</returns>
        public virtual AirDevice GetAirDevice()
        {
            return null;
        }

        /// <summary>
        /// Inserts a silencer into the project.
        /// </summary>
        /// <param name="silencer">Silencer to be inserted.</param>
        /// <returns>Record id of the silencer, or an empty string.</returns>
        public virtual string InsertSilencer(Silencer silencer)
        {
            return string.Empty;
        }

        /// <summary>
        /// Reads the data of the duct the user selects.
        /// </summary>
        /// <param name="applicationName">Application name shown in the prompt.</param>
        /// <returns>The duct data, or null.</returns>
        public virtual DuctData ReadDuctData(string applicationName)
        {
            return null;
        }
    }
}
