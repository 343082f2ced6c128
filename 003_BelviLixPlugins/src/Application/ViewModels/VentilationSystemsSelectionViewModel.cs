using System.Collections.Generic;
using System.Linq;
using BelviLix.Plugins.MagiCOM;

namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// View model of the view where the user picks the supply, extract, heating and cooling systems of the BelviLix project.
    /// </summary>
    public class VentilationSystemsSelectionViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VentilationSystemsSelectionViewModel"/> class.
        /// </summary>
        /// <param name="platformName">Name of the CAD platform, shown in the title.</param>
        /// <param name="defaultIds">Ids of the systems selected at start, or null.</param>
        /// <param name="available">Systems of the BelviLix project.</param>
        public VentilationSystemsSelectionViewModel(string platformName, List<string> defaultIds, List<BelviLixProjectSystem> available)
        {
            Title = platformName + " - ventilation systems";
            SupplySystems = available.Where(s => s.SystemTypeID == MagiDefines.EWA_SystemType.ST_Vent_Supply).ToList();
            ExtractSystems = available.Where(s => s.SystemTypeID == MagiDefines.EWA_SystemType.ST_Vent_Extract).ToList();
            HeatingSystems = available.Where(s => s.PipeSystemType == PipeSystemType.PipeSystemType_Heating).ToList();
            CoolingSystems = available.Where(s => s.PipeSystemType == PipeSystemType.PipeSystemType_Cooling).ToList();

            var ids = defaultIds ?? new List<string>();
            SelectedVentilationSupplySystem = SupplySystems.Find(s => ids.Contains(s.ID));
            SelectedVentilationExtractSystem = ExtractSystems.Find(s => ids.Contains(s.ID));
            SelectedHeatingSupplySystem = HeatingSystems.Find(s => ids.Contains(s.ID));
            SelectedCoolingSupplySystem = CoolingSystems.Find(s => ids.Contains(s.ID));
        }

        /// <summary>
        /// Gets the window title.
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// Gets the supply air systems to choose from.
        /// </summary>
        public List<BelviLixProjectSystem> SupplySystems { get; }

        /// <summary>
        /// Gets the extract air systems to choose from.
        /// </summary>
        public List<BelviLixProjectSystem> ExtractSystems { get; }

        /// <summary>
        /// Gets the heating systems to choose from.
        /// </summary>
        public List<BelviLixProjectSystem> HeatingSystems { get; }

        /// <summary>
        /// Gets the cooling systems to choose from.
        /// </summary>
        public List<BelviLixProjectSystem> CoolingSystems { get; }

        /// <summary>
        /// Gets or sets the selected supply air system.
        /// </summary>
        public BelviLixProjectSystem SelectedVentilationSupplySystem { get; set; }

        /// <summary>
        /// Gets or sets the selected extract air system.
        /// </summary>
        public BelviLixProjectSystem SelectedVentilationExtractSystem { get; set; }

        /// <summary>
        /// Gets or sets the selected heating system.
        /// </summary>
        public BelviLixProjectSystem SelectedHeatingSupplySystem { get; set; }

        /// <summary>
        /// Gets or sets the selected cooling system.
        /// </summary>
        public BelviLixProjectSystem SelectedCoolingSupplySystem { get; set; }
    }
}
