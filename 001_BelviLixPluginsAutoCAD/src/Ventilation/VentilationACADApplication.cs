/*
 * Wraps the shared ventilation application for AutoCAD and makes every room, product and insert
 * command depend on a BelviLix project of a minimum version being loaded. Each overridden command
 * asks the MagiCOM utility singleton whether BelviLix is loaded, then either runs the base
 * implementation or shows an error box. Room settings are read back from per-object xrecords and
 * merged by the RoomSettings validator. Ventilation, cooling and heating systems come from the
 * BelviLix project through MagiCOM and are picked either by dialog or by matching stored IDs.
 */
using Autodesk.AutoCAD.EditorInput;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Application.Ventilation;
using BelviLix.Plugins.Application.Views;
using BelviLix.Plugins.AutoCAD.Spaces;
using BelviLix.Plugins.AutoCAD.Utils;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.MagiCOM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BelviLix.Plugins.AutoCAD.Ventilation
{
    public class VentilationACADApplication : VentilationApplication
    {
        /// <summary>
        /// Shared by all instances; each CreateRibbonPanel call replaces the ribbon application
        /// held here.
        /// </summary>
        static RibbonApplication ribbonApplication;

        public VentilationACADApplication(string pluginName, string loggingConfigurationFile)
            : base(pluginName, loggingConfigurationFile)
        {
            // VentilationService must be assigned first, because the space service is built from
            // it through a cast to the AutoCAD service type.
            VentilationService = new VentilationACADService();
            SpaceService = new SpaceACADService(VentilationService as VentilationACADService);
        }

        public static void CreateRibbonPanel(List<RibbonCommandData> commandDataList)
        {
            ribbonApplication = new RibbonApplication(CustomerData.CustomerSpecificData.Customer, commandDataList);
        }
		
		public override void CommandInsert(Version pluginVersion, bool showInsertView = false, PlatformSettings settings = null)
        {
            // Gate used by every command override below: the base command runs only if BelviLix
            // meets the minimum version; otherwise the user gets a message and nothing else
            // happens.
            if (BelviLixLoaded())
            {
                base.CommandInsert(pluginVersion, showInsertView, settings);
            }
            else
            {
                BelviLixNotLoaded();
            }
        }

        public override void EditRoom(Version pluginVersion, RoomSelectionType selType = RoomSelectionType.ByPick, double roomHeight = 0, InsertProductsViewConfig viewConfig = null, Func<List<ProductInstance>, Object[]> systemsSelectionAllowanceFunc = null, PlatformSettings settings = null)
        {
            if (BelviLixLoaded())
            {
                base.EditRoom(pluginVersion, selType, roomHeight, viewConfig, systemsSelectionAllowanceFunc, settings);
            }
            else
            {
                BelviLixNotLoaded();
            }
        }

        public override void ViewRoomAirDistribution(Version pluginVersion, RoomSelectionType selType, PlatformSettings settings, double roomHeight)
        {
            if (BelviLixLoaded())
            {
                base.ViewRoomAirDistribution(pluginVersion, selType, settings, roomHeight);
            }
            else
            {
                BelviLixNotLoaded();
            }
        }

        public override void ViewRoom(Version pluginVersion, RoomSelectionType selType, PlatformSettings settings, double roomHeight)
        {
            if (BelviLixLoaded())
            {
                base.ViewRoom(pluginVersion, selType, settings, roomHeight);
            }
            else
            {
                BelviLixNotLoaded();
            }
        }

        public override void ViewRoomSound(Version pluginVersion, RoomSelectionType selType, PlatformSettings settings, double roomHeight)
        {
            if (BelviLixLoaded())
            {
                base.ViewRoomSound(pluginVersion, selType, settings, roomHeight);
            }
            else
            {
                BelviLixNotLoaded();
            }
        }

        public override void ViewProduct(Version pluginVersion, PlatformSettings settings)
        {
            if (BelviLixLoaded())
            {
                base.ViewProduct(pluginVersion, settings);
            }
            else
            {
                BelviLixNotLoaded();
            }
        }
		
		public override RoomSettings GetRoomSettings(List<string> idList)
        {
            // The list stays aligned with idList, holding null for each id that has no stored
            // xrecord, before validation merges the entries. Any failure, such as a bad id or
            // malformed XML, makes the whole call return null.
            try
            {
                var roomSettingsList = new List<RoomSettings>();
                foreach (string id in idList)
                {
                    // The record name is the customer variable name plus "_roomSettings", under
                    // the customer's xrecord application name.
                    var xRecord = XDataUtils.GetXrecord(id, CustomerData.XRecordApplicationName, CustomerData.XRecordVariableName + "_roomSettings");
                    roomSettingsList.Add(string.IsNullOrEmpty(xRecord) ? null : XmlSerializeUtils.DeserializeObject<RoomSettings>(xRecord));
                }
                return new RoomSettings().Validate(roomSettingsList);
            }
            catch
            {
                return null;
            }
        }

        public override string GetPlatformName()
        {
            return "AutoCAD";
        }

        public override string GetPlatformVersion()
        {
            // Gives only major and minor, so an application version of 24.1 becomes "24.1".
            return Autodesk.AutoCAD.ApplicationServices.Core.Application.Version.Major.ToString() + "."
                + Autodesk.AutoCAD.ApplicationServices.Core.Application.Version.Minor.ToString();
        }

        public override int GetBelviLixVersion()
        {
            return MagiComUtils.GetMagiComUtilsInstance().GetVersion();
        }

        public override List<BelviLixProjectSystem> VentilationSystemsSelection(object[] values)
        {
            // values must hold a bool at index 0, or the cast throws; index 1 becomes null unless
            // it is a List<string>.
            var showSystemsSelectionView = (bool)values[0];
            var defaultIds = values[1] as List<string>;
            var returnedSystems = new List<BelviLixProjectSystem>();

            MagiComUtils MagiCOM = MagiComUtils.GetMagiComUtilsInstance();

            //Get systems from BelviLix project
            var listOfAvailableSystems = new List<BelviLixProjectSystem>();
            // Ductwork systems come first, then cooling and heating systems, and this order
            // carries into the non-dialog result.
            listOfAvailableSystems.AddRange(MagiCOM.GetSystems("ductwork"));
            listOfAvailableSystems.AddRange(MagiCOM.GetCoolingAndHeatingSystems());

            if (showSystemsSelectionView)
            {
                var viewModel = new VentilationSystemsSelectionViewModel(GetPlatformName(), defaultIds, listOfAvailableSystems);
                var view = new VentilationSystemsSelectionView(viewModel);

                // A cancelled dialog returns null, which is distinct from the empty list returned
                // when no defaults exist.
                if (view.ShowDialog() == false)
                {
                    return null;
                }

                // The order is fixed: supply, extract, heating, cooling, taken from whatever the
                // view model holds after the dialog closes.
                returnedSystems = new List<BelviLixProjectSystem>
                {
                    viewModel.SelectedVentilationSupplySystem,
                    viewModel.SelectedVentilationExtractSystem,
                    viewModel.SelectedHeatingSupplySystem,
                    viewModel.SelectedCoolingSupplySystem
                };
            }
            else
            {
                // Without default ids, nothing can be matched, so an empty list is returned.
                if (defaultIds == null)
                {
                    return returnedSystems;
                }
                // Results follow the order of the available systems, not of defaultIds. A system
                // is added once for each id that equals its ID, so a repeated id in defaultIds
                // adds that system twice.
                foreach (BelviLixProjectSystem system in listOfAvailableSystems)
                {
                    returnedSystems.AddRange(
                        defaultIds.Where(defaultId => system.ID.Equals(defaultId))
                            .Select(defaultId => system));
                }
            }

            return returnedSystems;
        }

        #region private methods

        private bool BelviLixLoaded()
        {
            // Passes the integer form of the minimum version to MagiCOM, which decides whether the
            // loaded project qualifies.
            return MagiComUtils.GetMagiComUtilsInstance().IsBelviLixLoaded(new BelviLixVersion().Version);
        }

        private void BelviLixNotLoaded()
        {
            // The message shows the minimum version through BelviLixVersion.ToString, and the
            // title uses the customer name.
            MessageBox.Show($"BelviLix project version {new BelviLixVersion()}{Environment.NewLine}or later is required for this operation.", $"{CustomerData.Customer} operation", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        private List<BelviLixProjectSystem> GetBelviLixSystemsWithName(string systemName)
        {
            // Passes the system name straight to MagiCOM, the same call used above with
            // "ductwork".
            return MagiComUtils.GetMagiComUtilsInstance().GetSystems(systemName);
        }

        private class BelviLixVersion
        {
            /// <summary>
            /// Encoded as four year digits, two minor digits and two trailing digits.
            /// </summary>
            private const int IntVersion = 20151100; // 2015.11

            public int Version { get; private set; } = IntVersion;

            public override string ToString()
            {
                var version = IntVersion.ToString();
                // Keeps the first four digits, adds a dot, then the next two, so the last two
                // digits of the encoded version never appear in the text.
                return version.Substring(0, 4) + "." + version.Substring(4, 2);
            }
        }
        
        #endregion
    }
}
