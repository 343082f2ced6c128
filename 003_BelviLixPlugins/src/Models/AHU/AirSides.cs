using static BelviLix.Plugins.MagiDefines;

namespace BelviLix.Plugins.Models.AHU
{
    /// <summary>
    /// Air flows and pressure drops of the ventilation systems around a unit, on its supply and extract air sides.
    /// </summary>
    public class AirSides
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AirSides"/> class with no systems.
        /// </summary>
        public AirSides()
        {
            SupplyAirSide = new AirSide(EWA_SystemType.ST_Vent_Supply, EWA_SystemType.ST_Vent_Outdoor);
            ExtractAirSide = new AirSide(EWA_SystemType.ST_Vent_Extract, EWA_SystemType.ST_Vent_Exhaust);
        }

        /// <summary>
        /// Gets the supply air side: the outdoor and supply systems.
        /// </summary>
        public AirSide SupplyAirSide { get; }

        /// <summary>
        /// Gets the extract air side: the extract and exhaust systems.
        /// </summary>
        public AirSide ExtractAirSide { get; }

        /// <summary>
        /// Tells whether a system has been added.
        /// </summary>
        /// <param name="systemId">System id.</param>
        /// <returns>True if added.</returns>
        public bool ContainsSystem(string systemId)
        {
            return SupplyAirSide.ContainsSystem(systemId) || ExtractAirSide.ContainsSystem(systemId);
        }

        /// <summary>
        /// Adds a system to its air side. Only the first system of each type is kept; other than ventilation systems are left out.
        /// </summary>
        /// <param name="systemId">System id.</param>
        /// <param name="type">System type.</param>
        /// <param name="flow_ls">Air flow (l/s).</param>
        /// <param name="pressureDrop_Pa">Pressure drop (Pa).</param>
        public void AddSystem(string systemId, EWA_SystemType type, double flow_ls, double pressureDrop_Pa)
        {
            GetAirSide(type)?.AddSystem(systemId, type, flow_ls, pressureDrop_Pa);
        }

        /// <summary>
        /// Gets the air side of a system type.
        /// </summary>
        /// <param name="type">System type.</param>
        /// <returns>The air side, null for other than ventilation systems.</returns>
        internal AirSide GetAirSide(EWA_SystemType type)
        {
            if (SupplyAirSide.Includes(type))
            {
                return SupplyAirSide;
            }

            return ExtractAirSide.Includes(type) ? ExtractAirSide : null;
        }
    }
}
