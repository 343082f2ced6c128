using BelviLix.Plugins.MagiCOM;

namespace BelviLix.Plugins
{
    /// <summary>
    /// A system of the BelviLix project (ductwork, heating, water, ...).
    /// </summary>
    public class BelviLixProjectSystem
    {
        public BelviLixProjectSystem(string id, string name, MagiDefines.EWA_SystemType systemType, string userCode, PipeSystemType pipeSystemType, double tempSupply, double tempReturn)
        {
            this.ID = id;
            this.Name = name;
            this.SystemTypeID = systemType;
            this.UserCode = userCode;
            this.PipeSystemType = pipeSystemType;
            this.Temp1 = tempSupply;
            this.Temp2 = tempReturn;
        }

        /// <summary>
        /// Gets the system id.
        /// </summary>
        public string ID { get; }

        /// <summary>
        /// Gets the system name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the system type.
        /// </summary>
        public MagiDefines.EWA_SystemType SystemTypeID { get; }

        /// <summary>
        /// Gets the user code.
        /// </summary>
        public string UserCode { get; }

        /// <summary>
        /// Gets the pipe system type.
        /// </summary>
        public PipeSystemType PipeSystemType { get; }

        /// <summary>
        /// Gets the supply temperature.
        /// </summary>
        public double Temp1 { get; }

        /// <summary>
        /// Gets the return temperature.
        /// </summary>
        public double Temp2 { get; }
    }
}
