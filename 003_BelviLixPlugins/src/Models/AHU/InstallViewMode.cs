namespace BelviLix.Plugins.Models.AHU
{
    /// <summary>
    /// Mode of the unit installer view.
    /// </summary>
    public enum InstallViewMode
    {
        /// <summary>Install new units.</summary>
        Install,

        /// <summary>Update units of the drawing.</summary>
        Update,

        /// <summary>Only show the units.</summary>
        View,
    }
}
