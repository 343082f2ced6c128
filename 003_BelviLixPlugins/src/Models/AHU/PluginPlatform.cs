namespace BelviLix.Plugins.Models.AHU
{
    /// <summary>
    /// CAD platform the plug-in runs on.
    /// </summary>
    public enum PluginPlatform
    {
        /// <summary>AutoCAD.</summary>
        AutoCAD,
    }
}
