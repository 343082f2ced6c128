using System.Collections.Generic;

namespace BelviLix.Plugins.Models.AHU
{
    /// <summary>
    /// The units of one configurator project.
    /// </summary>
    public class AhuProject
    {
        /// <summary>
        /// Gets or sets the units.
        /// </summary>
        public List<PluginAhu> Ahus { get; set; } = new List<PluginAhu>();
    }
}
