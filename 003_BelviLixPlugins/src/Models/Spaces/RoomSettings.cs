using System.Collections.Generic;
using System.Linq;

namespace BelviLix.Plugins.Models.Spaces
{
    /// <summary>
    /// Settings of a room, saved with each product of the room.
    /// </summary>
    public class RoomSettings
    {
        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        public List<Setting> Settings { get; set; } = new List<Setting>();

        /// <summary>
        /// Merges the settings saved with several products of a room into these settings. A setting is kept if the
        /// products agree on it; a setting that the products give different values is left out.
        /// </summary>
        /// <param name="list">Settings of the products; null items are skipped.</param>
        /// <returns>These settings.</returns>
        public RoomSettings Validate(List<RoomSettings> list)
        {
            List<string> conflicts = new List<string>();
            foreach (Setting setting in list.Where(settings => settings != null).SelectMany(settings => settings.Settings))
            {
                Setting known = Settings.Find(s => s.Name == setting.Name);
                if (known == null && !conflicts.Contains(setting.Name))
                {
                    Settings.Add(setting);
                }
                else if (known != null && known.Value != setting.Value)
                {
                    Settings.Remove(known);
                    conflicts.Add(setting.Name);
                }
            }

            return this;
        }

        /// <summary>
        /// A named setting.
        /// </summary>
        public class Setting
        {
            /// <summary>
            /// Gets or sets the name.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Gets or sets the value as invariant-culture text.
            /// </summary>
            public string Value { get; set; }
        }
    }
}
