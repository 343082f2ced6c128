/*
 * Utils has an empty constructor and a Flags enum whose four members each use a distinct single
 * bit, 1 to 8, so they can be combined with OR.
 */
using System.Reflection;

using System;
using Autodesk.AutoCAD.Geometry;


namespace BelviLix.Plugins.MagiCOM
{
    using MethodBase = System.Reflection.MethodBase;

    public class Utils
    {
        public Utils()
        {
        }

        [Flags]
        public enum PipeSystemType
        {
            NONE = 0x1,
            COOLING = 0x2,
            HEATING = 0x4,
            BOTH = 0x8,
        }
    }
}
