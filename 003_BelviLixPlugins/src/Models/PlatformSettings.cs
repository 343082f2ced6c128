namespace BelviLix.Plugins.Models
{
    /// <summary>
    /// Settings of the CAD platform handed to the product views; null means the defaults.
    /// </summary>
    public class PlatformSettings
    {
    }
}
