using System.Windows;
using System.Windows.Controls;

namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// Dialog showing products to insert and the products of a room.
    /// </summary>
    public partial class InsertProductsView : Window
    {
        private readonly InsertProductsViewModel mViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="InsertProductsView"/> class, showing what the view model's
        /// configuration asks for; the room's settings are editable where the products are.
        /// </summary>
        /// <param name="viewModel">View model holding the products.</param>
        public InsertProductsView(InsertProductsViewModel viewModel)
        {
            mViewModel = viewModel;
            DataContext = viewModel;
            InitializeComponent();
            InsertProductsViewConfig config = viewModel.ViewConfig;
            AirFlowColumn.Visibility = PressureDropColumn.Visibility = AirFlowSummary.Visibility = config.ShowAirFlows ? Visibility.Visible : Visibility.Collapsed;
            SoundColumn.Visibility = config.ShowSound ? Visibility.Visible : Visibility.Collapsed;
            RoomSettingsGrid.Visibility = config.ShowRoomSettings && viewModel.RoomSettings != null ? Visibility.Visible : Visibility.Collapsed;
            RoomSettingsGrid.IsReadOnly = !viewModel.IsEditable;
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            mViewModel.AddProduct();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            RoomSettingsGrid.CommitEdit(DataGridEditingUnit.Row, true);
            DialogResult = true;
        }
    }
}
