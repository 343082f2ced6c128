namespace BelviLix.Plugins.Models.Ventilation
{
    /// <summary>
    /// A fire damper.
    /// </summary>
    public class FireDamper : AirDevice
    {
    }
}
