using System.Windows;
using BelviLix.Plugins.Application.ViewModels;

namespace BelviLix.Plugins.Application.Views
{
    /// <summary>
    /// Dialog where the user picks the ventilation, heating and cooling systems.
    /// </summary>
    public partial class VentilationSystemsSelectionView : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VentilationSystemsSelectionView"/> class.
        /// </summary>
        /// <param name="viewModel">View model holding the systems and the selection.</param>
        public VentilationSystemsSelectionView(VentilationSystemsSelectionViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
