/*
 * The plug-in's start: AutoCAD creates this class when it loads the assembly, and runs its commands.
 * Initialize sets up the ribbon; each command hands its job to a ventilation application created
 * for it, or to BelviLixMgr and the AHU classes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Xml;
using System.Xml.Linq;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using BelviLix.Plugins.Application.Ventilation;
using BelviLix.Plugins.AutoCAD.AHU;
using BelviLix.Plugins.AutoCAD.UI.ViewModels;
using BelviLix.Plugins.AutoCAD.UI.Views;
using BelviLix.Plugins.AutoCAD.Ventilation;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Models.Device;
using BelviLix.Plugins.Models.Spaces;

[assembly: ExtensionApplication(typeof(BelviLix.Plugins.AutoCAD.UI.PluginApplication))]
[assembly: CommandClass(typeof(BelviLix.Plugins.AutoCAD.UI.PluginApplication))]

namespace BelviLix.Plugins.AutoCAD.UI
{
    using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

    /// <summary>
    /// The plug-in's entry: creates the application and runs one command per job.
    /// </summary>
    public class PluginApplication : IExtensionApplication
    {
        private static string PluginFolder => Path.GetDirectoryName(typeof(PluginApplication).Assembly.Location);

        private static Version PluginVersion => typeof(PluginApplication).Assembly.GetName().Version;

        private static CustomerData CustomerData => CustomerData.CustomerSpecificData;

        /// <summary>
        /// Gets a new ventilation application with its services and connection module, so that each ventilation
        /// command works on the BelviLix connection of the time it runs.
        /// </summary>
        private static VentilationACADApplication VentilationApplication
        {
            get
            {
                var application = new VentilationACADApplication(CustomerData.ApplicationName, Path.Combine(PluginFolder, "BelviLix.log4net.config"));
                ((VentilationACADService)application.VentilationService).ConnectionModule = new VentilationConnectionModule(Path.Combine(PluginFolder, "ProductCloud.txt"));
                return application;
            }
        }

        /// <summary>
        /// Creates the ribbon panel.
        /// </summary>
        public void Initialize()
        {
            VentilationACADApplication.CreateRibbonPanel(new List<RibbonCommandData>
            {
                Button("BLXINSERT", "Insert product", "Inserts the product of a product file."),
                Button("BLXINSERTVIEW", "Insert product with view", "Inserts the product of a product file through the insert view."),
                Button("BLXEDITROOM", "Edit room", "Edits the products of a room picked as a rectangle."),
                Button("BLXEDITROOMPOLYGON", "Edit polygon room", "Edits the products of a room picked as a polygon."),
                Button("BLXVIEWROOM", "View room", "Shows the products of a room."),
                Button("BLXVIEWROOMAIR", "Room air distribution", "Shows the air distribution of a room."),
                Button("BLXVIEWROOMSOUND", "Room sound", "Shows the sound of a room."),
                Button("BLXVIEWPRODUCT", "View product", "Shows a product of the drawing."),
                Button("BLXAHUINSTALL", "Install AHU", "Installs a unit or component from the configurator's file."),
                Button("BLXAHUEDIT", "Edit AHU", "Updates a unit of the drawing from the configurator's file."),
                Button("BLXAHUMOVE", "Move AHU", "Moves a unit."),
                Button("BLXAHUREMOVE", "Remove AHU", "Removes a unit."),
                Button("BLXAHUAIRFLOWS", "AHU air flows", "Takes air flows and pressure drops from the ducts into a unit."),
                Button("BLXAHUAIRFLOWSBENDS", "AHU air flows with bends", "Takes air flows and pressure drops from the ducts and bends into a unit."),
                Button("BLXDUCTDATA", "Duct data", "Takes the data of a duct or bend into a device."),
            });
        }

        public void Terminate()
        {
        }

        [CommandMethod("BLXINSERT")]
        public static void Insert() => VentilationApplication.CommandInsert(PluginVersion);

        [CommandMethod("BLXINSERTVIEW")]
        public static void InsertWithView() => VentilationApplication.CommandInsert(PluginVersion, true);

        [CommandMethod("BLXEDITROOM")]
        public static void EditRoom() => RunRoomCommand(height => VentilationApplication.EditRoom(PluginVersion, RoomSelectionType.RECTANGULARAREASELECT, height, null, SystemsSelectionValues));

        [CommandMethod("BLXEDITROOMPOLYGON")]
        public static void EditPolygonRoom() => RunRoomCommand(height => VentilationApplication.EditRoom(PluginVersion, RoomSelectionType.POLYGONSELECT, height, null, SystemsSelectionValues));

        [CommandMethod("BLXVIEWROOM")]
        public static void ViewRoom() => RunRoomCommand(height => VentilationApplication.ViewRoom(PluginVersion, RoomSelectionType.RECTANGULARAREASELECT, null, height));

        [CommandMethod("BLXVIEWROOMAIR")]
        public static void ViewRoomAirDistribution() => RunRoomCommand(height => VentilationApplication.ViewRoomAirDistribution(PluginVersion, RoomSelectionType.RECTANGULARAREASELECT, null, height));

        [CommandMethod("BLXVIEWROOMSOUND")]
        public static void ViewRoomSound() => RunRoomCommand(height => VentilationApplication.ViewRoomSound(PluginVersion, RoomSelectionType.RECTANGULARAREASELECT, null, height));

        [CommandMethod("BLXVIEWPRODUCT")]
        public static void ViewProduct() => VentilationApplication.ViewProduct(PluginVersion, null);

        /// <summary>
        /// Installs the unit or component of the file the AHU configurator wrote.
        /// </summary>
        [CommandMethod("BLXAHUINSTALL")]
        public static void InstallAhu() => Run(() =>
        {
            BaseBelviLixAhu ahu = ReadConfiguratorAhu();
            if (ahu != null && ShowInstaller(ahu, InstallViewMode.Install) && !ahu.Install())
            {
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nThe unit was not installed.");
            }
        });

        /// <summary>
        /// Updates a unit of the drawing from the file the AHU configurator wrote: in place for the same product,
        /// else by replacing it; a related unit is linked to the result.
        /// </summary>
        [CommandMethod("BLXAHUEDIT")]
        public static void EditAhu() => Run(() =>
        {
            List<BaseBelviLixAhu> selected = BelviLixMgr.SelectBelviLixAhuOrComponent("Select the unit to edit", false, CustomerData);
            BaseBelviLixAhu ahu = selected.LastOrDefault();
            BaseBelviLixAhu newAhu = ahu == null ? null : ReadConfiguratorAhu();
            newAhu?.UpdateStaticData(ahu);
            if (newAhu == null || !ShowInstaller(newAhu, InstallViewMode.Update))
            {
                return;
            }

            if (newAhu.ProductCode == ahu.ProductCode)
            {
                ahu.UpdateData(newAhu);
            }
            else if (!ahu.Replace(newAhu))
            {
                return;
            }

            if (selected.Count > 1)
            {
                newAhu.SetRelatedAhuId(selected[0]);
                selected[0].SetRelatedAhuId(newAhu);
            }
        });

        [CommandMethod("BLXAHUMOVE")]
        public static void MoveAhu() => Run(() => BelviLixMgr.SelectBelviLixAhuOrComponent("Select the unit to move", false, CustomerData).LastOrDefault()?.Move(true, false));

        /// <summary>
        /// Removes a unit with its duct components, or a component.
        /// </summary>
        [CommandMethod("BLXAHUREMOVE")]
        public static void RemoveAhu() => Run(() =>
        {
            BaseBelviLixAhu ahu = BelviLixMgr.SelectBelviLixAhuOrComponent("Select the unit to remove", false, CustomerData).LastOrDefault();
            (ahu as BelviLixAhu)?.RemoveChildren();
            ahu?.Remove();
        });

        [CommandMethod("BLXAHUAIRFLOWS")]
        public static void GetAhuAirFlows() => Run(() =>
        {
            BaseBelviLixAhu ahu = BelviLixMgr.SelectBelviLixAhuOrComponent("Select the unit", true, CustomerData).LastOrDefault();
            if (ahu != null && BelviLixMgr.GetAirFlowsAndPressureDrops("Select the ducts", ahu, CustomerData, false))
            {
                ahu.SaveAhu();
            }
        });

        [CommandMethod("BLXAHUAIRFLOWSBENDS")]
        public static void GetAhuAirFlowsIncludeBends() => Run(() =>
        {
            BaseBelviLixAhu ahu = BelviLixMgr.SelectBelviLixAhuOrComponent("Select the unit", true, CustomerData).LastOrDefault();
            if (ahu != null)
            {
                BelviLixMgr.GetAirFlowsAndPressuresFromDuctsIncludeBends("Select the ducts and bends", ahu, CustomerData, false);
                ahu.SaveAhu();
            }
        });

        /// <summary>
        /// Takes the data of the duct or bend the user selects into a device, and lists it on the command line.
        /// </summary>
        [CommandMethod("BLXDUCTDATA")]
        public static void GetDuctData() => Run(() =>
        {
            PluginDevice device = new PluginDevice();
            BelviLixMgr.GetDataFromDuctOrBend("Select a duct or bend", device, CustomerData, false);
            foreach (KeyValuePair<string, string> property in device.Properties)
            {
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"\n{property.Key}: {property.Value}");
            }
        });

        private static RibbonCommandData Button(string command, string text, string tooltip)
        {
            return new RibbonCommandData(command, text, tooltip, tooltip, null, null, null);
        }

        private static void Run(Action job)
        {
            try
            {
                job();
            }
            catch (System.Exception e)
            {
                ErrorHandler.ShowErrorMessage(e, CustomerData.GetApplicationNameVersion());
            }
        }

        /// <summary>
        /// Asks for the room's height and runs the room command with it; Esc ends the command.
        /// </summary>
        private static void RunRoomCommand(Action<double> command)
        {
            PromptDoubleResult result = Application.DocumentManager.MdiActiveDocument.Editor.GetDistance(new PromptDistanceOptions("\nRoom height: "));
            if (result.Status == PromptStatus.OK)
            {
                command(result.Value);
            }
        }

        /// <summary>
        /// Gives the systems selection of a room edit: the selection view is shown, with the systems of the room's
        /// products as the defaults.
        /// </summary>
        private static object[] SystemsSelectionValues(List<ProductInstance> products)
        {
            return new object[] { true, products.SelectMany(product => new[] { product.SystemId, (product as ClimateBeamInstance)?.CoolingSystem?.ID, (product as ClimateBeamInstance)?.HeatingSystem?.ID }).ToList() };
        }

        /// <summary>
        /// Reads the unit or component of the file the user names into the plug-in's classes, whatever type hints the file
        /// carries: the connections become BelviLixAhuConnection, the children in Childs BelviLixAhuComponent.
        /// </summary>
        /// <returns>The unit, or null if the user named no file.</returns>
        private static BaseBelviLixAhu ReadConfiguratorAhu()
        {
            PromptResult result = Application.DocumentManager.MdiActiveDocument.Editor.GetString(new PromptStringOptions("\nAHU configurator file: ") { AllowSpaces = true });
            if (result.Status != PromptStatus.OK)
            {
                return null;
            }

            XElement json = XElement.Load(JsonReaderWriterFactory.CreateJsonReader(File.ReadAllBytes(result.StringResult.Trim('"')), XmlDictionaryReaderQuotas.Max));
            json.DescendantsAndSelf().Attributes("__type").Remove();
            foreach (XElement item in json.Descendants("item").Where(item => item.Parent.Name == "Connections" || item.Parent.Name == "Childs"))
            {
                item.SetAttributeValue("__type", (item.Parent.Name == "Childs" ? nameof(BelviLixAhuComponent) : nameof(BelviLixAhuConnection)) + ":#" + typeof(BelviLixAhu).Namespace);
            }

            Type type = (bool?)json.Element("IsComponent") == true ? typeof(BelviLixAhuComponent) : typeof(BelviLixAhu);
            return (BaseBelviLixAhu)new DataContractJsonSerializer(type).ReadObject(json.CreateReader());
        }

        /// <summary>
        /// Shows the installer window for the unit.
        /// </summary>
        /// <returns>True if the user accepted.</returns>
        private static bool ShowInstaller(BaseBelviLixAhu ahu, InstallViewMode mode)
        {
            AhuProject project = new AhuProject();
            project.Ahus.Add(ahu);
            AutoCADInstallViewModel viewModel = new AutoCADInstallViewModel(CustomerData, BelviLixMgr.GetBelviLixSystems(), project, mode);
            try
            {
                return new AutoCADInstallView(viewModel).ShowDialog() == true;
            }
            finally
            {
                viewModel.Dispose();
            }
        }
    }
}
