using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Windows.Media.Media3D;

namespace BelviLix.Plugins.Models.AHU
{
    /// <summary>
    /// A duct or pipe connection of a unit as the configurator delivers it.
    /// </summary>
    [DataContract]
    public class AhuConnection
    {
        /// <summary>
        /// First size: the diameter of a circular connection, else the width.
        /// </summary>
        [DataMember(Name = "Dim1")]
        private double mDim1;

        /// <summary>
        /// Second size: the height of a rectangular connection, 0 for a circular one.
        /// </summary>
        [DataMember(Name = "Dim2")]
        private double mDim2;

        /// <summary>
        /// True if the connection opening is closed with a plug.
        /// </summary>
        [DataMember(Name = "Plug")]
        private bool mPlug;

        /// <summary>
        /// Initializes a new instance of the <see cref="AhuConnection"/> class.
        /// </summary>
        public AhuConnection()
        {
            InitializeProperties();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AhuConnection"/> class without a system.
        /// </summary>
        /// <param name="id">Connection id.</param>
        /// <param name="systemType">System type: supply, extract, outdoor, exhaust, heating_inlet, heating_outlet, cooling_inlet or cooling_outlet.</param>
        /// <param name="dim1">Diameter of a circular connection, else the width.</param>
        /// <param name="dim2">Height of a rectangular connection, 0 for a circular one.</param>
        /// <param name="pos">Position.</param>
        /// <param name="dir">Direction.</param>
        /// <param name="nor">Normal.</param>
        /// <param name="connectionType">duct or pipe.</param>
        public AhuConnection(string id, string systemType, double dim1, double dim2, Point3D pos, Vector3D dir, Vector3D nor, string connectionType)
            : this(id, systemType, string.Empty, dim1, dim2, pos, dir, nor, connectionType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AhuConnection"/> class.
        /// </summary>
        /// <param name="id">Connection id.</param>
        /// <param name="systemType">System type: supply, extract, outdoor, exhaust, heating_inlet, heating_outlet, cooling_inlet or cooling_outlet.</param>
        /// <param name="systemId">BelviLix system id.</param>
        /// <param name="dim1">Diameter of a circular connection, else the width.</param>
        /// <param name="dim2">Height of a rectangular connection, 0 for a circular one.</param>
        /// <param name="pos">Position.</param>
        /// <param name="dir">Direction.</param>
        /// <param name="nor">Normal.</param>
        /// <param name="connectionType">duct or pipe.</param>
        public AhuConnection(string id, string systemType, string systemId, double dim1, double dim2, Point3D pos, Vector3D dir, Vector3D nor, string connectionType)
        {
            InitializeProperties();
            ID = id;
            SystemType = systemType;
            SystemID = systemId;
            mDim1 = dim1;
            mDim2 = dim2;
            Position = pos;
            Direction = dir;
            Normal = nor;
            ConnectionType = connectionType;
        }

        /// <summary>
        /// Gets the connection id.
        /// </summary>
        [DataMember]
        public string ID { get; private set; }

        /// <summary>
        /// Gets or sets the name shown to the user.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the BelviLix system id.
        /// </summary>
        [DataMember]
        public string SystemID { get; set; }

        /// <summary>
        /// Gets the system type: supply, extract, outdoor, exhaust, heating_inlet, heating_outlet, cooling_inlet or cooling_outlet.
        /// </summary>
        [DataMember]
        public string SystemType { get; private set; }

        /// <summary>
        /// Gets the BelviLix system type id of <see cref="SystemType"/> as text.
        /// </summary>
        public string SystemTypeID => ((int)GetSystemTypeEWA()).ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Gets the connection type: duct or pipe.
        /// </summary>
        [DataMember]
        public string ConnectionType { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the connection is in use; false means disconnected.
        /// </summary>
        [DataMember]
        public bool ConnectionStatus { get; set; }

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        [DataMember]
        public Point3D Position { get; set; }

        /// <summary>
        /// Gets or sets the direction.
        /// </summary>
        [DataMember]
        public Vector3D Direction { get; set; }

        /// <summary>
        /// Gets or sets the normal.
        /// </summary>
        [DataMember]
        public Vector3D Normal { get; set; }

        /// <summary>
        /// Gets the diameter, 0 for a rectangular connection.
        /// </summary>
        public double Diameter => IsCircular() ? mDim1 : 0;

        /// <summary>
        /// Gets the width, 0 for a circular connection.
        /// </summary>
        public double Width => IsCircular() ? 0 : mDim1;

        /// <summary>
        /// Gets the height, 0 for a circular connection.
        /// </summary>
        public double Height => mDim2;

        /// <summary>
        /// Gets or sets the air or water flow (l/s).
        /// </summary>
        [DataMember]
        public double Qv_ls { get; set; }

        /// <summary>
        /// Gets or sets the pressure drop (Pa).
        /// </summary>
        [DataMember]
        public double Dp_Pa { get; set; }

        /// <summary>
        /// Gets the lowest allowed air flow (l/s); 0 when the limits are in <see cref="Properties"/>.
        /// </summary>
        [DataMember]
        public double Qv_MinLimit_ls { get; private set; }

        /// <summary>
        /// Gets the highest allowed air flow (l/s); 0 when the limits are in <see cref="Properties"/>.
        /// </summary>
        [DataMember]
        public double Qv_MaxLimit_ls { get; private set; }

        /// <summary>
        /// Gets the message shown when the air flow is out of its limits.
        /// </summary>
        [DataMember]
        public string Qv_LimitErrorMsg { get; private set; }

        /// <summary>
        /// Gets the sound generation per octave band (dB).
        /// </summary>
        [DataMember]
        public List<double> SoundGeneration_dB { get; private set; }

        /// <summary>
        /// Gets the sound attenuation per octave band (dB).
        /// </summary>
        [DataMember]
        public List<double> SoundAttenuation_dB { get; private set; }

        /// <summary>
        /// Gets further values of the connection, e.g. AirFlowMin_ls and AirFlowMax_ls.
        /// </summary>
        [DataMember]
        public PropertyBag Properties { get; private set; }

        /// <summary>
        /// Tells whether the connection opening is closed with a plug.
        /// </summary>
        /// <returns>True for a plug.</returns>
        public bool IsPlug()
        {
            return mPlug;
        }

        /// <summary>
        /// Tells whether the connection is circular.
        /// </summary>
        /// <returns>True if circular.</returns>
        public bool IsCircular()
        {
            return mDim2 <= 0;
        }

        /// <summary>
        /// Tells whether the connection is a duct connection.
        /// </summary>
        /// <returns>True for a duct connection.</returns>
        public bool IsDuctConnection()
        {
            return ConnectionType == "duct";
        }

        /// <summary>
        /// Tells whether the air or water flows into the unit through this connection.
        /// </summary>
        /// <returns>True for outdoor, extract and pipe inlet connections.</returns>
        public bool IsFlowInsideUnit()
        {
            return SystemType == "outdoor" || SystemType == "extract" || SystemType.EndsWith("_inlet");
        }

        /// <summary>
        /// Gets the BelviLix system type of <see cref="SystemType"/>.
        /// </summary>
        /// <returns>The system type, -1 if unknown.</returns>
        public MagiDefines.EWA_SystemType GetSystemTypeEWA()
        {
            switch (SystemType)
            {
                case "supply":
                    return MagiDefines.EWA_SystemType.ewa_supply;
                case "extract":
                    return MagiDefines.EWA_SystemType.ewa_extract;
                case "outdoor":
                    return MagiDefines.EWA_SystemType.ewa_outdoor;
                case "exhaust":
                    return MagiDefines.EWA_SystemType.ewa_exhaust;
                case "heating_inlet":
                case "heating_outlet":
                case "cooling_inlet":
                case "cooling_outlet":
                    return MagiDefines.EWA_SystemType.EWST_HEATINGANDCOOLINGSYSTEM;
                default:
                    return (MagiDefines.EWA_SystemType)(-1);
            }
        }

        /// <summary>
        /// Sets default values also when an object is deserialized, since the constructor is then skipped.
        /// </summary>
        /// <param name="context">Serialization context.</param>
        [OnDeserializing]
        private void OnDeserializingMethod(StreamingContext context)
        {
            InitializeProperties();
        }

        private void InitializeProperties()
        {
            ConnectionStatus = true;
            SoundGeneration_dB = new List<double>();
            SoundAttenuation_dB = new List<double>();
            Properties = new PropertyBag();
        }
    }
}
