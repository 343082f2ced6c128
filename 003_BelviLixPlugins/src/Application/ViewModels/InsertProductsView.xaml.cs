using System.Windows;

namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// Dialog showing products to insert and the products of a room.
    /// </summary>
    public partial class InsertProductsView : Window
    {
        private readonly InsertProductsViewModel mViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="InsertProductsView"/> class.
        /// </summary>
        /// <param name="viewModel">View model holding the products.</param>
        public InsertProductsView(InsertProductsViewModel viewModel)
        {
            mViewModel = viewModel;
            DataContext = viewModel;
            InitializeComponent();
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            mViewModel.AddProduct();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
