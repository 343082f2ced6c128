using System;
using System.Windows.Media;

namespace BelviLix.Plugins
{
    /// <summary>
    /// Constants and look-ups shared with BelviLix: system types, shapes, connector ids, placement modes and QPD tables.
    /// </summary>
    public static class MagiDefines
    {
        /// <summary>
        /// BelviLix system types. Several names stand for the same type.
        /// </summary>
        public enum EWA_SystemType
        {
            ST_Vent_Supply = 1,
            ewa_supply = ST_Vent_Supply,
            ST_Vent_Extract = 2,
            ewa_extract = ST_Vent_Extract,
            ST_Vent_Exhaust = 3,
            ewa_exhaust = ST_Vent_Exhaust,
            SYS_EXA = ST_Vent_Exhaust,
            SYST_KIVasgas = ST_Vent_Exhaust,
            ST_Vent_Outdoor = 4,
            ewa_outdoor = ST_Vent_Outdoor,
            SYS_OUT = ST_Vent_Outdoor,
            SYST_KUvagas = ST_Vent_Outdoor,
            EWA_SYSTEM_HEATING = 20,
            EWST_HEATINGANDCOOLINGSYSTEM = EWA_SYSTEM_HEATING,
            SYST_JDShj = EWA_SYSTEM_HEATING,
            EWA_SYSTEM_WATER = 21,
        }

        /// <summary>
        /// Duct shape ids.
        /// </summary>
        public enum EWA_DuctShapeID
        {
            CIRCULAR = 0,
            RECTANGULAR = 1,
        }

        /// <summary>
        /// Connector ids of a product model.
        /// </summary>
        public enum CONNECTOR_IDs : short
        {
            ECID_Combination01 = 501,
            ECID_Combination06 = 506,
        }

        /// <summary>
        /// Placement modes of the BelviLix installation commands.
        /// </summary>
        public enum MagiInstPlacementMode
        {
            IPM_CEILING = 0,
            IPM_WALL = 1,
            IPM_FREE = 2,
            IPM_ATTACH_TO_TAB = 3,
        }

        /// <summary>
        /// Tables of the QPD ventilation database.
        /// </summary>
        public enum QPD_Ventilation_Tables : uint
        {
            MAGI_TTABLE_DEVICE = 5724224,
            MAGI_TTABLE_DEVICE_DIM = 5724225,
        }

        /// <summary>
        /// Columns of the QPD ventilation database.
        /// </summary>
        public enum QPD_Ventilation_Columns : short
        {
            MAGI_DEVICE_MODEL_PARAMS = 1507,
        }

        /// <summary>
        /// Gets the BelviLix part type define of a QPD class.
        /// </summary>
        /// <param name="qpdClassName">QPD class name, e.g. dSupplyType.</param>
        /// <returns>The part type define, e.g. EWAPART_SUPPLYDEVICE.</returns>
        public static string GetTypeDefineByQPDClassName(string qpdClassName)
        {
            switch (qpdClassName?.ToLowerInvariant())
            {
                case "dsupplytype":
                    return "EWAPART_SUPPLYDEVICE";
                case "dextracttype":
                    return "EWAPART_EXTRACTDEVICE";
                case "dexhausttype":
                    return "EWAPART_EXHAUSTDEVICE";
                case "doutdoortype":
                    return "EWAPART_OUTDOORDEVICE";
                case "coolingbeamtype":
                    return "EWAPART_COOLINGBEAM";
                case "dflowdampertype":
                    return "EWAPART_FLOWDAMPER";
                case "dfiredampertype":
                    return "EWAPART_FIREDAMPER";
                default:
                    return "EWAPART_CUSTOM";
            }
        }

        /// <summary>
        /// Gets the default display colour of a system type.
        /// </summary>
        /// <param name="systemType">System type.</param>
        /// <returns>The colour.</returns>
        public static Color GetSystemColor(EWA_SystemType systemType)
        {
            switch (systemType)
            {
                case EWA_SystemType.ewa_supply:
                    return Colors.Blue;
                case EWA_SystemType.ewa_extract:
                    return Colors.Yellow;
                case EWA_SystemType.ewa_exhaust:
                    return Colors.Brown;
                case EWA_SystemType.ewa_outdoor:
                    return Colors.Green;
                case EWA_SystemType.EWA_SYSTEM_HEATING:
                    return Colors.Red;
                default:
                    return Colors.Gray;
            }
        }
    }
}
