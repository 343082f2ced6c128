/*
 * Dialog window that takes its install view model as the DataContext.
 */
using System.Windows;
using BelviLix.Plugins.AutoCAD.UI.ViewModels;

namespace BelviLix.Plugins.AutoCAD.UI.Views
{
    /// <summary>
    /// Interaction logic for TalneFenAutoCADInstallView.xaml
    /// </summary>
    public partial class AutoCADInstallView : Window
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="autoCADInstallViewModel"></param>
        public AutoCADInstallView(AutoCADInstallViewModel autoCADInstallViewModel)
        {
            // Set before InitializeComponent, so bindings created while the XAML loads resolve
            // against the view model straight away.
            this.DataContext = autoCADInstallViewModel;
            InitializeComponent();
        }
    }
}
