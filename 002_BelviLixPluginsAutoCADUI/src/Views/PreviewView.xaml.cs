/*
 * Hosts the view model's Windows Forms preview control inside a WindowsFormsHost. When the host
 * has loaded, it marks the view model as loaded and asks it to redraw, so that later unit changes
 * also redraw.
 */
using System.Windows;
using System.Windows.Controls;
using BelviLix.Plugins.AutoCAD.UI.ViewModels;

namespace BelviLix.Plugins.AutoCAD.UI.Views
{
    /// <summary>
    /// Interaction logic for PreviewView.xaml
    /// </summary>
    public partial class PreviewView : UserControl
    {
        public PreviewView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the View component of the MVVM pattern
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var PreviewVM = this.DataContext as PreviewViewModel;

            if (PreviewVM != null)
            {
                // Reparents the view model's existing control into this host. A DataContext that
                // is not a PreviewViewModel leaves the old child in place.
                GSPreviewHost.Child = PreviewVM.GraphicsPreviewControl;
            }
        }

        private void GSPreviewHost_Loaded(object sender, RoutedEventArgs e)
        {
            var PreviewVM = this.DataContext as PreviewViewModel;
            if (PreviewVM != null)
            {
                // Must be set before UpdatePreview so that later Ahu assignments also trigger
                // redraws.
                PreviewVM.PreviewViewLoaded = true;
                PreviewVM.UpdatePreview();
            }
        }
    }
}
