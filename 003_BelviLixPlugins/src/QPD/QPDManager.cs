using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Ventilation;
using QpdSrv;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BelviLix.Plugins.QPD
{
    /// <summary>
    /// Handles the QPD product databases: the plug-in's own database in the plug-in folder and the temporary databases made for an air device.
    /// Records are fetched by table and id; the attribute getters read the record fetched last.
    /// </summary>
    public class QPDManager
    {
        /// <summary>
        /// Column holding the qmodel of a product (binary).
        /// </summary>
        private const short QmodelColumn = 1500;

        /// <summary>
        /// Column holding the duct connection: shape id, then dimension A and dimension B, separated by spaces.
        /// </summary>
        private const short ConnectionColumn = 1508;

        /// <summary>
        /// Column holding the pressure drop curve: reference air flow (l/s) and its pressure drop (Pa), separated by a space.
        /// </summary>
        private const short DpCurveColumn = 1520;

        /// <summary>
        /// Column holding the sound attenuation per octave band (dB), separated by spaces.
        /// </summary>
        private const short AttenuationColumn = 1521;

        private QpdDatabase mDatabase;

        private QpdRecord mRecord;

        /// <summary>
        /// BelviLix versions.
        /// </summary>
        public enum VERSION
        {
            VERSION_20_08 = 20200800,
        }

        /// <summary>
        /// Creates a temporary database holding the records of an air device: copied from the plug-in database if the device
        /// exists there, otherwise made from the device's own data. Sets the device's QpdTempFileName.
        /// </summary>
        /// <param name="airDevice">Air device.</param>
        public static void CreateTempDatabase(ref AirDevice airDevice)
        {
            QPDManager manager = new QPDManager();
            manager.OpenTempDb(ref airDevice);
            if (airDevice.DatabaseExistent == true)
            {
                manager.CopyAirDeviceRecords(ref airDevice);
            }
            else
            {
                manager.CreateAirDeviceRecords(airDevice);
            }

            manager.CloseDatabase();
        }

        /// <summary>
        /// Deletes a temporary database file.
        /// </summary>
        /// <param name="fileName">Database file name.</param>
        public static void DeleteTempDatabase(string fileName)
        {
            QpdDatabase.Delete(fileName);
        }

        /// <summary>
        /// Gets the QPD server's class id of a product class.
        /// </summary>
        /// <param name="className">QPD class name, e.g. dSupplyType.</param>
        /// <returns>The class id, -1 if the class is unknown.</returns>
        public static int MagiQpdSrvClassId(string className)
        {
            return QpdDatabase.GetClassId(className);
        }

        /// <summary>
        /// Opens the plug-in database (CustomerData.QpdDBFilename) of a folder.
        /// </summary>
        /// <param name="directory">Plug-in folder.</param>
        public void OpenDb(string directory)
        {
            this.mDatabase = QpdDatabase.Open(Path.Combine(directory, CustomerData.CustomerSpecificData.QpdDBFilename));
        }

        /// <summary>
        /// Creates and opens a new empty temporary database for an air device and sets the device's QpdTempFileName.
        /// </summary>
        /// <param name="device">Air device.</param>
        public void OpenTempDb(ref AirDevice device)
        {
            device.QpdTempFileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".qpd");
            this.mDatabase = QpdDatabase.Create(device.QpdTempFileName);
        }

        /// <summary>
        /// Writes the product family record and the variant records of an air device to the open database.
        /// A variant's air flow and pressure drop give its pressure drop curve; its model parameters go to its dimension record.
        /// </summary>
        /// <param name="device">Air device.</param>
        public void CreateAirDeviceRecords(AirDevice device)
        {
            uint table = (uint)MagiDefines.QPD_Ventilation_Tables.MAGI_TTABLE_DEVICE;
            uint dimTable = (uint)MagiDefines.QPD_Ventilation_Tables.MAGI_TTABLE_DEVICE_DIM;
            this.mDatabase.Add(table, device.ID, device.Class, device.GetAirDeviceProductCodeAll(), false);
            foreach (AirDeviceVariant variant in device.Variants)
            {
                QpdRecord record = this.mDatabase.Add(table, variant.ID, device.Class, variant.GetAirDeviceProductCodeAll(), true);
                record.SetString(DpCurveColumn, string.Format(CultureInfo.InvariantCulture, "{0} {1}", variant.AirFlow, variant.PressureDrop));
                record = this.mDatabase.Add(dimTable, variant.ID, device.Class, variant.GetAirDeviceProductCodeAll(), true);
                record.SetString((short)MagiDefines.QPD_Ventilation_Columns.MAGI_DEVICE_MODEL_PARAMS, variant.QmodelParams);
            }

            this.mDatabase.Commit();
        }

        /// <summary>
        /// Copies the records of an air device and its variants from the plug-in database to the open database.
        /// </summary>
        /// <param name="device">Air device.</param>
        public void CopyAirDeviceRecords(ref AirDevice device)
        {
            this.CopyAirDeviceRecords(ref device, Path.GetDirectoryName(typeof(QPDManager).Assembly.Location));
        }

        /// <summary>
        /// Copies the records of an air device and its variants from the plug-in database of a folder to the open database.
        /// </summary>
        /// <param name="device">Air device.</param>
        /// <param name="sourceDir">Folder of the plug-in database.</param>
        public void CopyAirDeviceRecords(ref AirDevice device, string sourceDir)
        {
            QpdDatabase source = QpdDatabase.Open(Path.Combine(sourceDir, CustomerData.CustomerSpecificData.QpdDBFilename));
            List<string> ids = device.Variants.Select(variant => variant.ID).ToList();
            ids.Add(device.ID);
            this.mDatabase.CopyRecords(source, ids);
            source.Close();
            this.mDatabase.Commit();
        }

        /// <summary>
        /// Closes the open database.
        /// </summary>
        public void CloseDatabase()
        {
            this.mDatabase.Close();
            this.mDatabase = null;
            this.mRecord = null;
        }

        /// <summary>
        /// Deletes a database file.
        /// </summary>
        /// <param name="fileName">Database file name.</param>
        public void DeleteDB(string fileName)
        {
            DeleteTempDatabase(fileName);
        }

        /// <summary>
        /// Finds the id of a product family or variant record by product code.
        /// </summary>
        /// <param name="productCode">Product code.</param>
        /// <param name="className">QPD class name.</param>
        /// <param name="isVariant">True to find a variant, false to find a product family.</param>
        /// <param name="excludeApp">Records of this application are not taken.</param>
        /// <returns>Record id, or an empty string if not found.</returns>
        public string FindRecordIDWithProductCode(string productCode, string className, bool isVariant, string excludeApp = "")
        {
            return this.mDatabase.Find(className, productCode, isVariant, excludeApp) ?? string.Empty;
        }

        /// <summary>
        /// Gets the qmodel of a record.
        /// </summary>
        /// <param name="table">Table id.</param>
        /// <param name="recordId">Record id.</param>
        /// <returns>Stream holding the qmodel, or null if there is none.</returns>
        public MemoryStream GetQmodelStreamForRecord(uint table, string recordId)
        {
            byte[] data = this.mDatabase.Fetch(table, recordId)?.GetBlob(QmodelColumn);
            return data == null ? null : new MemoryStream(data);
        }

        /// <summary>
        /// Fetches a record; the attribute getters then read it.
        /// </summary>
        /// <param name="table">Table id.</param>
        /// <param name="recordId">Record id.</param>
        /// <returns>True if the record was found.</returns>
        public bool FetchEqualRec(uint table, string recordId)
        {
            this.mRecord = this.mDatabase.Fetch(table, recordId);
            return this.mRecord != null;
        }

        /// <summary>
        /// Gets a string attribute of the fetched record.
        /// </summary>
        /// <param name="column">Column id.</param>
        /// <returns>The value, or an empty string if the record has none.</returns>
        public string GetStringAttribute(short column)
        {
            return this.mRecord.GetString(column) ?? string.Empty;
        }

        /// <summary>
        /// Gets the pressure drop curve of the fetched record.
        /// </summary>
        /// <returns>The curve; zero reference values if the record has none.</returns>
        public DpCurve GetDpCurveAttribute()
        {
            List<double> values = ParseNumbers(this.mRecord.GetString(DpCurveColumn));
            return values.Count < 2 ? new DpCurve() : new DpCurve { FlowRef = values[0], DpRef = values[1] };
        }

        /// <summary>
        /// Gets the sound attenuation of the fetched record.
        /// </summary>
        /// <returns>Attenuation per octave band (dB); empty if the record has none.</returns>
        public List<double> GetAttenuationAttribute()
        {
            return ParseNumbers(this.mRecord.GetString(AttenuationColumn));
        }

        /// <summary>
        /// Gets the duct connection of the fetched dimension record.
        /// </summary>
        /// <param name="shapeID">Shape id: 0 circular, 1 rectangular.</param>
        /// <param name="dimA">Diameter of a circular connection, width of a rectangular one.</param>
        /// <param name="dimB">0 for a circular connection, height of a rectangular one.</param>
        /// <returns>True if the record has a connection.</returns>
        public bool GetConnectionInfoFromAirDeviceDimData(ref int shapeID, ref double dimA, ref double dimB)
        {
            List<double> values = ParseNumbers(this.mRecord.GetString(ConnectionColumn));
            if (values.Count < 2)
            {
                return false;
            }

            shapeID = (int)values[0];
            dimA = values[1];
            dimB = shapeID == (int)MagiDefines.EWA_DuctShapeID.CIRCULAR || values.Count < 3 ? 0 : values[2];
            return true;
        }

        private static List<double> ParseNumbers(string text)
        {
            return (text ?? string.Empty)
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(value => double.Parse(value, CultureInfo.InvariantCulture))
                .ToList();
        }
    }
}
