using System;
using System.Collections.Generic;
using System.Linq;
using static BelviLix.Plugins.MagiDefines;

namespace BelviLix.Plugins.Models.AHU
{
    /// <summary>
    /// One air side of a unit: the ductwork system towards the rooms and the one towards outside, which carry the same air flow.
    /// </summary>
    public class AirSide
    {
        private readonly EWA_SystemType mRoomSideType;

        private readonly EWA_SystemType mOutsideType;

        private readonly Dictionary<EWA_SystemType, AirSystem> mSystems = new Dictionary<EWA_SystemType, AirSystem>();

        internal AirSide(EWA_SystemType roomSideType, EWA_SystemType outsideType)
        {
            mRoomSideType = roomSideType;
            mOutsideType = outsideType;
        }

        /// <summary>
        /// Gets the air flow of the side: the largest of its systems (l/s).
        /// </summary>
        internal double Flow_ls => mSystems.Values.Max(system => system.Flow_ls);

        /// <summary>
        /// Tells whether a system of a type has been added to the side.
        /// </summary>
        /// <param name="type">System type.</param>
        /// <returns>True if found.</returns>
        public bool SystemFound(EWA_SystemType type)
        {
            return mSystems.ContainsKey(type);
        }

        internal bool Includes(EWA_SystemType type)
        {
            return type == mRoomSideType || type == mOutsideType;
        }

        internal bool ContainsSystem(string systemId)
        {
            return mSystems.Values.Any(system => system.ID == systemId);
        }

        internal void AddSystem(string systemId, EWA_SystemType type, double flow_ls, double pressureDrop_Pa)
        {
            if (!SystemFound(type))
            {
                mSystems.Add(type, new AirSystem { ID = systemId, Flow_ls = flow_ls, PressureDrop_Pa = Math.Abs(pressureDrop_Pa) });
            }
        }

        internal string GetSystemID(EWA_SystemType type)
        {
            return mSystems[type].ID;
        }

        /// <summary>
        /// Gets the pressure drop for the unit's connection of a system type.
        /// </summary>
        /// <param name="type">System type.</param>
        /// <param name="separateInletAndOutlet">True to give each connection its own pressure drop; false to give the
        /// room side connection the sum of the side and the outside connection none.</param>
        /// <returns>Pressure drop (Pa).</returns>
        internal double GetPressureDrop_Pa(EWA_SystemType type, bool separateInletAndOutlet)
        {
            if (separateInletAndOutlet)
            {
                return mSystems[type].PressureDrop_Pa;
            }

            return type == mRoomSideType ? mSystems.Values.Sum(system => system.PressureDrop_Pa) : 0;
        }

        private class AirSystem
        {
            public string ID { get; set; }

            public double Flow_ls { get; set; }

            public double PressureDrop_Pa { get; set; }
        }
    }
}
