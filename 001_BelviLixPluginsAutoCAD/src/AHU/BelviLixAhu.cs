using System;
using Autodesk.AutoCAD.Geometry;
using BelviLix.Plugins.AutoCAD.Utils;
using BelviLix.Plugins.MagiCOM;
using Matrix3D = System.Windows.Media.Media3D.Matrix3D;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;
using BelviLix.Plugins.Models.AHU;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace BelviLix.Plugins.AutoCAD.AHU
{
    /// <summary>
    /// BelviLixAhu
    /// </summary>
    [DataContract]
    [KnownType("GetKnownTypes")]
    public class BelviLixAhu : BaseBelviLixAhu
    {

        /// <summary>
        /// KnowTypes for serialization.
        /// </summary>
        /// <returns>KnowTypes</returns>
        public new static List<Type> GetKnownTypes()
        {
            List<Type> knownTypes = BaseBelviLixAhu.GetKnownTypes();
            knownTypes.Add(typeof(BelviLixAhu));
            knownTypes.Add(typeof(BelviLixAhuComponent));
            return knownTypes;
        }


        /// <summary>
        /// BelviLixAhu constructor.
        /// </summary>
        public BelviLixAhu()
        {
            InitializeProperties();
        }


        /// <summary>
        /// Initializes properties
        /// </summary>
        public void InitializeProperties()
        {
            if (CustomerData != null)
            {
                MagiPartType = $"{CustomerData.Customer} AHU";
            }
            else
            {
                MagiPartType = "BelviLix Air Handling Unit";
            }
        }


        /// <summary>
        /// Method to initialize default values when an object is deserialized.
        /// NOTE! When the Read method for this class is called, the deserialize constructor is skipped because Read() uses reflection to create objects.
        /// For this reason, deserialize constructor cannot set default values.
        /// By marking this method as OnDeserializingMethod, it gets called when deserialization begins.
        /// </summary>
        /// <param name="context">Serialization context</param>
        [OnDeserializing]
        private void OnDeserializingMethod(StreamingContext context)
        {
            InitializeProperties();
        }


        /// <summary>
        /// Installs AHU and saves it with the unit in the drawing, then installs each of its duct components as a component is
        /// </summary>
        /// <returns>True if the AHU has been installed successfully, false otherwise</returns>
        public override bool Install()
        {
            Position = new Point3D(0, 0, 0);
            if (!InstallToDrw(true)) { return false; }
            SaveAhu();
            Childs.ForEach(child => child.Install());
            return true;
        }


        /// <summary>
        /// Updates an AHU with new one IN THE DRAWING.
        /// </summary>
        /// <param name="copyFrom">AHU that updates the current</param>
        public override void UpdateData(PluginAhu copyFrom)
        {
            var ahu = (BelviLixAhu)copyFrom;

            ahu.Handle = Handle;

            // New AHU must have connection handles from the old
            ahu.CopyConnectionHandles(this);
            Connections = ahu.Connections;

            ahu.SaveAhu();

            // Update BelviLix data for connections of the drawing AHU cause the client AHU
            // has been installed to the drawing (in the initial phase the update action was NONE).
            // BelviLix data - connection dimension and system.
            // Two-phased updates are not supported cause the code is tidier
            foreach (BelviLixAhuConnection connection in Connections)
            {
                if (connection.ConnectionType == "duct")
                {
                    connection.WriteConnectionStubDuctData();
                }
                else if (connection.ConnectionType == "pipe")
                {
                    connection.WriteConnectionStubPipeData();
                }

            }


            UpdateAction = UpdateActions.Update;
            Selected = false;

            // Update all values from drawing to the client AHU
            copyFrom.UpdateAction = UpdateAction;
            copyFrom.Selected = false;

        }


        /// <summary>
        /// Updates an AHU with new one IN THE CLIENT.
        /// </summary>
        /// <param name="copyFrom">AHU that updates the current</param>
		public override void UpdateStaticData(PluginAhu copyFrom)
        {
            var ahu = (BelviLixAhu)copyFrom;

            RelatedAhusHandle = ahu.RelatedAhusHandle;
            SystemID = ahu.SystemID;

        }


        /// <summary>
        /// Removes children of the client AHU.
        /// </summary>
        /// <param name="onlyManualUpdated"></param>
        public void RemoveChildren(bool onlyManualUpdated = false)
        {
            for (int i = Childs.Count - 1; i >= 0; i--)
            {
                var child = (BelviLixAhuComponent)Childs[i];
                if ((onlyManualUpdated && child.UpdateAction == UpdateActions.ManuallyUpdate) || !onlyManualUpdated)
                {
                    if (child.Remove())
                    {
                        Childs.RemoveAt(i);
                    }
                    else
                    {
                        throw new Exception("Failed to remove external duct component from the drawing.");
                    }
                }
            }
        }


        /// <summary>
        /// Reads children of the client AHU.
        /// </summary>
        public override void ReadChildComponents()
        {
            Childs.Clear();
            try
            {
                var productInfoDict = new Dictionary<string, string>();
                var handles = MagiComUtils.GetMagiComUtilsInstance().FindParts("BelviLix Component", "MAGIPathwayDevice", productInfoDict);
                foreach (var handle in handles)
                {
                    var parentHandleProp = MagiComUtils.GetMagiComUtilsInstance().GetPartAttribute<string>(handle, ParentAhuAttributeName);

                    if (parentHandleProp == Handle)
                    {
                        var child = BelviLixAhuComponent.CreateAhu(ReadAhu(handle, CustomerData));
                        child.CustomerData = CustomerData;

                        if (child.Handle == string.Empty)
                        {
                            child.Handle = handle;
                        }
                        Childs.Add(child);
                    }
                }
            }
            catch (Exception) { }
        }


        /// <summary>
        /// Tells if AHU's connections are connected to something on the drawing
        /// </summary>
        /// <returns>True if it's connected, false otherwise</returns>
        public bool IsConnectedToDucts()
        {
            bool isAllConnected = true;
            MagiComUtils magiComUtils = MagiComUtils.GetMagiComUtilsInstance();

            foreach (BelviLixAhuConnection connection in Connections.Where(c => c.ConnectionStatus)) //these must be checked
            {
                string connectedToID = magiComUtils.GetPartAttribute<string>(connection.Handle, "/Part/Connection[0]/ConnectedTo");
                if (string.IsNullOrEmpty(connectedToID) || connectedToID.Equals("0"))
                {
                    isAllConnected = false;
                    break;
                }
            }
            return isAllConnected;
        }


        /// <summary>
        /// Tells if AHU's duct connections were calculated
        /// </summary>
        /// <returns>True if they were, false otherwise</returns>
        public bool IsCalculated()
        {
            var supplyExtractConnections = Connections.FindAll(conn => conn.ConnectionType.Contains("duct"));
            const double Tolerance = 0.001;
            foreach (AhuConnection connection in supplyExtractConnections)
            {
                if (Math.Abs(connection.Dp_Pa) < Tolerance)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the AHU from a client
        /// </summary>
        /// <returns>Json data of the client AHU</returns>
        public override string GetAhu()
        {
            return JSonSerializeUtils.SerializeObject(this);
        }

        /// <summary>
        /// Creates the client AHU
        /// </summary>
        /// <param name="obj_data">Json data of the client AHU</param>
        /// <returns>AHU</returns>
        internal static BelviLixAhu CreateAhu(string obj_data)
        {
            return JSonSerializeUtils.DeserializeObject<BelviLixAhu>(obj_data);
        }

        /// <summary>
        /// Shows the AHU in the drawing.
        /// </summary>
        /// <param name="move">When true, moves AHU, otherwise not.</param>
        /// <returns>True if shown successfully, otherwise false</returns>
        protected override bool InstallToDrw(bool move, bool convertUCS = true)
        {
            string blockHandle = CreateACADBlockFromDXF(CustomerData.ApplicationName);

            if (blockHandle == string.Empty) { return false; }

            if (MagiComUtils.GetMagiComUtilsInstance().IsBelviLixLoaded(20130400))
            {
                if (CreateCustomObjectWithConnections(convertUCS))
                {
                    foreach (PluginAhu child in Childs)
                    {
                        try
                        {
                            ((BelviLixAhuComponent)child).ParentHandle = Handle;
                        }
                        catch (Exception) { }
                    }
                    return !move || Move();
                }
            }
            else
            {
                return InstallToPureAutoCAD(blockHandle, GetAhu());
            }
            return false;
        }

    }
}
