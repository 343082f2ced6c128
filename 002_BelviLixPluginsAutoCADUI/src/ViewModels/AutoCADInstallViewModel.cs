/*
 * Combines the shared install logic from the base class with a PreviewViewModel. The base
 * CurrentAhuOrComponent property is hidden so that every assignment through this type also pushes
 * the unit into the preview, and the constructor replays the value set by the base class to seed
 * it. Dispose releases the preview and reports success as a boolean instead of throwing.
 */
using System;
using System.Collections.Generic;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using Welvidor.WPFAPI.ViewModels;

namespace BelviLix.Plugins.AutoCAD.UI.ViewModels
{
    /// <summary>
    /// Viewmodel for the AHU installer view for AutoCAD Plugin
    /// </summary>
    public class AutoCADInstallViewModel : InstallViewModel
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="customerData">CustomerData</param>
        /// <param name="belviLixProjectSystem">BelviLixProjectSystem</param>
        /// <param name="project">AHU project</param>
        /// <param name="mode">InstallViewMode</param>
        /// <param name="validateSystems">ValidateSystems</param>
        public AutoCADInstallViewModel(CustomerData customerData, List<BelviLixProjectSystem> belviLixProjectSystem, AhuProject project, InstallViewMode mode, bool validateSystems = true)
            : base(PluginPlatform.AutoCAD, customerData, belviLixProjectSystem, project, mode, validateSystems)
        {
            // NOTE: PreviewViewModel is initalized before CurrentAhuOrComponent, but that's ok
            PreviewViewModel = new PreviewViewModel();
            // Reads the value set by the base constructor and assigns it back through the new
            // setter, which forwards it to the preview. That is why this line must come after the
            // preview is created.
            this.CurrentAhuOrComponent = base.CurrentAhuOrComponent;
        }

        /// <summary>
        /// CurrentAhu or Component
        /// </summary>
        public new PluginAhu CurrentAhuOrComponent
        {
            get => base.CurrentAhuOrComponent;
            set
            {
                // Assignments made through a base-class reference go straight to the base
                // property, skip this setter and leave the preview unchanged.
                base.CurrentAhuOrComponent = value;

                // Sets CurrentAhu also to PreviewViewModel
                // Currently our installer UI has shared UI for both Ahu and Components.
                this.PreviewViewModel.Ahu = value;
            }
        }

        /// <summary>
        /// PreviewViewModel
        /// </summary>
        public PreviewViewModel PreviewViewModel { get; set; }

        /// <summary>
        /// Dispose associated resources
        /// </summary>
        public bool Dispose()
        {
            try
            {
                if (PreviewViewModel != null)
                {
                    PreviewViewModel.Dispose();
                }
            }
            catch(Exception)
            {
                // Any exception from disposal is swallowed and shows up only as false.
                return false;
            }

            return true;
        }
    }
}
