using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;

namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// View model of the installer dialog of air handling units: the units of the configurator project, the unit
    /// shown, and the project systems the unit's connections are joined to.
    /// </summary>
    public class InstallViewModel : INotifyPropertyChanged
    {
        private readonly InstallViewMode mMode;
        private readonly bool mValidateSystems;
        private PluginAhu mCurrentAhuOrComponent;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstallViewModel"/> class.
        /// </summary>
        /// <param name="platform">CAD platform.</param>
        /// <param name="customerData">Customer specific data, handed to the units.</param>
        /// <param name="systems">Systems of the BelviLix project.</param>
        /// <param name="project">Configurator project holding the units.</param>
        /// <param name="mode">Installer mode.</param>
        /// <param name="validateSystems">If every connected connection and every pipe connection of the units and their components, plugs included, must be joined to a project system before OK.</param>
        public InstallViewModel(PluginPlatform platform, CustomerData customerData, List<BelviLixProjectSystem> systems, AhuProject project, InstallViewMode mode, bool validateSystems)
        {
            Title = $"{customerData?.ApplicationName} - {mode} ({platform})";
            Systems = systems;
            Project = project;
            mMode = mode;
            mValidateSystems = validateSystems;
            OkCommand = new RelayCommand(window => ((Window)window).DialogResult = true, window => CanAccept());

            foreach (PluginAhu ahu in AhusAndComponents)
            {
                ahu.CustomerData = customerData;
            }

            CurrentAhuOrComponent = project.Ahus.FirstOrDefault();
        }

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the window title.
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// Gets the systems of the BelviLix project to choose from.
        /// </summary>
        public List<BelviLixProjectSystem> Systems { get; }

        /// <summary>
        /// Gets the configurator project.
        /// </summary>
        public AhuProject Project { get; }

        /// <summary>
        /// Gets the units of the configurator project, each followed by its duct components, for the user to switch between.
        /// </summary>
        public List<PluginAhu> AhusAndComponents => Project.Ahus.SelectMany(ahu => new[] { ahu }.Concat(ahu.Childs)).ToList();

        /// <summary>
        /// Gets or sets the unit or component shown.
        /// </summary>
        public PluginAhu CurrentAhuOrComponent
        {
            get => mCurrentAhuOrComponent;
            set
            {
                mCurrentAhuOrComponent = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentAhuOrComponent)));
            }
        }

        /// <summary>
        /// Gets the command that accepts the dialog; its parameter is the window. It cannot run in view mode, nor,
        /// when systems are validated, before every connection of the units and their components that gets a connection stub (those in use,
        /// plugs included, and every pipe connection, as a coil's stub takes its first connection's system) is joined to a project system.
        /// </summary>
        public ICommand OkCommand { get; }

        private bool CanAccept()
        {
            if (mMode == InstallViewMode.View)
            {
                return false;
            }

            return !mValidateSystems
                || AhusAndComponents.All(ahu => ahu.Connections.All(c => (!c.ConnectionStatus && c.ConnectionType != "pipe") || Systems.Exists(s => s.ID == c.SystemID)));
        }

        private class RelayCommand : ICommand
        {
            private readonly Action<object> mExecute;
            private readonly Func<object, bool> mCanExecute;

            public RelayCommand(Action<object> execute, Func<object, bool> canExecute)
            {
                mExecute = execute;
                mCanExecute = canExecute;
            }

            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            public bool CanExecute(object parameter)
            {
                return mCanExecute(parameter);
            }

            public void Execute(object parameter)
            {
                mExecute(parameter);
            }
        }
    }
}
