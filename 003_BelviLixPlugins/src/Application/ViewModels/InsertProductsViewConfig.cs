namespace BelviLix.Plugins.Application.ViewModels
{
    /// <summary>
    /// Configuration of the products view of a room.
    /// </summary>
    public class InsertProductsViewConfig
    {
        /// <summary>
        /// Gets or sets the window title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the view only shows the products.
        /// </summary>
        public bool ReadOnly { get; set; }
    }
}
