namespace BelviLix.Plugins.AutoCAD.Ventilation
{
    using Autodesk.AutoCAD.DatabaseServices;
    using BelviLix.Plugins.Application.Ventilation;
    using BelviLix.Plugins.Application.ViewModels;
    using BelviLix.Plugins.AutoCAD.Utils;
    using BelviLix.Plugins.AutoCAD.Utils.Calculations;
    using BelviLix.Plugins.MagiCOM;
    using BelviLix.Plugins.Models;
    using BelviLix.Plugins.Models.Ventilation;
    using BelviLix.Plugins.QPD;
    using BelviLix.Plugins.Utils;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Media.Media3D;
    using static BelviLix.Plugins.AutoCAD.Utils.ACADUtils;
    using static BelviLix.Plugins.MagiCOM.MagiComUtils;
    using static BelviLix.Plugins.QPD.QPDManager;
    using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

    /// <summary>
    /// Implement basic methods required for ACAD for inserting and reading air device. Most important is InsertAirDevice method
    /// which handle product insertion to BelviLix project.
    /// Derives from VentilationService.
    /// Uses SDK to handle ACAD.
    /// </summary>
    public class VentilationACADService : VentilationService
    {
        /// <summary>
        /// PLugins module to Connection application module which is in charge airMods connection services..
        /// </summary>
        public VentilationConnectionModule ConnectionModule { get; set; }

        /// <summary>
        /// Object which is able handle dll functions.
        /// </summary>
        private MagiComUtils magiCom;

        /// <summary>
        /// Object which is able handle database operations.
        /// </summary>
        private QPDManager qpdManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="VentilationACADService"/> class.
        /// </summary>
        public VentilationACADService()
        {
            this.magiCom = MagiComUtils.GetMagiComUtilsInstance();
        }

        /// <summary>
        /// Insert product to BelviLix project. Many things are handled inside function. Name of function
        /// describes what is done when calling. Struggling to find how insert is working? This is good point to start.
        /// </summary>
        /// <param name="airDevice">Air device to be insert.</param>
        /// <param name="showInsertView">If insert panel is shown or inserted by command line.</param>
        /// <returns>True if insert is successful</returns>
        /// <param name="settings">Application setting object.</param>
        public override string InsertAirDevice(AirDevice airDevice, bool showInsertView, PlatformSettings settings = null)
        {
            string productCode = null;         // Return this

            // Exceptions are handled to bring nicer message to user. Nicer than some NullReference etc...
            try
            {
                // Create temporary database from device
                this.CreateTempDatabase(ref airDevice);

                if (showInsertView)
                {
                    // Show product insert view
                    if (this.ShowInsertProductsView(airDevice, settings))
                    {
                        // Get selected variant user code
                        string selectedVariantUserCode = airDevice.GetSelectedVariantUserCode();

                        magiCom.AddDeviceToBelviLixProject(airDevice.QpdTempFileName, airDevice.Class, selectedVariantUserCode, airDevice.ID, null);

                        AirDeviceVariant selectedVariant = airDevice.GetSelectedVariant();

                        AcadHandlesList listToBeJigged = new AcadHandlesList();
                        string handle, instanceSer;
                        if (airDevice is ClimateBeam)
                        {
                            Point3D point = ACADUtils.TransformByUCSNoInverse(new Point3D(0, 0, selectedVariant.Offset));
                            ClimateBeamVariant beamVariant = (ClimateBeamVariant)selectedVariant;
                            handle = magiCom.CreateClimateBeam(
                                airDevice.Class,
                                selectedVariantUserCode,
                                airDevice.ID,
                                airDevice.GetSelectedVariantId(),
                                selectedVariant.SystemId,
                                point,
                                ACADUtils.TransformByUCS(new Vector3D(1, 0, 0)),
                                new Vector3D(0, 0, 1),
                                selectedVariant.AirFlow,
                                beamVariant.CoolingSystem != null ? beamVariant.CoolingSystem.ID : "-1",
                                beamVariant.CoolingPower,
                                beamVariant.HeatingSystem != null ? beamVariant.HeatingSystem.ID : "-1",
                                beamVariant.HeatingPower);

                            listToBeJigged = magiCom.GetPackagePartList(handle);
                            listToBeJigged.Add(handle);
                            JigglerUtils.Jigg(listToBeJigged, point);
                            instanceSer = XmlSerializeUtils.SerializeObject(airDevice as ClimateBeam);
                        }

                        // Lets handle damper in other way due to database remembers last point even though damper was never succesfully created.
                        else if (airDevice is FlowDamper flowDamper)
                        {
                            // Belvilix connection point is not aligned to 0 0 0, do not use points and vectors for these devices.
                            ObjectId lastId = GetLastObjectId();

                            Application.DocumentManager.MdiActiveDocument.Editor.Command(
                                                                                    "FLOWDAMPERX",
                                                                                    airDevice.ID,
                                                                                    selectedVariant.UserCode);

                            handle = this.GetHandleOfInsertedProduct(lastId, airDevice, selectedVariant.UserCode);

                            instanceSer = XmlSerializeUtils.SerializeObject(flowDamper);
                        }
                        else
                        {
                            Point3D point = ACADUtils.TransformByUCSNoInverse(new Point3D(0, 0, selectedVariant.Offset));
                            handle = magiCom.CreateAirTerminalDevice(
                                            airDevice.Class,
                                            selectedVariantUserCode,
                                            airDevice.ID,
                                            airDevice.GetSelectedVariantId(),
                                            MagiDefines.GetTypeDefineByQPDClassName(airDevice.Class),
                                            selectedVariant.SystemId,
                                            point,
                                            ACADUtils.TransformByUCS(new Vector3D(1, 0, 0)),
                                            new Vector3D(0, 0, 1),
                                            selectedVariant.AirFlow,
                                            90,
                                            1);

                            listToBeJigged.Add(handle);
                            JigglerUtils.Jigg(listToBeJigged, point);

                            instanceSer = XmlSerializeUtils.SerializeObject(airDevice);
                        }

                        // Write extra data Xrecord
                        CustomerData custData = CustomerData.CustomerSpecificData;
                        XDataUtils.SetXrecord(handle, custData.XRecordApplicationName, custData.XRecordVariableName, instanceSer);

                        productCode = airDevice.GetSelectedVariantProductCodeAll();
                    }
                }
                else
                {
                    productCode = this.McCommandLineInsert(airDevice);
                }
                DeleteTempDatabase(airDevice);
            }
            catch (Exception e)
            {
                MessageBox.Show("Cannot insert device to BelviLix project." + Environment.NewLine + e.Message, "Air device insert operation", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return productCode;
        }

        /// <summary>
        /// Insert device package. Creates any package what air device is creating. Name of function
        /// describes what is done when calling. Struggling to find how insert is working? This is good point to start.
        /// </summary>
        /// <param name="devicePackage">Device package to be inserted</param>
        /// <param name="customerData">Customer specific data</param>
        /// <returns>Product code of the created device variant.</returns>
        public override string InsertAirDevicePackage(AirDevicePackage devicePackage, CustomerData customerData)
        {
            AcadHandlesList handles = new AcadHandlesList();
            string airDeviceHandle = string.Empty;
            string variantCode = string.Empty;

            // Exceptions are handled to bring nicer message to user. Nicer than some NullReference etc...
            try
            {
                this.qpdManager = new QPDManager();
                this.qpdManager.OpenDb(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                switch (devicePackage.Devices.Count)
                {
                    case 1:
                        airDeviceHandle = this.CreateAirDevice(devicePackage, devicePackage.Devices[0], customerData, ref variantCode);
                        handles.Add(airDeviceHandle);
                        if (devicePackage.IncludesRoofInlet)
                        {
                            RoofInletService roofInletService = new RoofInletService(this.qpdManager, this);
                            roofInletService.CreateRoofInlet(devicePackage, airDeviceHandle, ref handles);
                        }

                        break;
                    case 2:
                        airDeviceHandle = this.CreateCombinationDevice(devicePackage, customerData, ref handles, ref variantCode);
                        break;
                }

                this.magiCom.CreateProductPackage(airDeviceHandle, handles, "All", "Hide", "All", string.Empty);
                JigglerUtils.Jigg(handles, ACADUtils.TransformByUCSNoInverse(new Point3D(0, 0, 0)));
                this.qpdManager.CloseDatabase();
            }
            catch (Exception e)
            {
                MessageBox.Show("Cannot insert device package to BelviLix project." + Environment.NewLine + e.Message, "Air device insert operation", MessageBoxButton.OK, MessageBoxImage.Hand);
                return string.Empty;
            }

            return variantCode;
        }

        /// <summary>
        /// Reads available air device information from selected element from ACAD.
        /// </summary>
        /// <returns>AirDevice object</returns>
        public override AirDevice GetAirDevice()
        {
            // Get instance
            try
            {
                CustomerData custData = CustomerData.CustomerSpecificData;
                if (ACADUtils.SingleObjectSelected(out string handle))
                {
                    if (string.IsNullOrEmpty(handle))
                    {
                        return null;
                    }

                    string metaData = XDataUtils.GetXrecord(handle, custData.XRecordApplicationName, custData.XRecordVariableName);

                    // Component was not created by this plugin, or is not in product folder, but packages are supported
                    if (string.IsNullOrEmpty(metaData) && custData.SupportMcDatabaseProducts)
                    {
                        return this.HandleMcDatabaseProduct(handle);
                    }

                    // Component was created by this plugin, use serialized object.
                    else
                    {
                        return this.SerializeAndReadAirDevice(metaData, handle);
                    }
                }
                else
                {
                    SelectObjectsRetVal returnValue = new SelectObjectsRetVal();
                    AcadHandlesList selectedHandles = ACADUtils.SelectObjects("Select product:", ref returnValue, true);
                    if (returnValue != SelectObjectsRetVal.OK || selectedHandles.Count == 0)
                    {
                        return null;
                    }

                    handle = selectedHandles.First();

                    string metaData = XDataUtils.GetXrecord(handle, custData.XRecordApplicationName, custData.XRecordVariableName);

                    // Component was not created by this plugin, or is not in product folder, but packages are supported
                    if (string.IsNullOrEmpty(metaData) && custData.SupportMcDatabaseProducts)
                    {
                        return this.HandleMcDatabaseProduct(handle);
                    }

                    // Component was created by this plugin, use serialized object.
                    else
                    {
                        return this.SerializeAndReadAirDevice(metaData, handle);
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// If we have some product in our drawing, which was inserted by user, not this plugin, we need to convert it to a newly created product object.
        /// This is done only if user has a product which is supported by this plugin and product is from predefined line.
        /// </summary>
        /// <param name="handle"></param>
        /// <returns>Converted AirDevice object</returns>
        public AirDevice HandleMcDatabaseProduct(string handle, bool readWorkingPoints = true)
        {
            string manufacturer = this.magiCom.GetPartAttribute<string>(handle, "/part/product/manufacturer");
            string className = this.magiCom.GetPartAttribute<string>(handle, "/part/qpdclass/name");

            if (CustomerData.CustomerSpecificData.IsDBProductSupportedByPlugin(manufacturer, className))
            {
                AirDevice device = null;
                AirDeviceVariant variant = null;

                if (className == "CoolingbeamType")
                {
                    className = "CoolingBeamType";
                }

                int deviceClassId = QPDManager.MagiQpdSrvClassId(className);
                string supplierArticleNumber = this.magiCom.GetPartAttribute<string>(handle, "/part/productkey");
                if (this.ConnectionModule == null)
                {
                    MessageBox.Show("Connection module object is null.", CustomerData.CustomerSpecificData.ApplicationName);
                    return null;
                }

                string manufacturerArticleNumber = this.ConnectionModule.CloudGetManufacturerArticleNumber(supplierArticleNumber, deviceClassId);
                if (string.IsNullOrEmpty(manufacturerArticleNumber))
                {
                    return null;
                }

                switch (className)
                {
                    case "dSupplyType":
                    case "dExtractType":
                    case "dExhaustType":
                    case "dOutdoorType":
                        device = new AirDevice();
                        variant = new AirDeviceVariant();
                        break;
                    case "CoolingBeamType":
                    case "CoolingbeamType":

                        device = new ClimateBeam();
                        ClimateBeamVariant beamVariant = new ClimateBeamVariant();

                        if (readWorkingPoints)
                        {
                            beamVariant.CoolingPower = this.magiCom.GetPartAttribute<double>(handle, "/internal/part/cooling/p/w");
                            beamVariant.HeatingPower = this.magiCom.GetPartAttribute<double>(handle, "/internal/part/heating/p/w");
                        }

                        variant = beamVariant;
                        break;

                    case "dFlowDamperType":
                    case "dFlowdamperType":
                        device = new FlowDamper();
                        variant = new AirDeviceVariant();
                        break;
                }

                // packages are supported, lets create device based on that.
                if (device != null)
                {
                    device.ID = this.magiCom.GetPartAttribute<string>(handle, "/Part/Serie/ID");

                    device.ManufArticleNumber = manufacturerArticleNumber;
                    string productCode = this.magiCom.GetPartAttribute<string>(handle, "/part/product/productcode");
                    device.ProductCodes = new List<ProductCode>();
                    device.ProductCodes.Add(new ProductCode
                    {
                        Area = "ALL",
                        Value = productCode,
                    });
                    device.Class = className;

                    device.Variants = new List<AirDeviceVariant>();

                    // ID is product key, which is needed to get correct variant from package.
                    variant.ID = this.magiCom.GetPartAttribute<string>(handle, "/part/productkey");

                    string productCodeSF = this.magiCom.GetPartAttribute<string>(handle, "/part/productcode");
                    variant.ProductCodes = new List<ProductCode>();
                    variant.ProductCodes.Add(new ProductCode
                    {
                        Area = "ALL",
                        Value = productCodeSF,
                    });

                    if (readWorkingPoints)
                    {
                        try
                        {
                            variant.AirFlow = this.magiCom.GetPartAttribute<float>(handle, "/part/qv_sizingflow/ls");
                            variant.PressureDrop = this.magiCom.GetPartAttribute<float>(handle, "/part/dptot_sizingflow/pa");
                        }
                        catch (Exception)
                        {
                        }
                    }

                    device.Variants.Add(variant);

                    return device;
                }
            }

            return null;
        }

        /// <summary>
        /// Insert silencer to QPD database.
        /// </summary>
        /// <param name="silencer">Silencer datamodel object.</param>
        /// <returns>Record ID of the silencer in database.</returns>
        public override string InsertSilencer(Silencer silencer)
        {
            // Open db
            QPDManager qpd = new QPDManager();
            qpd.OpenDb(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

            string recordIndex = qpd.FindRecordIDWithProductCode(silencer.ProductCodes[0].Value, silencer.Class, false);
            if (recordIndex == string.Empty)
            {
                qpd.CloseDatabase();
                throw new Exception("Product could not be found from database.");
            }

            string recordIndexVariant = qpd.FindRecordIDWithProductCode(silencer.Variants[0].ProductCodes[0].Value, silencer.Class, true);
            if (recordIndexVariant == string.Empty)
            {
                qpd.CloseDatabase();
                throw new Exception("Variant could not be found from database.");
            }

            AirDevice device = silencer;
            device.Variants[0].Selected = "1";
            device.SetSelectedVariantId(recordIndexVariant);
            device.ID = recordIndex;

            qpd.CloseDatabase();
            qpd.OpenTempDb(ref device);
            qpd.CopyAirDeviceRecords(ref device, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            qpd.CloseDatabase();
            Application.DocumentManager.MdiActiveDocument.Editor.Command("-MAGIINSTALLNEWPRODUCT", device.QpdTempFileName, silencer.Class, recordIndex);

            try
            {
                // Delete tempdb
                if (File.Exists(device.QpdTempFileName))
                {
                    File.Delete(device.QpdTempFileName);
                }
            }
            catch (Exception)
            {
            }

            return recordIndex;
        }

        /// <summary>
        /// Get handle of last inserted object. Used mainly when product opens view instead of inserts product directly.
        /// We need handle to be able use e.g. Jigger or read Xrecord.
        /// </summary>
        /// <param name="lastObjectId">ACAD Object Id of last inserted part.</param>
        /// <param name="device">Air device object.</param>
        /// <param name="prodUserCode">Product user code.</param>
        /// <returns>Part handle</returns>
        public string GetHandleOfInsertedProduct(ObjectId lastObjectId, AirDevice device, string prodUserCode)
        {
            // Get inserted handles from ACAD instead of last handle. This prevents error if there is SW menu opened and one adds device to it.
            List<string> objectHandles = ACADUtils.GetInstalledObjectHandles(lastObjectId);

            if (objectHandles == null || objectHandles.Count == 0)
            {
                objectHandles = ACADUtils.GetAllObjectHandles();
                objectHandles.Reverse();
            }

            foreach (var handle in objectHandles)
            {
                var userCode = this.magiCom.GetPartAttribute<string>(handle, "/part/usercode");
                var className = this.magiCom.GetPartAttribute<string>(handle, "/part/qpdclass/name");
                if (userCode == prodUserCode && className.Equals(device.Class, StringComparison.CurrentCultureIgnoreCase))
                {
                    return handle;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Calls BelviLixMgr method which reads duct data from selected duct or a bend. If bend is selected, duct data will be read from next duct it is connected to.
        /// </summary>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        public override DuctData ReadDuctData(string applicationName)
        {
            return BelviLixMgr.ReadDuctData(applicationName, "Select duct or bend where device will be connected or continue without data by pressing Esc button");
        }

        /// <summary>
        /// Get connections of the product from qmodel
        /// </summary>
        /// <param name="qmodelStream">Stream to qmodel memory.</param>
        /// <param name="qmodelParams">Qmodel parameters in a string.</param>
        /// <param name="partClass">Parts Class Definition</param>
        /// <param name="minID">Just in case if the product already has connections with IDs 1 and 2. In other cases the algorithm would find the wrong connections.
        /// Default value is set to 0, so additional connections are not required to pass on.
        /// </param>
        /// <param name="maxID">Maximum connection ID allowed.
        /// // Default value is set to 1000, so additional connections are not required to pass on.
        /// </param>
        /// <returns>List of BelviLixConnectionStubs</returns>
        public List<BelviLixConnectionStub> GetPartConnections(ref MemoryStream qmodelStream, string qmodelParams, string partClass, short minID = 0, short maxID = 1000)
        {
            QmodelService qmodel = new QmodelService(ref qmodelStream, qmodelParams);
            var connectors = new List<BelviLixConnectionStub>();

            foreach (var connectionPort in qmodel.GetConnectionPorts())
            {
                BelviLixConnectionStub stub = new BelviLixConnectionStub();
                stub.Position = connectionPort.Position;
                stub.Direction = connectionPort.Direction;
                stub.Normal = connectionPort.Normal;

                if (connectionPort.ID > minID && connectionPort.ID < maxID)
                {
                    // IDs are form 101 - 199 is supply 201 - 299 is extract, 300-399 is exhaust, and 400-499 is outdoor
                    if ((connectionPort.ID > 200) && (connectionPort.ID < 300))
                    {
                        switch (partClass)
                        {
                            case "dExhaustType":
                                stub.SysType = MagiDefines.EWA_SystemType.SYST_KIVasgas;
                                break;
                            case "dOutdoorType":
                                stub.SysType = MagiDefines.EWA_SystemType.SYST_KUvagas;
                                break;
                            default:
                                break;
                        }
                    }
                    else if ((connectionPort.ID > 789) && (connectionPort.ID < 800))
                    {
                        stub.SysType = MagiDefines.EWA_SystemType.SYST_KUvagas;
                    }

                    // Add to list of connections, the Ports that need to be configured
                    connectors.Add(stub);
                }
            }

            return connectors;
        }

        /// <summary>
        /// This function is created because of bug in BelviLix Componenten.dll.
        /// First duct serie is picked always when create duct is called through api,
        /// even though duct size is not defined for the serie or serie is actually for round size values.
        /// In other words if user has selected duct serie which does not have any rectangular size it will fail.
        /// Also if user has selected serie which only has rectangular size and inserts circular duct, it will fail.
        /// </summary>
        /// <param name="errMsg">Potential error message</param>
        /// <param name="sizeMissing">Flag describing has size been missing from the original serie. If user has not selected to use
        /// other series when this happens, user is warned and creation is skipped.</param>
        /// <param name="shapeID">Shape id. MagiDefines.ShapeDefine is used mostly as id.</param>
        /// <param name="dim1">Dim1 of the duct</param>
        /// <param name="dim2">Dim2 of the duct</param>
        /// <returns></returns>
        public MagiProjDuctSerie GetFirstMatchingDuctSerie(ref string errMsg, ref bool sizeMissing, int shapeID, double dim1, double dim2 = 0)
        {
            var serieList = magiCom.GetDuctSeries();
            errMsg = string.Empty;
            sizeMissing = false;
            string sizeName = string.Empty;
            switch (shapeID)
            {
                case 0:
                    sizeName = string.Format("{0}", dim1);
                    break;
                case 1:
                    sizeName = string.Format("{0}x{1}", dim1, dim2);
                    break;
                default:
                    break;
            }

            // Check if size name column has match
            foreach (var ductSerie in serieList)
            {
                if (ductSerie.Sizes.Find(ductSize => ductSize.Name == sizeName) != null)
                {
                    return ductSerie;
                }
            }

            sizeMissing = true;

            // Continue to check which serie has matching round or rectangular duct as required.
            foreach (var ductSerie in serieList)
            {
                if (shapeID == 1)
                {
                    if (ductSerie.Sizes.Find(ductSize => ductSize.Name.Contains("x") && !ductSerie.Name.Contains("Lindab")) != null)
                    {
                        return ductSerie;
                    }
                }
                else
                {
                    if (ductSerie.Sizes.Find(ductSize => !ductSize.Name.Contains("x") && !ductSerie.Name.Contains("Lindab")) != null)
                    {
                        return ductSerie;
                    }
                }
            }

            if (shapeID == 1)
            {
                errMsg = "Could not find rectangular duct serie.";
            }
            else
            {
                errMsg = "Could not find circular duct serie.";
            }

            return null;
        }

        /// <summary>
        /// Reads air device information from ACAD.
        /// </summary>
        /// <param name="metaData">AirDevice object serialized into string.</param>
        /// <param name="handle">Handle which is used find instance variant from BelviLix project.</param>
        /// <returns></returns>
        private AirDevice SerializeAndReadAirDevice(string metaData, string handle)
        {
            AirDevice device = metaData.DeserializeToProduct();

            if (device == null)
            {
                return null;
            }

            AirDeviceVariant instanceVariant = GetActiveVariant(ref device, handle);

            // Read these separetly since customer may be using partly complete database, which did not originally
            // include this information.
            if (device is ClimateBeam)
            {
                ClimateBeamVariant beamVariant = instanceVariant as ClimateBeamVariant;
                if (beamVariant != null)
                {
                    AcadHandlesList packagePartHandles = this.magiCom.GetPackagePartList(handle);

                    // Get systems
                    List<BelviLixProjectSystem> systemList = this.magiCom.GetVentilationSystems();
                    systemList.AddRange(this.magiCom.GetCoolingAndHeatingSystems());

                    // Go trough parts laying underneath the package.
                    foreach (var screenPartHandle in packagePartHandles)
                    {
                        string partSystemId = this.magiCom.GetPartAttribute<string>(screenPartHandle, "/part/system/id");
                        var partSystem = systemList.Find(system => system.ID == partSystemId);

                        if (partSystem != null && partSystem.SystemTypeID == MagiDefines.EWA_SystemType.SYST_JDShj)
                        {
                            if (partSystem.PipeSystemType == PipeSystemType.PipeSystemType_Heating)
                            {
                                beamVariant.HeatingPower = this.magiCom.GetPartAttribute<double>(screenPartHandle, "/part/p_heating/w");
                            }

                            if (partSystem.PipeSystemType == PipeSystemType.PipeSystemType_Cooling)
                            {
                                beamVariant.CoolingPower = this.magiCom.GetPartAttribute<double>(screenPartHandle, "/part/p_heating/w");
                            }
                        }
                        else
                        {
                            beamVariant.AirFlow = this.magiCom.GetPartAttribute<float>(screenPartHandle, "/part/qv_sizingflow/ls");
                        }
                    }
                }
            }
            else
            {
                instanceVariant.AirFlow = this.magiCom.GetPartAttribute<float>(handle, "/part/qv_sizingflow/ls");
            }

            return device;
        }

        /// <summary>
        /// Get active air device variant.
        /// </summary>
        /// <param name="airDevice">Infocheck contained airdevice.</param>
        /// <param name="handle">Part handle</param>
        /// <returns>Active air device variant</returns>
        public AirDeviceVariant GetActiveVariant(ref AirDevice airDevice, string handle)
        {
            int index = 0;
            foreach (var variant in airDevice.Variants)
            {
                string productKey = magiCom.GetPartAttribute<string>(handle, "/part/productkey");
                if (productKey == variant.ID)
                {
                    airDevice.SetSelectedVariantWithIndex(index);
                    return variant;
                }

                index++;
            }

            return null;
        }

        /// <summary>
        /// Create single product. Calls BelviLix plugin to create.
        /// </summary>
        /// <param name="devicePackage">Device package object. Device package contains overall information.</param>
        /// <param name="airDevice">Air device object</param>
        /// <param name="customerData">Customer speicifc data.</param>
        /// <param name="variantCode">Product code of the device variant.</param>
        /// <param name="qpdExcludeApp">Application which is excluded from find search if it matches.</param>
        /// <returns>Handle of newly created products.</returns>
        private string CreateAirDevice(AirDevicePackage devicePackage, AirDevice airDevice, CustomerData customerData, ref string variantCode, string qpdExcludeApp = "")
        {
            string handle = string.Empty;
            try
            {
                string productCode = airDevice.GetAirDeviceProductCodeAll();
                variantCode = airDevice.Variants[0].GetAirDeviceProductCodeAll();

                airDevice.ID = this.qpdManager.FindRecordIDWithProductCode(
                    productCode,
                    airDevice.Class,
                    false,
                    qpdExcludeApp);

                airDevice.Variants[0].ID = this.qpdManager.FindRecordIDWithProductCode(
                    variantCode,
                    airDevice.Class,
                    true);

                this.magiCom.AddDeviceToBelviLixProject(
                    customerData.QpdDBFilename,
                    airDevice.Class,
                    devicePackage.UserCode,
                    airDevice.ID,
                    airDevice.Variants[0].ID);

                handle = this.magiCom.CreateAirTerminalDevice(
                                        airDevice.Class,
                                        devicePackage.UserCode,
                                        airDevice.ID,
                                        airDevice.Variants[0].ID,
                                        MagiDefines.GetTypeDefineByQPDClassName(airDevice.Class),
                                        airDevice.Class == "dExhaustType" ? devicePackage.ExhaustSystemID : devicePackage.OutdoorSystemID,
                                        ACADUtils.TransformByUCSNoInverse(new Point3D(0, 0, devicePackage.HeightLevel)),
                                        ACADUtils.TransformByUCS(new Vector3D(1, 0, 0)),
                                        new Vector3D(0, 0, 1),
                                        airDevice.Class == "dExhaustType" ? devicePackage.ExhaustAirflow : devicePackage.OutdoorAirflow,
                                        90,
                                        1);

                // Combination device creates duct before device to wall and must be manually rotated to match with kitchen hood.
                magiCom.SetPartAttribute(handle, "/part/behavior/list/append", "131001");
            }
            catch (Exception)
            {
                throw;
            }

            return handle;
        }

        /// <summary>
        /// Create combination device product.
        /// </summary>
        /// <param name="devicePackage">Device package object. Device package contains overall information.</param>
        /// <param name="customerData">Customer speicifc data.</param>
        /// <param name="list">Handle list.</param>
        /// <param name="variantCode">Product code of the exhaust device variant.</param>
        /// <returns>Handle of newly created exhaust part.</returns>
        private string CreateCombinationDevice(AirDevicePackage devicePackage, CustomerData customerData, ref AcadHandlesList list, ref string variantCode)
        {
            AirDevice exhsDevice = devicePackage.Devices.Find(device => device.Class == "dExhaustType");
            string handle = this.CreateAirDevice(devicePackage, exhsDevice, customerData, ref variantCode, customerData.QPDExcludeApplicationValue);
            list.Add(handle);

            AirDevice outdoorDevice = devicePackage.Devices.Find(device => device.Class == "dOutdoorType");
            string devProductCode = outdoorDevice.GetAirDeviceProductCodeAll();
            string devVariantProductCode = outdoorDevice.Variants[0].GetAirDeviceProductCodeAll();
            variantCode = exhsDevice.Variants[0].GetAirDeviceProductCodeAll();

            outdoorDevice.ID = this.qpdManager.FindRecordIDWithProductCode(
                devProductCode,
                outdoorDevice.Class,
                false);

            outdoorDevice.Variants[0].ID = this.qpdManager.FindRecordIDWithProductCode(
                devVariantProductCode,
                outdoorDevice.Class,
                true);

            // Supply component ID used to fetch 3D data
            exhsDevice.Variants[0].ID = this.qpdManager.FindRecordIDWithProductCode(
                variantCode,
                exhsDevice.Class,
                true);

            // Fetch supply component data to get connectors and Port (shape ID and Size).
            var exhaustCompStream = qpdManager.GetQmodelStreamForRecord((uint)MagiDefines.QPD_Ventilation_Tables.MAGI_TTABLE_DEVICE_DIM, exhsDevice.ID);
            if (this.qpdManager.FetchEqualRec(
                (uint)MagiDefines.QPD_Ventilation_Tables.MAGI_TTABLE_DEVICE_DIM,
                exhsDevice.Variants[0].ID))
            {
                var qmodelParams = this.qpdManager.GetStringAttribute((short)MagiDefines.QPD_Ventilation_Columns.MAGI_DEVICE_MODEL_PARAMS);

                // Get connections defined in Qmodel.
                var combinationStubs = this.GetPartConnections(ref exhaustCompStream, qmodelParams, exhsDevice.Class, (int)MagiDefines.CONNECTOR_IDs.ECID_Combination01, (int)MagiDefines.CONNECTOR_IDs.ECID_Combination06);

                int shapeID = 0;
                double height = 0;
                double width = 0;
                if (this.qpdManager.GetConnectionInfoFromAirDeviceDimData(ref shapeID, ref width, ref height))
                {
                    foreach (var stub in combinationStubs)
                    {
                        stub.Position = ACADUtils.TransformByUCSNoInverse(new Point3D(stub.Position.X, stub.Position.Y, stub.Position.Z + devicePackage.HeightLevel));
                        stub.ShapeID = shapeID;
                        stub.Height = height;
                        stub.Width = width;

                        stub.Direction = ACADUtils.TransformByUCS(stub.Direction);
                        stub.Normal = ACADUtils.TransformByUCS(stub.Normal);
                        if (height == 0)
                        {
                            stub.Diameter = width;
                        }
                    }

                    // Get connections between duct and the device under
                    DpCurve dpCurve = new DpCurve();
                    List<double> silencerHz = new List<double>();
                    if (this.qpdManager.FetchEqualRec(
                                                       (uint)MagiDefines.QPD_Ventilation_Tables.MAGI_TTABLE_DEVICE,
                                                       outdoorDevice.Variants[0].ID))
                    {
                        dpCurve = this.qpdManager.GetDpCurveAttribute();
                        silencerHz = this.qpdManager.GetAttenuationAttribute();
                    }

                    string betweenStubOut = magiCom.CreateConnectionStub(
                        "TerminalDevice",
                        handle,
                        Convert.ToInt32(devicePackage.OutdoorSystemID),
                        3,
                        string.Empty,
                        devicePackage.OutdoorAirflow,
                        0,
                        dpCurve.FlowRef,
                        dpCurve.DpRef,
                        0,
                        null,
                        silencerHz,
                        combinationStubs);

                    if (this.magiCom.GetVersion() >= (int)VERSION.VERSION_20_08)
                    {
                        // Add the outdoor device to the QPD database
                        magiCom.AddDeviceToBelviLixProject(
                            CustomerData.CustomerSpecificData.QpdDBFilename,
                            "dOutdoorType",
                            "PLUGIN",
                            outdoorDevice.ID,
                            outdoorDevice.Variants[0].ID);

                        magiCom.LinkStubToProduct(
                            betweenStubOut,
                            outdoorDevice.ID,
                            outdoorDevice.Variants[0].ID,
                            "AOD");
                    }

                    list.Add(betweenStubOut);
                    if (devicePackage.IncludesRoofInlet)
                    {
                        RoofInletService roofInletService = new RoofInletService(this.qpdManager, this);
                        roofInletService.CreateRoofInletForCombinationCowl(devicePackage, handle, ref list, betweenStubOut);
                    }
                }
            }

            return handle;
        }

        #region Temporary_Database

        private void CreateTempDatabase(ref AirDevice airDevice)
        {
            this.qpdManager = new QPDManager();

            // Create read database
            this.qpdManager.OpenTempDb(ref airDevice);

            // We need to create fresh tempDB only if fetched device does not exist or is null in first place.
            if (airDevice.DatabaseExistent == null || airDevice.DatabaseExistent == false)
            {
                this.qpdManager.CreateAirDeviceRecords(airDevice);
            }
            else
            {
                this.qpdManager.CopyAirDeviceRecords(ref airDevice);
            }

            this.qpdManager.CloseDatabase();
        }

        private void DeleteTempDatabase(AirDevice airDevice)
        {
            this.qpdManager.DeleteDB(airDevice.QpdTempFileName);
        }

        private void BelviLixCommandLineOutdoorTerminalDevice(AirDevice airDevice, string devUserCode)
        {
            int installationMode = this.InstallationDefToInstallationMode(airDevice.InstallationDefinition);
            uint collarLength = airDevice.GetCollarLengthFromQmodelParams();

            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("_MAGIOUTX\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(airDevice.ID + "\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(devUserCode + "\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(airDevice.VariantSizeIndex.ToString() + "\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(installationMode + "\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(0 + "\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(airDevice.GetSelectedVariant().AirFlow + "\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(collarLength + "\n", false, false, false);
        }

        private void BelviLixCommandLineSupplyTerminalDevice(AirDevice airDevice, string devUserCode)
        {
            int installationMode = this.InstallationDefToInstallationMode(airDevice.InstallationDefinition);
            uint collarLength = airDevice.GetCollarLengthFromQmodelParams();

            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("_MAGIDSUX\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(airDevice.ID + "\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(devUserCode + "\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(airDevice.VariantSizeIndex.ToString() + "\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(installationMode + "\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(0 + "\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(airDevice.GetSelectedVariant().AirFlow + "\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(collarLength + "\n", false, false, false);
        }

        private void BelviLixCommandLineExtractTerminalDevice(AirDevice airDevice, string devUserCode)
        {
            int installationMode = this.InstallationDefToInstallationMode(airDevice.InstallationDefinition);
            uint collarLength = airDevice.GetCollarLengthFromQmodelParams();

            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("_MAGIDEXX\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(airDevice.ID + "\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(devUserCode + "\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(airDevice.VariantSizeIndex.ToString() + "\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(installationMode + "\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(0 + "\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(airDevice.GetSelectedVariant().AirFlow + "\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(collarLength + "\n", false, false, false);
        }

        private void BelviLixCommandLineExhaustTerminalDevice(AirDevice airDevice, string devUserCode)
        {
            int installationMode = this.InstallationDefToInstallationMode(airDevice.InstallationDefinition);
            uint collarLength = airDevice.GetCollarLengthFromQmodelParams();

            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("_MAGIDETX\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(airDevice.ID + "\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(devUserCode + "\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(airDevice.VariantSizeIndex.ToString() + "\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(installationMode + "\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(0 + "\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(airDevice.GetSelectedVariant().AirFlow + "\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(collarLength + "\n", false, false, false);
        }

        private void BelviLixCommandLineOtherDuctComponent(AirDevice airDevice, string devUserCode)
        {
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("_MAGIOTHX\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(airDevice.ID + "\n", false, false, false);
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute(devUserCode + "\n", false, false, false);
        }

        private void BelviLixCommandLine(AirDevice airDevice, string selectedVariantUserCode)
        {
            switch (airDevice.Class)
            {
                case "dOutdoorType":
                    this.BelviLixCommandLineOutdoorTerminalDevice(airDevice, selectedVariantUserCode);
                    break;
                case "dSupplyType":
                    this.BelviLixCommandLineSupplyTerminalDevice(airDevice, selectedVariantUserCode);
                    break;
                case "dExtractType":
                    this.BelviLixCommandLineExtractTerminalDevice(airDevice, selectedVariantUserCode);
                    break;
                case "dExhaustType":
                    this.BelviLixCommandLineExhaustTerminalDevice(airDevice, selectedVariantUserCode);
                    break;
                case "dOtherComponentType":
                    this.BelviLixCommandLineOtherDuctComponent(airDevice, selectedVariantUserCode);
                    break;
            }
        }

        private int InstallationDefToInstallationMode(string installationDef)
        {
            switch (installationDef[0])
            {
                case 'C':
                    return (int)MagiDefines.MagiInstPlacementMode.IPM_CEILING;
                case 'W':
                    return (int)MagiDefines.MagiInstPlacementMode.IPM_WALL;
                case 'F':
                    return (int)MagiDefines.MagiInstPlacementMode.IPM_FREE;
                case 'S':
                    return (int)MagiDefines.MagiInstPlacementMode.IPM_ATTACH_TO_TAB;
                default:
                    return (int)MagiDefines.MagiInstPlacementMode.IPM_CEILING;
            }
        }

        private string McCommandLineInsert(AirDevice airDevice)
        {
            string selectedVariantUserCode = airDevice.GetSelectedVariantUserCode();
            string selectedVariantId = null;
            bool databaseMissing = airDevice.DatabaseExistent == null || airDevice.DatabaseExistent == false;
            if (databaseMissing)
            {
                selectedVariantId = airDevice.GetSelectedVariantId();
            }

            int result = 0;
            if (airDevice.QpdMemoryStream != null)
            {
                result = this.magiCom.AddDeviceToBelviLixProject(airDevice.QpdMemoryStream, airDevice.Class, selectedVariantUserCode, airDevice.ID, selectedVariantId);
            }
            else
            {
                result = this.magiCom.AddDeviceToBelviLixProject(airDevice.QpdTempFileName, airDevice.Class, selectedVariantUserCode, airDevice.ID, selectedVariantId);
            }

            if (result != 0)
            {
                throw new Exception(string.Empty);
            }

            if (databaseMissing)
            {
                airDevice.VariantSizeIndex = this.magiCom.FindVariantSizeIndexFromFamily(airDevice.Class, airDevice.ID, airDevice.GetSelectedVariantId());
            }

            this.BelviLixCommandLine(airDevice, selectedVariantUserCode);

            return airDevice.GetSelectedVariantProductCodeAll();
        }

        private bool ShowInsertProductsView(AirDevice airDevice, PlatformSettings settings)
        {
            // Get systems
            List<BelviLixProjectSystem> systems = this.magiCom.GetVentilationSystems();
            List<BelviLixProjectSystem> coolingAndHeatingSystems = this.magiCom.GetCoolingAndHeatingSystems();

            // Show the view for inserting the product from database folder. For taking the reference points and user selection for connection.
            InsertProductsView productsView = new InsertProductsView(new InsertProductsViewModel(new List<AirDevice> { airDevice }, systems, coolingAndHeatingSystems, true, null, settings));
            var dialogResult = productsView.ShowDialog();
            if (dialogResult == true)
            {
                return true;
            }

            return false;
        }
        #endregion
    }
}
