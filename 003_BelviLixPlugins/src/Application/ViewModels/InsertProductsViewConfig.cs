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

        /// <summary>
        /// Gets or sets a value indicating whether the view shows the air flows and pressure drops of the products,
        /// with the supply and extract totals.
        /// </summary>
        public bool ShowAirFlows { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the view shows the room's settings.
        /// </summary>
        public bool ShowRoomSettings { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the view shows the sound of the products.
        /// </summary>
        public bool ShowSound { get; set; }
    }
}
