namespace BelviLix.Plugins.Models.Ventilation
{
    /// <summary>
    /// A flow damper.
    /// </summary>
    public class FlowDamper : AirDevice
    {
    }
}
