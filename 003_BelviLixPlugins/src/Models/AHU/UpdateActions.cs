namespace BelviLix.Plugins.Models.AHU
{
    /// <summary>
    /// What the installer does with a unit.
    /// </summary>
    public enum UpdateActions
    {
        /// <summary>Nothing yet.</summary>
        None,

        /// <summary>Create a new unit in the drawing.</summary>
        Create,

        /// <summary>Replace a unit in the drawing with another one.</summary>
        Replace,

        /// <summary>Update the unit in the drawing.</summary>
        Update,

        /// <summary>Update chosen by the user.</summary>
        ManuallyUpdate,
    }
}
