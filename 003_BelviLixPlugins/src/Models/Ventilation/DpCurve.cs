namespace BelviLix.Plugins.Models.Ventilation
{
    /// <summary>
    /// Pressure drop curve of a product, given by one reference point.
    /// </summary>
    public class DpCurve
    {
        /// <summary>
        /// Gets or sets the reference air flow (l/s).
        /// </summary>
        public double FlowRef { get; set; }

        /// <summary>
        /// Gets or sets the pressure drop at the reference air flow (Pa).
        /// </summary>
        public double DpRef { get; set; }
    }
}
