using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BelviLix.Plugins.Models.AHU
{
    /// <summary>
    /// An air handling unit, or a duct component of one, as the configurator delivers it. The CAD platform derives from it.
    /// </summary>
    [DataContract]
    [KnownType("GetKnownTypes")]
    public abstract class PluginAhu
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PluginAhu"/> class.
        /// </summary>
        protected PluginAhu()
        {
            InitializeLists();
        }

        /// <summary>
        /// Gets or sets the customer data; may be null. Its settings are not written with the unit.
        /// </summary>
        [DataMember]
        public CustomerData CustomerData { get; set; }

        /// <summary>
        /// Gets or sets the connections.
        /// </summary>
        [DataMember]
        public List<AhuConnection> Connections { get; set; }

        /// <summary>
        /// Gets the duct components of the unit.
        /// </summary>
        [DataMember]
        public List<PluginAhu> Childs { get; private set; }

        /// <summary>
        /// Gets or sets the BelviLix system id.
        /// </summary>
        [DataMember]
        public string SystemID { get; set; }

        /// <summary>
        /// Gets or sets the BelviLix system type.
        /// </summary>
        [DataMember]
        public MagiDefines.EWA_SystemType SystemTypeID { get; set; }

        /// <summary>
        /// Gets the product code.
        /// </summary>
        [DataMember]
        public string ProductCode { get; private set; }

        /// <summary>
        /// Gets the name of the unit's DXF geometry file in the application's temporary folder.
        /// </summary>
        [DataMember]
        public string DxfFileName { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the DXF geometry has been made a block.
        /// </summary>
        public bool DxfBlockCreatedOnce { get; set; }

        /// <summary>
        /// Gets or sets the installation height (mm).
        /// </summary>
        [DataMember]
        public double InstallationHeight_mm { get; set; }

        /// <summary>
        /// Gets or sets what the installer does with the unit.
        /// </summary>
        [DataMember]
        public UpdateActions UpdateAction { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the unit is selected.
        /// </summary>
        [DataMember]
        public bool Selected { get; set; }

        /// <summary>
        /// Gets a value indicating whether this is a duct component rather than a unit.
        /// </summary>
        [DataMember]
        public bool IsComponent { get; protected set; }

        /// <summary>
        /// Gets the length (mm).
        /// </summary>
        [DataMember]
        public double Length { get; private set; }

        /// <summary>
        /// Gets the width (mm).
        /// </summary>
        [DataMember]
        public double Width { get; private set; }

        /// <summary>
        /// Known types for serialization.
        /// </summary>
        /// <returns>Known types.</returns>
        public static List<Type> GetKnownTypes()
        {
            return new List<Type> { typeof(AhuConnection) };
        }

        /// <summary>
        /// Replaces the unit with another one.
        /// </summary>
        /// <param name="newAhu">New unit.</param>
        /// <returns>True if replaced.</returns>
        public abstract bool Replace(PluginAhu newAhu);

        /// <summary>
        /// Saves the unit's data with the unit in the drawing.
        /// </summary>
        public abstract void SaveAhu();

        /// <summary>
        /// Removes the unit from the drawing.
        /// </summary>
        /// <returns>True if removed.</returns>
        public abstract bool Remove();

        /// <summary>
        /// Saves a related unit with the unit.
        /// </summary>
        /// <param name="relatedAhu">Related unit.</param>
        public abstract void SetRelatedAhuId(PluginAhu relatedAhu);

        /// <summary>
        /// Gets the platform name.
        /// </summary>
        /// <returns>Platform name.</returns>
        public abstract string GetPlatform();

        /// <summary>
        /// Gets the platform version.
        /// </summary>
        /// <returns>Major.minor version.</returns>
        public abstract string GetPlatformVersion();

        /// <summary>
        /// Installs the unit to the drawing. The base has no drawing and installs nothing.
        /// </summary>
        /// <returns>True if installed.</returns>
        public virtual bool Install()
        {
            return false;
        }

        /// <summary>
        /// Updates the unit in the drawing with another one. The base has no drawing to update.
        /// </summary>
        /// <param name="copyFrom">Unit that updates this one.</param>
        public virtual void UpdateData(PluginAhu copyFrom)
        {
        }

        /// <summary>
        /// Takes the data that only the drawing knows, the system, from another unit.
        /// </summary>
        /// <param name="copyFrom">Unit to copy from.</param>
        public virtual void UpdateStaticData(PluginAhu copyFrom)
        {
            SystemID = copyFrom.SystemID;
        }

        /// <summary>
        /// Reads the unit's duct components from the drawing. The base has no drawing to read.
        /// </summary>
        public virtual void ReadChildComponents()
        {
        }

        /// <summary>
        /// Makes the configurator input, the air flows and pressure drops of the connections, from the values read to the connections.
        /// </summary>
        /// <param name="separateInletAndOutlet">True to give each connection its own pressure drop; false to sum the pressure drops of an air side to its room side connection.</param>
        public void GetDataFromConnections(bool separateInletAndOutlet)
        {
            AirSides airSides = new AirSides();
            foreach (AhuConnection connection in Connections)
            {
                if (!connection.IsPlug())
                {
                    airSides.AddSystem(connection.SystemID, connection.GetSystemTypeEWA(), connection.Qv_ls, connection.Dp_Pa);
                }
            }

            SetConfiguratorInputValues(airSides, separateInletAndOutlet);
        }

        /// <summary>
        /// Sets the systems, air flows and pressure drops of the ventilation connections from the systems around the unit.
        /// Each connection gets the largest air flow of its air side.
        /// </summary>
        /// <param name="airSides">Systems around the unit.</param>
        /// <param name="separateInletAndOutlet">True to give each connection its own pressure drop; false to sum the pressure drops of an air side to its room side connection.</param>
        public void SetConfiguratorInputValues(AirSides airSides, bool separateInletAndOutlet)
        {
            foreach (AhuConnection connection in Connections)
            {
                MagiDefines.EWA_SystemType type = connection.GetSystemTypeEWA();
                AirSide airSide = airSides.GetAirSide(type);
                if (connection.IsPlug() || airSide == null || !airSide.SystemFound(type))
                {
                    continue;
                }

                connection.SystemID = airSide.GetSystemID(type);
                connection.Qv_ls = airSide.Flow_ls;
                connection.Dp_Pa = airSide.GetPressureDrop_Pa(type, separateInletAndOutlet);
            }
        }

        /// <summary>
        /// Sets the lists also when an object is deserialized, since the constructor is then skipped.
        /// </summary>
        /// <param name="context">Serialization context.</param>
        [OnDeserializing]
        private void OnDeserializingMethod(StreamingContext context)
        {
            InitializeLists();
        }

        private void InitializeLists()
        {
            Connections = new List<AhuConnection>();
            Childs = new List<PluginAhu>();
        }
    }
}
