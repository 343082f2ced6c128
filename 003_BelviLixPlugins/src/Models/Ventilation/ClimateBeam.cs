namespace BelviLix.Plugins.Models.Ventilation
{
    /// <summary>
    /// A climate beam: a cooling and heating beam that also supplies air.
    /// </summary>
    public class ClimateBeam : AirDevice
    {
    }
}
