using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Media.Media3D;
using BelviLix.Plugins.MagiCOM;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Models.Ventilation;

namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// View model of the products view: the products to insert, with the variant, user code, system and air flow
    /// chosen by the user, and the products placed in a room.
    /// </summary>
    public class InsertProductsViewModel : INotifyPropertyChanged
    {
        private readonly List<BelviLixProjectSystem> mSelectedSystems;
        private readonly Space mSpace;
        private AirDevice mSelectedDevice;

        /// <summary>
        /// Initializes a new instance of the <see cref="InsertProductsViewModel"/> class for inserting products.
        /// </summary>
        /// <param name="devices">Products to choose from.</param>
        /// <param name="ventSystems">Ventilation systems of the project.</param>
        /// <param name="coolHeatSystems">Cooling and heating systems of the project.</param>
        /// <param name="showSystemSelection">If the user chooses the systems of the product.</param>
        /// <param name="selectedSystems">Systems given to the products, or null; a product keeps its own system where none of its kind is selected.</param>
        /// <param name="settings">Platform settings.</param>
        public InsertProductsViewModel(List<AirDevice> devices, List<BelviLixProjectSystem> ventSystems, List<BelviLixProjectSystem> coolHeatSystems, bool showSystemSelection, List<BelviLixProjectSystem> selectedSystems = null, PlatformSettings settings = null)
        {
            Title = "Insert product";
            Devices = devices;
            VentilationSystems = ventSystems;
            CoolingAndHeatingSystems = coolHeatSystems;
            ShowSystemSelection = showSystemSelection;
            mSelectedSystems = selectedSystems?.Where(system => system != null).ToList() ?? new List<BelviLixProjectSystem>();

            foreach (AirDevice device in devices)
            {
                if (device.GetSelectedVariant() == null)
                {
                    device.SetSelectedVariantWithIndex(0);
                }

                foreach (AirDeviceVariant variant in device.Variants)
                {
                    variant.SystemId = DefaultAirSystemId(device.Class) ?? variant.SystemId;
                    if (variant is ClimateBeamVariant beamVariant)
                    {
                        beamVariant.CoolingSystem = DefaultPipeSystem(PipeSystemType.PipeSystemType_Cooling) ?? beamVariant.CoolingSystem;
                        beamVariant.HeatingSystem = DefaultPipeSystem(PipeSystemType.PipeSystemType_Heating) ?? beamVariant.HeatingSystem;
                    }
                }
            }

            Rows = new ObservableCollection<ProductRow>();
            SelectedDevice = devices.FirstOrDefault();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InsertProductsViewModel"/> class for the products of a room.
        /// </summary>
        /// <param name="project">Space project; its first room is shown.</param>
        /// <param name="ventSystems">Ventilation systems of the project.</param>
        /// <param name="coolHeatSystems">Cooling and heating systems of the project.</param>
        /// <param name="viewConfig">View configuration, or null.</param>
        /// <param name="selectedSystems">Systems given to added products, or null.</param>
        /// <param name="settings">Platform settings.</param>
        public InsertProductsViewModel(SpaceProject project, List<BelviLixProjectSystem> ventSystems, List<BelviLixProjectSystem> coolHeatSystems, InsertProductsViewConfig viewConfig, List<BelviLixProjectSystem> selectedSystems, PlatformSettings settings)
            : this(project.AirDevices, ventSystems, coolHeatSystems, viewConfig?.ReadOnly != true, selectedSystems, settings)
        {
            Title = viewConfig?.Title ?? "Room";
            IsEditable = viewConfig?.ReadOnly != true;
            ViewConfig = viewConfig ?? ViewConfig;
            mSpace = project.SpaceList.FirstOrDefault();
            if (mSpace != null)
            {
                RoomSettings = mSpace.RoomSettings.Settings;
                foreach (ProductInstance instance in mSpace.ProductInstances)
                {
                    AddRow(instance);
                }
            }
        }

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the window title.
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// Gets a value indicating whether the user may change the products.
        /// </summary>
        public bool IsEditable { get; } = true;

        /// <summary>
        /// Gets what the view shows of the products and the room.
        /// </summary>
        public InsertProductsViewConfig ViewConfig { get; } = new InsertProductsViewConfig();

        /// <summary>
        /// Gets a value indicating whether the user chooses the systems of the product.
        /// </summary>
        public bool ShowSystemSelection { get; }

        /// <summary>
        /// Gets a value indicating whether products can be added to a room.
        /// </summary>
        public bool CanAddProducts => mSpace != null && IsEditable;

        /// <summary>
        /// Gets the products to choose from.
        /// </summary>
        public List<AirDevice> Devices { get; }

        /// <summary>
        /// Gets the ventilation systems of the project.
        /// </summary>
        public List<BelviLixProjectSystem> VentilationSystems { get; }

        /// <summary>
        /// Gets the cooling and heating systems of the project.
        /// </summary>
        public List<BelviLixProjectSystem> CoolingAndHeatingSystems { get; }

        /// <summary>
        /// Gets or sets the chosen product.
        /// </summary>
        public AirDevice SelectedDevice
        {
            get => mSelectedDevice;
            set
            {
                mSelectedDevice = value;
                OnPropertyChanged(nameof(SelectedDevice));
                OnPropertyChanged(nameof(Variants));
                OnPropertyChanged(nameof(SelectedVariant));
                OnPropertyChanged(nameof(IsClimateBeam));
            }
        }

        /// <summary>
        /// Gets the variants of the chosen product.
        /// </summary>
        public List<AirDeviceVariant> Variants => mSelectedDevice?.Variants;

        /// <summary>
        /// Gets or sets the chosen variant of the chosen product.
        /// </summary>
        public AirDeviceVariant SelectedVariant
        {
            get => mSelectedDevice?.GetSelectedVariant();
            set
            {
                if (value != null)
                {
                    mSelectedDevice.SetSelectedVariantWithIndex(mSelectedDevice.Variants.IndexOf(value));
                    OnPropertyChanged(nameof(SelectedVariant));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the chosen product is a climate beam, which has cooling and heating systems.
        /// </summary>
        public bool IsClimateBeam => mSelectedDevice is ClimateBeam;

        /// <summary>
        /// Gets the products of the room.
        /// </summary>
        public ObservableCollection<ProductRow> Rows { get; }

        /// <summary>
        /// Gets the settings of the room.
        /// </summary>
        public List<RoomSettings.Setting> RoomSettings { get; }

        /// <summary>
        /// Gets the total supply and extract air flows of the room's products.
        /// </summary>
        public string AirFlowSummary
        {
            get
            {
                var rows = Rows.Where(row => !row.Deleted).ToList();
                return string.Format(
                    CultureInfo.CurrentCulture,
                    "Supply air {0:0.#} l/s, extract air {1:0.#} l/s",
                    rows.Where(row => SystemTypeOf(row.SystemId) == MagiDefines.EWA_SystemType.ST_Vent_Supply).Sum(row => row.AirFlow),
                    rows.Where(row => SystemTypeOf(row.SystemId) == MagiDefines.EWA_SystemType.ST_Vent_Extract).Sum(row => row.AirFlow));
            }
        }

        /// <summary>
        /// Adds the chosen variant of the chosen product to the room, at the variant's height; the user picks its place
        /// when the changes are applied.
        /// </summary>
        public void AddProduct()
        {
            AirDeviceVariant variant = SelectedVariant;
            if (!CanAddProducts || variant == null)
            {
                return;
            }

            AirDeviceInstance instance = new AirDeviceInstance();
            if (variant is ClimateBeamVariant beamVariant)
            {
                instance = new ClimateBeamInstance
                {
                    CoolingSystem = beamVariant.CoolingSystem,
                    CoolingPower = beamVariant.CoolingPower,
                    HeatingSystem = beamVariant.HeatingSystem,
                    HeatingPower = beamVariant.HeatingPower,
                };
            }

            instance.Position = new Point3D(0, 0, variant.Offset);
            instance.Direction = new Point3D(1, 0, 0);
            instance.Normal = new Point3D(0, 0, 1);
            instance.FamilyId = mSelectedDevice.ID;
            instance.VariantId = variant.ID;
            instance.UserCode = variant.UserCode;
            instance.SystemId = variant.SystemId;
            instance.AirFlow = variant.AirFlow;
            instance.Operation = ProductInstance.OperationType.INSERT;
            mSpace.ProductInstances.Add(instance);
            AddRow(instance);
        }

        private void AddRow(ProductInstance instance)
        {
            Rows.Add(new ProductRow(instance, Devices.Find(device => device.ID == instance.FamilyId), () => OnPropertyChanged(nameof(AirFlowSummary))));
            OnPropertyChanged(nameof(AirFlowSummary));
        }

        private string DefaultAirSystemId(string className)
        {
            MagiDefines.EWA_SystemType type =
                className == "dExtractType" ? MagiDefines.EWA_SystemType.ST_Vent_Extract
                : className == "dExhaustType" ? MagiDefines.EWA_SystemType.ST_Vent_Exhaust
                : className == "dOutdoorType" ? MagiDefines.EWA_SystemType.ST_Vent_Outdoor
                : MagiDefines.EWA_SystemType.ST_Vent_Supply;
            return mSelectedSystems.Find(system => system.SystemTypeID == type)?.ID;
        }

        private BelviLixProjectSystem DefaultPipeSystem(PipeSystemType type)
        {
            return mSelectedSystems.Find(system => system.PipeSystemType == type);
        }

        private MagiDefines.EWA_SystemType? SystemTypeOf(string systemId)
        {
            return VentilationSystems.Find(system => system.ID == systemId)?.SystemTypeID;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A product of the room as the user edits it. A changed variant or system marks the product for
        /// replacement, a changed air flow for update. Empty variant and system values are ignored.
        /// </summary>
        public class ProductRow
        {
            private readonly Action mChanged;

            /// <summary>
            /// Initializes a new instance of the <see cref="ProductRow"/> class.
            /// </summary>
            /// <param name="instance">Product of the room.</param>
            /// <param name="device">Product family of the instance, or null.</param>
            /// <param name="changed">Called after every change.</param>
            public ProductRow(ProductInstance instance, AirDevice device, Action changed)
            {
                Instance = instance;
                Device = device;
                mChanged = changed;
            }

            /// <summary>
            /// Gets the product instance.
            /// </summary>
            public ProductInstance Instance { get; }

            /// <summary>
            /// Gets the product family, or null.
            /// </summary>
            public AirDevice Device { get; }

            /// <summary>
            /// Gets the variants of the product family.
            /// </summary>
            public List<AirDeviceVariant> Variants => Device?.Variants;

            /// <summary>
            /// Gets or sets the variant key.
            /// </summary>
            public string VariantId
            {
                get => Instance.VariantId;
                set => Change(value != null && value != Instance.VariantId, () => Instance.VariantId = value, ProductInstance.OperationType.REPLACE);
            }

            /// <summary>
            /// Gets or sets the system id.
            /// </summary>
            public string SystemId
            {
                get => Instance.SystemId;
                set => Change(value != null && value != Instance.SystemId, () => Instance.SystemId = value, ProductInstance.OperationType.REPLACE);
            }

            /// <summary>
            /// Gets or sets the air flow (l/s).
            /// </summary>
            public double AirFlow
            {
                get => (Instance as AirDeviceInstance)?.AirFlow ?? 0;
                set => Change(value != AirFlow, () => ((AirDeviceInstance)Instance).AirFlow = value, ProductInstance.OperationType.UPDATE);
            }

            /// <summary>
            /// Gets the pressure drop (Pa).
            /// </summary>
            public double PressureDrop => (Instance as AirDeviceInstance)?.PressureDrop ?? 0;

            /// <summary>
            /// Gets the sound (dB).
            /// </summary>
            public string Sound => (Instance as AirDeviceInstance)?.Sound;

            /// <summary>
            /// Gets or sets a value indicating whether the product is to be deleted.
            /// </summary>
            public bool Deleted
            {
                get => Instance.Deleted;
                set => Change(value != Instance.Deleted, () => Instance.Deleted = value, Instance.Operation);
            }

            private void Change(bool changed, Action change, ProductInstance.OperationType operation)
            {
                if (!changed)
                {
                    return;
                }

                change();
                if (Instance.Operation != ProductInstance.OperationType.REPLACE)
                {
                    Instance.Operation = operation;
                }

                mChanged();
            }
        }
    }
}
