namespace BelviLix.Plugins.Models.Device
{
    /// <summary>
    /// Shape of the duct part a device is sized from.
    /// </summary>
    public enum DeviceShape
    {
        /// <summary>Round duct.</summary>
        RoundDuct = 0,

        /// <summary>Rectangular duct.</summary>
        RectangularDuct = 1,

        /// <summary>Rectangular bend.</summary>
        RectangularBend = 2,
    }
}
