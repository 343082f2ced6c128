using System.Collections.Generic;

namespace BelviLix.Plugins.Models.Spaces
{
    /// <summary>
    /// A room: its outline, height, settings and the products in it.
    /// </summary>
    public class Space
    {
        /// <summary>
        /// Gets or sets the room height (mm).
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// Gets or sets the outline, a closed chain of curves.
        /// </summary>
        public List<SpaceCurve> Curves { get; set; } = new List<SpaceCurve>();

        /// <summary>
        /// Gets or sets the room settings.
        /// </summary>
        public RoomSettings RoomSettings { get; set; } = new RoomSettings();

        /// <summary>
        /// Gets or sets the products in the room.
        /// </summary>
        public List<ProductInstance> ProductInstances { get; set; } = new List<ProductInstance>();
    }
}
