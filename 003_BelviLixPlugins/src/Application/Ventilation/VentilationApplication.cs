using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.AutoCAD.Utils;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.Utils;
using log4net;
using log4net.Config;

namespace BelviLix.Plugins.Application.Ventilation
{
    /// <summary>
    /// The ventilation jobs of the plug-in: inserting products, editing and viewing the products of a room and viewing
    /// a product. The work on the drawing is done by the platform's <see cref="VentilationService"/> and
    /// <see cref="SpaceService"/>, which the platform class derived from this one creates.
    /// </summary>
    public class VentilationApplication
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(VentilationApplication));

        private readonly string mPluginName;

        /// <summary>
        /// Initializes a new instance of the <see cref="VentilationApplication"/> class and sets up logging.
        /// </summary>
        /// <param name="pluginName">Name of the plug-in, shown in window titles.</param>
        /// <param name="loggingConfigurationFile">log4net configuration file; logging stays off if it does not exist.</param>
        public VentilationApplication(string pluginName, string loggingConfigurationFile)
        {
            mPluginName = pluginName;
            if (File.Exists(loggingConfigurationFile))
            {
                XmlConfigurator.Configure(new FileInfo(loggingConfigurationFile));
            }
        }

        /// <summary>
        /// Gets or sets the service inserting and reading products.
        /// </summary>
        public VentilationService VentilationService { get; set; }

        /// <summary>
        /// Gets or sets the service selecting rooms and handling their products.
        /// </summary>
        public SpaceService SpaceService { get; set; }

        /// <summary>
        /// Gets the customer specific data.
        /// </summary>
        public CustomerData CustomerData => CustomerData.CustomerSpecificData;

        /// <summary>
        /// Inserts the product of a product file the user names: an air device, a silencer or a device package.
        /// Dampers placed through the insert view take the air flow of the duct the user selects.
        /// </summary>
        /// <param name="pluginVersion">Plug-in version.</param>
        /// <param name="showInsertView">If the insert view is shown or the device is inserted from the command line.</param>
        /// <param name="settings">Platform settings.</param>
        public virtual void CommandInsert(Version pluginVersion, bool showInsertView = false, PlatformSettings settings = null)
        {
            string fileName = PromptProductFile();
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            try
            {
                string xml = File.ReadAllText(fileName);
                AirDevice device = xml.DeserializeToProduct();
                if (device == null)
                {
                    VentilationService.InsertAirDevicePackage(XmlSerializeUtils.DeserializeObject<AirDevicePackage>(xml), CustomerData);
                }
                else if (device is Silencer silencer)
                {
                    VentilationService.InsertSilencer(silencer);
                }
                else
                {
                    if (showInsertView && (device is FlowDamper || device is FireDamper))
                    {
                        ReadDuctAirFlow(device);
                    }

                    VentilationService.InsertAirDevice(device, showInsertView, settings);
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                ShowError(e.Message, pluginVersion);
            }
        }

        /// <summary>
        /// Lets the user select a room and change its products: add, update, replace and delete them; the user picks
        /// the place of each added product. The room's settings are saved with each of its products.
        /// </summary>
        /// <param name="pluginVersion">Plug-in version.</param>
        /// <param name="selType">Room selection type.</param>
        /// <param name="roomHeight">Height of the room.</param>
        /// <param name="viewConfig">Configuration of the products view.</param>
        /// <param name="systemsSelectionAllowanceFunc">Gives, for the products of the room, the values of the systems
        /// selection: whether the selection view is shown and the ids of the default systems. No systems are selected if null.</param>
        /// <param name="settings">Platform settings.</param>
        public virtual void EditRoom(Version pluginVersion, RoomSelectionType selType = RoomSelectionType.ByPick, double roomHeight = 0, InsertProductsViewConfig viewConfig = null, Func<List<ProductInstance>, object[]> systemsSelectionAllowanceFunc = null, PlatformSettings settings = null)
        {
            SpaceProject project = SelectRoom(selType, roomHeight);
            if (project == null)
            {
                return;
            }

            Space space = project.SpaceList[0];
            List<BelviLixProjectSystem> selectedSystems = null;
            if (systemsSelectionAllowanceFunc != null)
            {
                selectedSystems = VentilationSystemsSelection(systemsSelectionAllowanceFunc(space.ProductInstances));
                if (selectedSystems == null)
                {
                    return;
                }
            }

            if (!SpaceService.ShowInsertProductsView(project, viewConfig, selectedSystems, settings))
            {
                return;
            }

            foreach (ProductInstance instance in space.ProductInstances.ToList())
            {
                AirDevice device = project.AirDevices.Find(airDevice => airDevice.ID == instance.FamilyId);
                if (string.IsNullOrEmpty(instance.Id))
                {
                    if (!instance.Deleted && PickPosition((AirDeviceInstance)instance))
                    {
                        SpaceService.PlaceAirDevice(space, device, instance, VentilationService);
                    }
                }
                else if (instance.Deleted)
                {
                    SpaceService.DeleteDevice(space, instance);
                }
                else if (instance.Operation == ProductInstance.OperationType.REPLACE)
                {
                    SpaceService.ReplaceDevice(space, instance, instance, device, VentilationService);
                }
                else if (instance.Operation == ProductInstance.OperationType.UPDATE && instance is AirDeviceInstance deviceInstance)
                {
                    SpaceService.UpdateDevice(deviceInstance, deviceInstance, device, VentilationService, space);
                }
                else
                {
                    XDataUtils.SetXrecord(instance.Id, CustomerData.XRecordApplicationName, CustomerData.XRecordVariableName + "_roomSettings", XmlSerializeUtils.SerializeObject(space.RoomSettings));
                }
            }
        }

        /// <summary>
        /// Shows the air flows and pressure drops of the products of the room the user selects, with the supply and
        /// extract totals.
        /// </summary>
        /// <param name="pluginVersion">Plug-in version.</param>
        /// <param name="selType">Room selection type.</param>
        /// <param name="settings">Platform settings.</param>
        /// <param name="roomHeight">Height of the room.</param>
        public virtual void ViewRoomAirDistribution(Version pluginVersion, RoomSelectionType selType, PlatformSettings settings, double roomHeight)
        {
            ShowRoom(new InsertProductsViewConfig { Title = mPluginName + " - Room air distribution", ReadOnly = true, ShowRoomSettings = false }, selType, settings, roomHeight);
        }

        /// <summary>
        /// Shows the products and settings of the room the user selects.
        /// </summary>
        /// <param name="pluginVersion">Plug-in version.</param>
        /// <param name="selType">Room selection type.</param>
        /// <param name="settings">Platform settings.</param>
        /// <param name="roomHeight">Height of the room.</param>
        public virtual void ViewRoom(Version pluginVersion, RoomSelectionType selType, PlatformSettings settings, double roomHeight)
        {
            ShowRoom(new InsertProductsViewConfig { Title = mPluginName + " - Room", ReadOnly = true, ShowAirFlows = false }, selType, settings, roomHeight);
        }

        /// <summary>
        /// Shows the sound of each product of the room the user selects.
        /// </summary>
        /// <param name="pluginVersion">Plug-in version.</param>
        /// <param name="selType">Room selection type.</param>
        /// <param name="settings">Platform settings.</param>
        /// <param name="roomHeight">Height of the room.</param>
        public virtual void ViewRoomSound(Version pluginVersion, RoomSelectionType selType, PlatformSettings settings, double roomHeight)
        {
            ShowRoom(new InsertProductsViewConfig { Title = mPluginName + " - Room sound", ReadOnly = true, ShowAirFlows = false, ShowRoomSettings = false, ShowSound = true }, selType, settings, roomHeight);
        }

        /// <summary>
        /// Shows the product the user selects.
        /// </summary>
        /// <param name="pluginVersion">Plug-in version.</param>
        /// <param name="settings">Platform settings.</param>
        public virtual void ViewProduct(Version pluginVersion, PlatformSettings settings)
        {
            AirDevice device = VentilationService.GetAirDevice();
            if (device != null)
            {
                SpaceProject project = new SpaceProject();
                project.AirDevices.Add(device);
                SpaceService.ShowInsertProductsView(project, new InsertProductsViewConfig { Title = mPluginName + " - Product", ReadOnly = true }, null, settings);
            }
        }

        /// <summary>
        /// Reads the room settings saved with the given products.
        /// </summary>
        /// <param name="idList">Ids of the products.</param>
        /// <returns>The settings the products agree on, or null when they cannot be read.</returns>
        public virtual RoomSettings GetRoomSettings(List<string> idList)
        {
            return null;
        }

        /// <summary>
        /// Gets the name of the CAD platform.
        /// </summary>
        /// <returns>Platform name.</returns>
        public virtual string GetPlatformName()
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets the version of the CAD platform.
        /// </summary>
        /// <returns>Platform version.</returns>
        public virtual string GetPlatformVersion()
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets the BelviLix version.
        /// </summary>
        /// <returns>Version as yyyymm00, 0 when unknown.</returns>
        public virtual int GetBelviLixVersion()
        {
            return 0;
        }

        /// <summary>
        /// Selects the systems of the project to be used.
        /// </summary>
        /// <param name="values">Whether the selection view is shown (bool), and the ids of the default systems (List of string).</param>
        /// <returns>The selected systems, or null if the user cancelled.</returns>
        public virtual List<BelviLixProjectSystem> VentilationSystemsSelection(object[] values)
        {
            return new List<BelviLixProjectSystem>();
        }

        private static string PromptProductFile()
        {
            Editor editor = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            PromptResult result = editor.GetString(new PromptStringOptions("\nProduct file: ") { AllowSpaces = true });
            return result.Status == PromptStatus.OK ? result.StringResult.Trim('"') : null;
        }

        private static bool PickPosition(AirDeviceInstance instance)
        {
            Editor editor = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            PromptPointResult result = editor.GetPoint(new PromptPointOptions($"\nPosition of {instance.UserCode}: "));
            if (result.Status == PromptStatus.OK)
            {
                Point3d point = result.Value.TransformBy(editor.CurrentUserCoordinateSystem);
                instance.Position = new Point3D(point.X, point.Y, instance.Position.Z);
            }

            return result.Status == PromptStatus.OK;
        }

        private void ReadDuctAirFlow(AirDevice device)
        {
            DuctData ductData = VentilationService.ReadDuctData(CustomerData.ApplicationName);
            if (ductData != null && ductData.AirFlow_ls > 0)
            {
                device.Variants.ForEach(variant => variant.AirFlow = ductData.AirFlow_ls);
            }
        }

        private SpaceProject SelectRoom(RoomSelectionType selType, double roomHeight)
        {
            SpaceProject project = SpaceService.SpaceSelection("Select room", true, selType, roomHeight);
            if (project == null || project.SpaceList.Count == 0)
            {
                return null;
            }

            Space space = project.SpaceList[0];
            space.RoomSettings = GetRoomSettings(space.ProductInstances.Select(instance => instance.Id).ToList()) ?? space.RoomSettings;
            return project;
        }

        private void ShowRoom(InsertProductsViewConfig viewConfig, RoomSelectionType selType, PlatformSettings settings, double roomHeight)
        {
            SpaceProject project = SelectRoom(selType, roomHeight);
            if (project != null)
            {
                SpaceService.ShowInsertProductsView(project, viewConfig, null, settings);
            }
        }

        private void ShowError(string message, Version pluginVersion)
        {
            MessageBox.Show(message, $"{mPluginName} {pluginVersion}", MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }
}
