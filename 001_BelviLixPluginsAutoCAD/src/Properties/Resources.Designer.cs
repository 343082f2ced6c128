namespace BelviLix.Plugins.AutoCAD.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to the localized strings of the AutoCAD plug-in.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        /// <summary>
        /// The resource manager of this assembly's Properties.Resources.
        /// </summary>
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("BelviLix.Plugins.AutoCAD.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// The culture used for lookups; null means the current UI culture.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// Prompt for the first corner of a rectangular room.
        /// </summary>
        internal static string FirstCornerSelectText => ResourceManager.GetString("FirstCornerSelectText", Culture);

        /// <summary>
        /// Prompt for the opposite corner of a rectangular room.
        /// </summary>
        internal static string SecondCornerSelectText => ResourceManager.GetString("SecondCornerSelectText", Culture);

        /// <summary>
        /// Prompt for the corner points of a polygonal room border.
        /// </summary>
        internal static string RoomBorderSelectionText => ResourceManager.GetString("RoomBorderSelectionText", Culture);

        /// <summary>
        /// Message shown when the drawn room border crosses itself.
        /// </summary>
        internal static string InvalidRoomShapeText => ResourceManager.GetString("InvalidRoomShapeText", Culture);
    }
}
