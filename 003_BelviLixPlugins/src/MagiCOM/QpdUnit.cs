namespace BelviLix.Plugins.MagiCOM
{
    /// <summary>
    /// Units of the QPD product database.
    /// </summary>
    public class QpdUnit
    {
        /// <summary>
        /// Air flow unit ids.
        /// </summary>
        public enum UnitId
        {
            UnitQvLs = 1,
            UnitQvLmin = 2,
            UnitQvLh = 3,
            UnitQvM3S = 4,
            UnitQvM3H = 5,
            UnitQvCfm = 6,
            UnitQvCfs = 7,
        }
    }
}
