/*
 * Lets the user outline a room in the active AutoCAD drawing, builds a Space from the outline and
 * fills a SpaceProject with the devices found inside it; it also places, updates, replaces and
 * deletes air devices in the drawing. Selection runs SpaceSelection → AddSpaceObject →
 * CreateSpaceObject, then FetchProductsWithinArea → FilterOutSubPartHandles, and then
 * CreateProductInstance or HandleMcDatabaseProduct for each handle found. Device operations go
 * through the shared magiCom helper. After each placement or update, the serialized device and the
 * room settings are written as two xrecords on the object's handle. The VentilationACADService
 * given to the constructor is used only while devices are collected during area fetching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using BelviLix.Plugins.Application;
using BelviLix.Plugins.Application.Ventilation;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.AutoCAD.Utils;
using BelviLix.Plugins.Models;
using static BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.MagiCOM;
using BelviLix.Plugins.QPD;
using BelviLix.Plugins.Utils;
using System.Windows.Media.Media3D;
using BelviLix.Plugins.AutoCAD.Ventilation;
using BelviLix.Plugins.AutoCAD.Properties;

namespace BelviLix.Plugins.AutoCAD.Spaces
{
    /// <summary>
    /// Overrides SpaceService; every override works on the document that is active at the time of
    /// the call.
    /// </summary>
    public class SpaceACADService : SpaceService
    {
        /// <summary>
        /// Helper used by nearly every method here for selection, part attributes, package part
        /// lists, system lists and object creation.
        /// </summary>
        private MagiComUtils magiCom;
        /// <summary>
        /// Read only by FetchProductsWithinArea and HandleMcDatabaseProduct; PlaceAirDevice,
        /// UpdateDevice and ReplaceDevice take their own ventilationService parameter, which hides
        /// this field inside those methods.
        /// </summary>
        private VentilationACADService ventilationService;

        public SpaceACADService(VentilationACADService ventAcadService)
        {
            // The helper comes from a static accessor instead of being passed in, so only the
            // ventilation service is injected.
            magiCom = MagiCOM.MagiComUtils.GetMagiComUtilsInstance();
            ventilationService = ventAcadService;
        }

        /// <summary>
        /// Calls the selection method for rooms/areas.
        /// </summary>
        /// <param name="prompt">Prompt message to the user.</param>
        /// <param name="singleOnly">Is selection of only single object allowed.</param>
        /// <param name="selType">[Optional] Room selection type to be used for area selection.</param>
        /// <returns>SpaceProject which contains objects</returns>
        public override SpaceProject SpaceSelection(string prompt, bool singleOnly = false, RoomSelectionType selType = RoomSelectionType.SPACENOTSELECT, double roomHeight = 0.0)
        {
            // A project is returned only when the selection completes; every failure path, and a
            // cancelled selection, returns null.
            var project = new SpaceProject();
            try
            {
                switch (selType)
                {
                    case RoomSelectionType.RECTANGULARAREASELECT:
                        Polyline rectPolyLine = null;
                        // The jig returns the corner points and also puts out the outline polyline
                        // it drew; roomHeight later becomes both the space height and the Z cutoff
                        // for collecting devices.
                        var rectPoints = JigglerUtils.StartRectangularJig(
                                Resources.FirstCornerSelectText,
                                Resources.SecondCornerSelectText,
                                true,
                                out rectPolyLine);
                        // The temporary polyline goes into a list so AddSpaceObject can delete it
                        // after the space and its devices have been collected.
                        var rectEntities = new List<Entity> { rectPolyLine };
                        if (!AddSpaceObject(rectPoints, rectEntities, ref project, roomHeight))
                        {
                            return null;
                        }
                        break;

                    case RoomSelectionType.POLYGONSELECT:
                        PolygonDraw draw = new PolygonDraw();
                        var polyPoints = draw.StartPolygonDraw(Resources.RoomBorderSelectionText);
                        // The drawn segments are checked for self-crossing before any Space is
                        // built; an invalid shape removes the drawn lines and aborts with null.
                        var valid = ValidatePolygonForIntersections(draw.LineEntities);

                        if (!valid)
                        {
                            MessageBox.Show(Resources.InvalidRoomShapeText, CustomerSpecificData.ApplicationName);
                            ACADUtils.DeleteEntities(draw.LineEntities);
                            return null;
                        }
                        // The polygon's own line entities are handed over, so they are the ones
                        // erased once the space has been built.
                        if (!AddSpaceObject(polyPoints, draw.LineEntities, ref project, roomHeight))
                        {
                            return null;
                        }
                        break;

                    // Enum values without a case here skip the switch and return the still-empty
                    // project, not null.
                    case RoomSelectionType.SPACENOTSELECT:
                        return null;
                }
            }
            catch (Exception e)
            {
                // Catches any exception, including the one AddSpaceObject throws when the
                // selection entities cannot be erased, shows its message and returns null.
                MessageBox.Show(e.Message, CustomerSpecificData.ApplicationName);
                return null;
            }
            return project;
        }


        /// <summary>
        /// Places a device into active context as a child of given Space.
        /// </summary>
        /// <param name="airDevice">Air device to be placed.</param>
        /// <param name="productInstance">Stores position etc. selected by user.</param>
        /// <param name="space">Space for which to add the object.</param>
        /// <param name="ventilationService">Service to handle ventilation objects.</param>
        public override string PlaceAirDevice(
            Space space,
            AirDevice airDevice,
            ProductInstance productInstance,
            VentilationService ventilationService)
        {
            // The editor is needed only to run the damper commands below.
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            // If the passed service is not the AutoCAD ventilation service, nothing is created and
            // the method still returns an empty string.
            VentilationACADService ventService = ventilationService as VentilationACADService;

            if (ventService != null)
            {
                // airDevice is passed by ref, so the call may replace it; the temp file name read
                // in the next call and in the cleanup at the end comes from the resulting object.
                QPDManager.CreateTempDatabase(ref airDevice);
                // Registers the device with the project before the drawing object is created in
                // one of the three branches below.
                magiCom.AddDeviceToBelviLixProject(airDevice.QpdTempFileName, airDevice.Class,
                    productInstance.UserCode, productInstance.FamilyId, productInstance.VariantId);

                string airDeviceString = string.Empty;
                string handle = string.Empty;

                // Each branch yields a handle for the new object and the XML form of the device
                // that is stored on it; a climate beam requires productInstance to be a
                // ClimateBeamInstance, otherwise the cast throws.
                if (airDevice is ClimateBeam)
                {
                    ClimateBeamInstance beamInstance = (ClimateBeamInstance)productInstance;
                    // A missing cooling or heating system is passed as "-1"; both power values are
                    // passed as they stand.
                    handle = magiCom.CreateClimateBeam(airDevice.Class,
                        beamInstance.UserCode,
                        beamInstance.FamilyId,
                        beamInstance.VariantId,
                        beamInstance.SystemId,
                        beamInstance.Position,
                        new Vector3D(beamInstance.Direction.X, beamInstance.Direction.Y, beamInstance.Direction.Z),
                        new Vector3D(beamInstance.Normal.X, beamInstance.Normal.Y, beamInstance.Normal.Z),
                        beamInstance.AirFlow,
                        beamInstance.CoolingSystem != null ? beamInstance.CoolingSystem.ID : "-1",
                        beamInstance.CoolingPower,
                        beamInstance.HeatingSystem != null ? beamInstance.HeatingSystem?.ID : "-1",
                        beamInstance.HeatingPower);
                    airDeviceString = XmlSerializeUtils.SerializeObject(airDevice as ClimateBeam);
                }
                else if ((airDevice is FlowDamper) || (airDevice is FireDamper))
                {
                    // Taken before the command runs, so GetHandleOfInsertedProduct can find the
                    // object the command creates after this point.
                    ObjectId lastObjectId = ACADUtils.GetLastObjectId();

                    var deviceInstance = (AirDeviceInstance)productInstance;
                    if (airDevice is FlowDamper)
                    {
                        airDeviceString = XmlSerializeUtils.SerializeObject(airDevice as FlowDamper);
                        // The damper is inserted by a drawing command that receives the device ID
                        // and user code, not through the helper's create calls used in the other
                        // branches.
                        ed.Command("FLOWDAMPERX", airDevice.ID, deviceInstance.UserCode);
                    }
                    else
                    {
                        airDeviceString = XmlSerializeUtils.SerializeObject(airDevice as FireDamper);
                        ed.Command("FIREDAMPERX", airDevice.ID, deviceInstance.UserCode);
                    }
                    handle = ventService.GetHandleOfInsertedProduct(lastObjectId, airDevice, deviceInstance.UserCode);
                }
                else
                {
                    // All other devices are created as air terminal devices; their type define is
                    // looked up from the class name, and the last two arguments are fixed at -1.
                    var deviceInstance = (AirDeviceInstance)productInstance;
                    handle = magiCom.CreateAirTerminalDevice(airDevice.Class, productInstance.UserCode,
                        deviceInstance.FamilyId,
                        deviceInstance.VariantId,
                        MagiDefines.GetTypeDefineByQPDClassName(airDevice.Class),
                        productInstance.SystemId,
                        deviceInstance.Position,
                        new Vector3D(deviceInstance.Direction.X, deviceInstance.Direction.Y, deviceInstance.Direction.Z),
                        new Vector3D(deviceInstance.Normal.X, deviceInstance.Normal.Y, deviceInstance.Normal.Z),
                        deviceInstance.AirFlow, -1, -1);
                    airDeviceString = XmlSerializeUtils.SerializeObject(airDevice);
                }
                // Xrecords are written only when a handle was obtained: one holds the device XML
                // under the variable name, the other holds the room settings under the same name
                // plus "_roomSettings".
                if (!string.IsNullOrEmpty(handle))
                {
                    var data = CustomerSpecificData;
                    XDataUtils.SetXrecord(handle, data.XRecordApplicationName, data.XRecordVariableName, airDeviceString);
                    string spaceSettingsString = XmlSerializeUtils.SerializeObject(space.RoomSettings);
                    XDataUtils.SetXrecord(handle, data.XRecordApplicationName, data.XRecordVariableName + "_roomSettings", spaceSettingsString);
                }

                // The temp database is removed whether or not a handle was obtained.
                QPDManager.DeleteTempDatabase(airDevice.QpdTempFileName);
            }
            // Always returns an empty string; the new handle is not passed back to the caller.
            return string.Empty;
        }

        public override string UpdateDevice(
            AirDeviceInstance origInst,
            AirDeviceInstance newInst,
            AirDevice newDevice,
            VentilationService ventilationService,
            Space space)
        {
            string airDeviceString = string.Empty;

            // The new instance takes over the original handle, so every attribute and xrecord
            // write below targets the existing drawing object.
            newInst.Id = origInst.Id;

            // Beams update each of their package parts; any other device only gets its airflow set
            // on its own handle.
            if (newInst is ClimateBeamInstance)
            {
                ClimateBeamInstance climateBeamInst = (ClimateBeamInstance)newInst;
                airDeviceString = XmlSerializeUtils.SerializeObject(newDevice as ClimateBeam);
                // For each part, its system is looked up, and the result decides which value goes
                // into that part.
                foreach (String partHandle in magiCom.GetPackagePartList(newInst.Id))
                {
                    string systemId = magiCom.GetPartAttribute<string>(partHandle, "/part/system/id");
                    // The list is rebuilt for each part and combines ventilation systems with
                    // cooling and heating systems, so a part on an air system falls into the else
                    // branch.
                    List<BelviLixProjectSystem> systems = magiCom.GetVentilationSystems();
                    systems.AddRange(magiCom.GetCoolingAndHeatingSystems());
                    var parsedSystem = systems.Find(sys => sys.ID == systemId);
                    // For a heating-and-cooling system, the order of the two temperatures picks
                    // the value: Temp1 55 and Temp2 45 writes HeatingPower, 14 and 17 writes
                    // CoolingPower, both into "/part/p_heating/w"; equal temperatures write
                    // nothing.
                    if (parsedSystem != null && parsedSystem.SystemTypeID == MagiDefines.EWA_SystemType.EWST_HEATINGANDCOOLINGSYSTEM)
                    {
                        if (parsedSystem?.Temp1 > parsedSystem?.Temp2)
                        {
                            magiCom.SetPartAttribute<double>(partHandle, "/part/p_heating/w", climateBeamInst.HeatingPower);
                        }
                        else if (parsedSystem?.Temp1 < parsedSystem?.Temp2)
                        {
                            magiCom.SetPartAttribute<double>(partHandle, "/part/p_heating/w", climateBeamInst.CoolingPower);
                        }
                    }
                    else
                    {
                        // Reached for parts on any other system or on an unknown system ID, and
                        // sets the airflow on that part.
                        magiCom.SetPartAttribute<double>(partHandle, "/part/qv_set/ls", newInst.AirFlow);
                    }
                }
            }
            else
            {
                magiCom.SetPartAttribute<double>(newInst.Id, "/part/qv_set/ls", newInst.AirFlow);
                airDeviceString = XmlSerializeUtils.SerializeObject(newDevice);
            }

            var data = CustomerSpecificData;
            // Overwrites both xrecords on the handle with the new device and the current room
            // settings, the same pair PlaceAirDevice writes.
            XDataUtils.SetXrecord(newInst.Id, data.XRecordApplicationName, data.XRecordVariableName, airDeviceString);

            string roomSettingsString = XmlSerializeUtils.SerializeObject(space.RoomSettings);
            XDataUtils.SetXrecord(newInst.Id, data.XRecordApplicationName, data.XRecordVariableName + "_roomSettings", roomSettingsString);

            return string.Empty;
        }

        public override string ReplaceDevice(
            Space space,
            ProductInstance origInstance,
            ProductInstance newInstance,
            AirDevice newDevice,
            VentilationService ventilationService)
        {
            // Deletion comes first, and a new device is placed only if it succeeded; the result is
            // an empty string either way, since PlaceAirDevice also returns one.
            var deleted = DeleteDevice(space, origInstance);
            if (deleted)
            {
                return PlaceAirDevice(space, newDevice, newInstance, ventilationService);
            }
            return string.Empty;
        }

        /// <summary>
        /// Delete the given product instance from the active project context.
        /// </summary>
        /// <param name="productInstance">Product instance to be deleted.</param>
        public override bool DeleteDevice(Space space, ProductInstance productInstance)
        {
            // Climate beams are packages: each part is deleted before the beam handle itself.
            if (productInstance is ClimateBeamInstance)
            {
                var handleList = magiCom.GetPackagePartList(productInstance.Id);
                foreach (string handle in handleList)
                {
                    // Stops at the first failed deletion, leaving the beam object and its
                    // remaining parts in place.
                    if (!ACADUtils.DeleteObject(handle))
                    {
                        return false;
                    }
                }
            }
            // For other devices this is the only deletion; its result is what the caller sees.
            return ACADUtils.DeleteObject(productInstance.Id);
        }

        /// <summary>
        /// Show the InsertProductView.
        /// </summary>
        /// <param name="customerSpaceProject">Space project with data in BelviLix format.</param>
        /// <param name="viewConfig">View configuration settings object. Object type depends on the application.</param>
        /// <param name="selectedSystems">[Optional] List of systems chosen by the user.</param>
        /// <param name="settings">[Optional] List of settings chosen by the user.</param>
        public override bool ShowInsertProductsView(
            SpaceProject customerSpaceProject, 
            object viewConfig = null, 
            List<BelviLixProjectSystem> selectedSystems = null, 
            PlatformSettings settings = null)
        {
            // The dialog opens only when this check passes, otherwise false is returned and
            // nothing is shown; the numeric argument is passed unchanged to the check.
            if (magiCom.IsBelviLixLoaded(20130400))
            {
                // viewConfig must be an InsertProductsViewConfig or null; any other type throws on
                // this cast.
                var insertProductsViewConfig = (InsertProductsViewConfig)viewConfig;

                InsertProductsView spaceView = new InsertProductsView(new InsertProductsViewModel(
                customerSpaceProject,
                magiCom.GetVentilationSystems(),
                magiCom.GetCoolingAndHeatingSystems(),
                insertProductsViewConfig,
                selectedSystems,
                settings));
                // ShowDialog returns a nullable bool, so both a false and a null result count as
                // not confirmed.
                return spaceView.ShowDialog() == true;
            }
            return false;
        }

        /// <summary>
        /// Adds a space object to active document given selection points.
        /// </summary>
        /// <param name="polygonPoints">Points of the polygon forming the room/space.</param>
        /// <param name="entities">Entities of the area selection, deleted afterwards.</param>
        /// <param name="project">Stores information about current space project.</param>
        private bool AddSpaceObject(List<Point3D> polygonPoints, List<Entity> entities, ref SpaceProject project, double roomHeight)
        {
            // Null or empty points add nothing and return false, and the selection entities are
            // left in the drawing.
            if (polygonPoints != null && polygonPoints.Count > 0)
            {
                var space = CreateSpaceObject(polygonPoints, roomHeight);

                // The space is added before fetching, so Count - 1 is the index
                // FetchProductsWithinArea uses to attach instances to it.
                project.SpaceList.Add(space);
                
                // FetchProductsWithinArea returns true whenever points is non-empty, even when no
                // devices are found, so for valid points the outcome depends on erasing the
                // entities.
                if (FetchProductsWithinArea(polygonPoints, ref project, project.SpaceList.Count - 1))
                {
                    if (ACADUtils.DeleteEntities(entities))
                    {
                        return true;
                    }
                    else
                    {
                        // Thrown so that SpaceSelection's catch shows the message and returns
                        // null, even though the space has already been filled.
                        throw new Exception("Failed to delete the area selection entities.");
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Verifies given selection for intersections and returns true if there is no self crossings.
        /// </summary>
        /// <param name="entities">Entities which represents the polygon drawn by the user.</param>
        private bool ValidatePolygonForIntersections(List<Entity> entities)
        {
            // IntersectWith appends to this collection, so it is reused across pairs and cleared
            // after each pair that found points.
            var insertPointColl = new Point3dCollection();

            // one entity = one line
            for (var i = 0; i < entities.Count; i++)
            {
                // Each entity is cast to a Line, so any other entity type throws; an empty list
                // skips the loops and counts as valid.
                var origLine = (Autodesk.AutoCAD.DatabaseServices.Line)entities[i];
                for (var j = 0; j < entities.Count; j++)
                {
                    if (i != j)
                    {
                        // Every ordered pair of distinct segments is tested without extending
                        // them, so each pair is checked from both sides.
                        origLine.IntersectWith(entities[j], Intersect.ExtendNone, insertPointColl, IntPtr.Zero, IntPtr.Zero);

                        // check if the other point is start or end point of the given line
                        if (insertPointColl.Count > 0)
                        {
                            foreach (Point3d point in insertPointColl)
                            {
                                // A crossing is allowed only at an end of origLine: adjacent
                                // segments meeting at a shared corner pass, while a T-junction
                                // fails when it is seen from the segment whose interior is
                                // touched.
                                if (!origLine.StartPoint.IsEqualTo(point, Tolerance.Global))
                                {
                                    if (!origLine.EndPoint.IsEqualTo(point, Tolerance.Global))
                                    {
                                        return false;
                                    }
                                }
                            }
                            // Clearing only after a non-empty result keeps the next pair's check
                            // from seeing the earlier points.
                            insertPointColl.Clear();
                        }
                    }
                }
            }

            // Reached only when every intersection found lies at an end point of the segment it
            // was tested from.
            return true;
        }
        /// <summary>
        /// Creates a Space objects based on the user selected points.
        /// </summary>
        /// <param name="areaPoints">Contains the selection area points.</param>
        /// <param name="heightLevel">Space height.</param>
        private Space CreateSpaceObject(List<Point3D> areaPoints, double heightLevel)
        {
            Space space = new Space();
            // The height is stored on the space and later limits which devices are collected by Z.
            space.Height = heightLevel;

            for (var i = 0; i < areaPoints.Count; i++)
            {
                // The last point closes the polygon: corners A, B, C, D give curves AB, BC, CD and
                // DA; a single point gives one curve from that point back to itself.
                if (i == areaPoints.Count - 1)
                {
                    var spaceCurve = new SpaceCurve
                    {
                        StartPoint = areaPoints[i],
                        EndPoint = areaPoints[0]
                    };
                    space.Curves.Add(spaceCurve);
                }
                else
                {
                    var spaceCurve = new SpaceCurve
                    {
                        StartPoint = areaPoints[i],
                        EndPoint = areaPoints[i + 1]
                    };
                    space.Curves.Add(spaceCurve);
                }
            }
            return space;
        }

        /// <summary>
        /// Fetches supported BelviLix products from within the given parameter area.
        /// </summary>
        /// <param name="points">Parameter points which represent the polygon where to search the products from.</param>
        /// <param name="project">Reference to SpaceProject in which to store the results.</param>
        /// <param name="activeSpaceIndex">Index to the active space in the space list.</param>
        private bool FetchProductsWithinArea(List<Point3D> points, ref SpaceProject project, int activeSpaceIndex)
        {
            var spaceValid = false;
            if (points != null && points.Count > 0)
            {
                // Devices and components are selected separately inside the polygon with the same
                // selection mode string, and the component handles are then added to
                // deviceHandles.
                var deviceHandles = new AcadHandlesList(magiCom.SelectPart(points, "MAGIPathwayDevice", " CP "));
                var componentHandles = new AcadHandlesList(magiCom.SelectPart(points, "MAGIPathwayComponent", " CP "));
                deviceHandles.Add(componentHandles);
                var filteredHandles = new List<string>();
                filteredHandles.AddRange(deviceHandles);
                // Sub-part handles are removed, so each package is handled once through its
                // top-level handle.
                filteredHandles = FilterOutSubPartHandles(filteredHandles);

                var customerData = CustomerSpecificData;

                // go throuch the detected handles
                foreach (var handle in filteredHandles)
                {
                    // Only an upper bound applies: with height 2.7, a device at Z 3.0 is skipped
                    // while one at Z -1.0 is kept.
                    if (magiCom.GetPartAttribute<Point3D>(handle, "/part/position/wcs").Z <= project.SpaceList[activeSpaceIndex].Height)
                    {
                        var xRecord = XDataUtils.GetXrecord(handle, customerData.XRecordApplicationName, customerData.XRecordVariableName);
                        if (!string.IsNullOrEmpty(xRecord))
                        {
                            var airDevice = xRecord.DeserializeToProduct();

                            // Devices are added once per ID, but each handle still gets its own
                            // instance in the space.
                            if (!project.AirDevices.Exists(device => device.ID == airDevice.ID))
                            {
                                project.AirDevices.Add(airDevice);
                            }

                            // The variant is resolved per handle, and airDevice is passed by ref,
                            // so the resolved device may differ from the deserialized one.
                            var variant = ventilationService.GetActiveVariant(ref airDevice, handle);
                            var productInstance = CreateProductInstance(handle, airDevice, variant);
                            if (productInstance != null)
                            {
                                project.SpaceList[activeSpaceIndex].ProductInstances.Add(productInstance);
                            }
                        }
                        else if (customerData.SupportMcDatabaseProducts)
                        {
                            // A handle without this xrecord is handled only when database products
                            // are supported; otherwise it is ignored.
                            HandleMcDatabaseProduct(handle, ref project, activeSpaceIndex);
                        }
                    }
                }

                // Set whenever points is non-empty, whether or not any device was found.
                spaceValid = true;
            }

            return spaceValid;
        }

        /// <summary>
        /// Handles the pathway item making them ready to load
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="project"></param>
        /// <param name="activeSpaceIndex"></param>
        private void HandleMcDatabaseProduct(string handle, ref SpaceProject project, int activeSpaceIndex)
        {
            // Null means the handle could not be turned into a device, and it is skipped.
            var device = ventilationService.HandleMcDatabaseProduct(handle, false);

            if (device != null)
            {
                var productInstance = default(ProductInstance);

                var existingDevice = project.AirDevices.Find(airDevice => airDevice.ID == device.ID);
                // A device must carry at least one variant, because Variants[0] is read in both
                // branches.
                if (existingDevice == null)
                {
                    project.AirDevices.Add(device);
                    productInstance = CreateProductInstance(handle, device, device.Variants[0]);
                }
                else
                {
                    // The new variant is merged into the existing device only if its ID is
                    // missing, so repeated handles do not add duplicate variants.
                    AirDeviceVariant newVariant = device.Variants[0];
                    if (!existingDevice.Variants.Exists(variant => variant.ID == newVariant.ID))
                    {
                        existingDevice.Variants.Add(newVariant);
                    }
                    // The instance is built from the newly returned device, not from the existing
                    // entry in the list.
                    productInstance = CreateProductInstance(handle, device, newVariant);
                }

                if (productInstance != null)
                {
                    project.SpaceList[activeSpaceIndex].ProductInstances.Add(productInstance);
                }
            }
        }

        /// <summary>
        /// Creates a new instance containing the data from the given device.
        /// </summary>
        /// <param name="airDevice">Device used to construct the instance.</param>
        private AirDeviceInstance CreateProductInstance(string handle, AirDevice airDevice, AirDeviceVariant variant)
        {
            var activeDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            AirDeviceInstance productInstance = null;

            // Both capitalizations of the damper and beam class names are accepted; any other
            // class returns null, and callers skip it.
            switch (airDevice.Class)
            {
                case "dSupplyType":
                case "dExtractType":
                case "dExhaustType":
                case "dOutdoorType":
                case "dFlowDamperType":
                case "dFlowdamperType":
                case "dFireDamperType":
                case "dFiredamperType":
                {
                    productInstance = new AirDeviceInstance
                    {
                        Id = handle,
                        FamilyId = airDevice.ID,
                        Operation = ProductInstance.OperationType.INSERT,
                        Deleted = false,
                        VariantId = variant.ID
                    };
                    break;
                }
                case "CoolingBeamType":
                case "CoolingbeamType":
                {
                    ClimateBeamInstance climateBeamInstance = new ClimateBeamInstance
                    {
                        Id = handle,
                        FamilyId = airDevice.ID,
                        Operation = ProductInstance.OperationType.INSERT,
                        Deleted = false,
                        VariantId = variant.ID
                    };

                    // Check if cooling or heating system connected
                    try
                    {
                        // If the cooling read throws, the heating read is skipped as well, and
                        // both powers keep their defaults.
                        climateBeamInstance.CoolingPower = magiCom.GetPartAttribute<double>(handle, "/internal/part/cooling/p/w");
                        climateBeamInstance.HeatingPower = magiCom.GetPartAttribute<double>(handle, "/internal/part/heating/p/w");
                    }
                    catch (Exception)
                    {
                        // This attribute is not set thus the beam is connected to 2 pipe system
                    }                    

                    // Each package part's system is matched against the cooling and heating
                    // systems with the same temperature rule UpdateDevice uses: Temp1 above Temp2
                    // sets HeatingSystem, below sets CoolingSystem, and equal sets neither.
                    foreach (String partHandle in magiCom.GetPackagePartList(climateBeamInstance.Id))
                    {
                        var systems = magiCom.GetCoolingAndHeatingSystems();
                        string systemId = magiCom.GetPartAttribute<string>(partHandle, "/part/system/id");
                        var sys = systems.Find(system => system.ID == systemId);
                        if (sys != null && sys.SystemTypeID == MagiDefines.EWA_SystemType.EWST_HEATINGANDCOOLINGSYSTEM)
                        {
                            if (sys?.Temp1 > sys?.Temp2)
                            {
                                climateBeamInstance.HeatingSystem = sys;
                            }
                            else if (sys?.Temp1 < sys?.Temp2)
                            {
                                climateBeamInstance.CoolingSystem = sys;
                            }
                        }
                    }
                    productInstance = climateBeamInstance;
                    break;
                }
            }

            // The shared attributes are read only for recognised classes, straight from the
            // device's handle.
            if (productInstance != null)
            {
                productInstance.Position = magiCom.GetPartAttribute<Point3D>(handle, "/part/position/wcs");
                productInstance.Direction = magiCom.GetPartAttribute<Point3D>(handle, "/part/direction/wcs");
                productInstance.Normal = magiCom.GetPartAttribute<Point3D>(handle, "/part/normal/wcs");
                // If reading the airflow throws, the pressure drop is skipped too, and both keep
                // their defaults.
                try
                {
                    productInstance.AirFlow = magiCom.GetPartAttribute<double>(handle, "/part/qv_sizingflow/ls");
                    productInstance.PressureDrop = magiCom.GetPartAttribute<double>(handle, "/part/dptot_sizingflow/pa");
                }
                catch (Exception)
                {
                    // This attribute is not set thus the airflow is read from linked variant
                }
                productInstance.Sound = magiCom.GetPartAttribute<string>(handle, "/Part/Sound/Incoming/dB");
                productInstance.SystemId = magiCom.GetPartAttribute<string>(handle, "/part/system/id");
                productInstance.UserCode = magiCom.GetPartAttribute<string>(handle, "/part/usercode");
            }

            return productInstance;
        }

        /// <summary>
        /// Filters sub parts out from the given handles.
        /// </summary>
        /// <param name="productHandles">List of handles of items in selection area.</param>
        /// <returns>Filtered list of handles.</returns>
        private List<string> FilterOutSubPartHandles(List<string> productHandles)
        {
            // Collects the package parts of every handle in the list; handles with no parts add
            // nothing.
            var subPartHandles = new List<string>();
            foreach (var handle in productHandles)
            {
                var partHandles = magiCom.GetPackagePartList(handle);
                foreach (var partHandle in partHandles)
                {
                    subPartHandles.Add(partHandle);
                }
            }

            // Removes each collected part from the input list itself, which is then returned: for
            // [A, P1, P2], where A contains P1 and P2, the result is [A].
            subPartHandles.ForEach(handle => productHandles.Remove(handle));

            return productHandles;
        }
    }
}
