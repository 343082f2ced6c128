using System.Collections.Generic;
using BelviLix.Plugins.Models.Ventilation;

namespace BelviLix.Plugins.Models.Spaces
{
    /// <summary>
    /// Rooms selected in the drawing and the air devices found in them.
    /// </summary>
    public class SpaceProject
    {
        /// <summary>
        /// Gets or sets the rooms.
        /// </summary>
        public List<Space> SpaceList { get; set; } = new List<Space>();

        /// <summary>
        /// Gets or sets the air device families used by the product instances of the rooms.
        /// </summary>
        public List<AirDevice> AirDevices { get; set; } = new List<AirDevice>();
    }
}
