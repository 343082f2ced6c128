namespace BelviLix.Plugins.Models.Ventilation
{
    /// <summary>
    /// A duct silencer.
    /// </summary>
    public class Silencer : AirDevice
    {
    }
}
