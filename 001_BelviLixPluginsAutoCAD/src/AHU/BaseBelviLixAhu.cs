using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using BelviLix.Plugins.AutoCAD.Utils;
using BelviLix.Plugins.MagiCOM;
using BelviLix.Plugins.Models;
using Matrix3D = System.Windows.Media.Media3D.Matrix3D;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;
using BelviLix.Plugins.Models.AHU;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Autodesk.AutoCAD.ApplicationServices;
using Core = Autodesk.AutoCAD.ApplicationServices.Core;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using DocumentLockMode = Autodesk.AutoCAD.ApplicationServices.DocumentLockMode;

namespace BelviLix.Plugins.AutoCAD.AHU
{
    using Application = Autodesk.AutoCAD.ApplicationServices.Application;
    /// <summary>
    /// BaseBelviLixAhu
    /// </summary>
    [DataContract]
    [KnownType("GetKnownTypes")]
    public class BaseBelviLixAhu : PluginAhu
    {
        /// <summary>
        /// A handle of an AHU.
        /// This property is serialized.
        /// </summary>
        [DataMember]
        public string Handle { get; set; }

        /// <summary>
        /// A position of an AHU.
        /// This property is serialized.
        /// </summary>
        public Point3D Position { get; set; }

        /// <summary>
        /// A direction of an AHU.
        /// This property is serialized.
        /// </summary>
        public Vector3D Direction { get; set; }

        /// <summary>
        /// A normal of an AHU.
        /// This property is serialized.
        /// </summary>
        public Vector3D Normal { get; set; }

        /// <summary>
        /// A user code of an AHU.
        /// This property is serialized.
        /// </summary>
        [XmlIgnore]
        public string UserCode { get; set; }

        /// <summary>
        /// A custom geometry DXF file name.
        /// This property is serialized.
        /// </summary>
        [XmlIgnore]
        public string CustomPartGeometry_ACAD_BlockName { get; set; }

        /// <summary>
        /// A BelviLix part type.
        /// This property is serialized.
        /// </summary>
        public string MagiPartType { get; set; }

        /// <summary>
        /// A parent ahu attribute name.
        /// </summary>
        public string ParentAhuAttributeName => "/part/custom/plugin_parent_ahu_id";

        /// <summary>
        /// A handle of a related AHU.
        /// This property is serialized.
        /// </summary>
        [DataMember]
        public string RelatedAhusHandle { get; set; }


        /// <summary>
        /// KnowTypes for serialization.
        /// </summary>
        /// <returns>KnowTypes</returns>
        public static new List<Type> GetKnownTypes()
        {
            List<Type> knownTypes = PluginAhu.GetKnownTypes();
            knownTypes.Add(typeof(BaseBelviLixAhu));
            knownTypes.Add(typeof(AutoCADAhuConnection));
            knownTypes.Add(typeof(BelviLixAhuConnection));
            return knownTypes;


        }


        /// <summary>
        /// BaseBelviLixAhu constructor.
        /// </summary>
        public BaseBelviLixAhu()
        {
            InitializeProperties();
        }


        /// <summary>
        /// Method to initialize default values when an object is deserialized.
        /// </summary>
        /// <param name="context">Serialization context</param>
        [OnDeserializing]
        private void OnDeserializingMethod(StreamingContext context)
        {
            InitializeProperties();
        }


        /// <summary>
        /// Reads AHU's JSON data.
        /// </summary>
        /// <param name="handle">A handle of the client AHU</param>
        /// <param name="customerData">Customer data</param>
        /// <returns>AHU's JSON data</returns>
        public static string ReadAhu(string handle, CustomerData customerData)
        {
            return XDataUtils.GetXrecord(handle, customerData.XRecordApplicationName, customerData.XRecordVariableName);
        }


        /// <summary>
        /// Sets a height (z) position of an AHU.
        /// </summary>
        /// <param name="newHeightPosition">A new height position</param>
        /// <returns>True if a height was set, false otherwise</returns>
        public bool SetHeightPosition(double newHeightPosition)
        {
            // The location must be set after the new ACAD custom object is created because
            // animated linear dimensions gets moved incorrectly.
            Position = new Point3D(Position.X, Position.Y, newHeightPosition);
            return true;
        }


        /// <summary>
        /// Gets the AHU from a client
        /// </summary>
        /// <returns>Json data of the client AHU</returns>
        public virtual string GetAhu()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Replaces the AHU with a different one
        /// </summary>
        /// <param name="newAhu">New AHU</param>
        /// <returns>True if it has been replaced successfully, false otherwise</returns>
        public override bool Replace(PluginAhu newAhu)
        {
            var baseAhu = newAhu as BaseBelviLixAhu;

            baseAhu.Position = Position;
            baseAhu.Direction = Direction;
            baseAhu.Normal = Normal;
            baseAhu.InstallationHeight_mm = Position.Z;

            if (Remove())
            {
                baseAhu.UpdateAction = UpdateActions.Replace;
                baseAhu.Selected = false;
                bool installationStatus = baseAhu.InstallToDrw(false, false);
                if (installationStatus)
                {
                    baseAhu.SaveAhu();
                }
                return installationStatus;
            }

            return false;
        }


        /// <summary>
        /// Saves ground data to the client AHU.
        /// </summary>
        public override void SaveAhu()
        {
            if (Handle != string.Empty)
            {
                XDataUtils.SetXrecord(Handle, CustomerData.XRecordApplicationName, CustomerData.XRecordVariableName, GetAhu());
            }
        }


        /// <summary>
        /// Gets a 4x4 transformation matrix of the client AHU.
        /// </summary>
        /// <returns>AHU's transformation matrix</returns>
        public Matrix3D GetTransformationMatrix()
        {
            return ACADUtils.GetTransformationMatrix(Position, Direction, Normal);
        }

        /// <summary>
        /// Removes the client AHU.
        /// </summary>
        /// <returns>True if it was removed successfully, false otherwise</returns>
        public override bool Remove()
        {
            if (Handle == string.Empty) { return false; }

            var handles = new AcadHandlesList();
            handles.Add(Handle);

            MagiComUtils.GetMagiComUtilsInstance().ErasePart(handles);

            return true;
        }


        /// <summary>
        /// Get an application temporary file path.
        /// </summary>
        /// <param name="fileName">file name</param>
        /// <param name="applicationName">application name</param>
        /// <returns></returns>
        public string GetApplicationTempFilePath(string fileName, string applicationName)
        {
            string temporaryDirectory = Path.GetTempPath() + applicationName;

            try
            {
                if (!Directory.Exists(temporaryDirectory))
                {
                    Directory.CreateDirectory(temporaryDirectory);
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }

            return temporaryDirectory + "\\" + fileName;
        }


        /// <summary>
        /// Loads BelviLix attributes data.
        /// </summary>
        public void LoadBelviLixAttributes()
        {
            if (!AcadHandlesList.IsRealAcadHandle(Handle)) { return; }

            MagiComUtils magiComUtils = MagiComUtils.GetMagiComUtilsInstance();

            Position = magiComUtils.GetPartAttribute<Point3D>(Handle, "/part/position/wcs");
            Direction = magiComUtils.GetPartAttribute<Vector3D>(Handle, "/part/direction/wcs");
            Normal = magiComUtils.GetPartAttribute<Vector3D>(Handle, "/part/normal/wcs");
            SystemID = magiComUtils.GetPartAttribute<string>(Handle, "/part/system/id");
            UserCode = magiComUtils.GetPartAttribute<string>(Handle, "/part/usercode");

            foreach (var connection in Connections)
            {
                var belviLixConnection = connection as BelviLixAhuConnection;
                if (belviLixConnection != null)
                    belviLixConnection.LoadBelviLixAttributes();
            }
        }


        /// <summary>
        /// Creates client AHU with connections to drawing.
        /// </summary>
        /// <param name="convertUCS">If true converts UCS to WCS</param>
        /// <returns>True if the AHU was created succesfully, false otherwise</returns>
        public bool CreateCustomObjectWithConnections(bool convertUCS = true)
        {

            MagiComUtils magiComUtils = MagiComUtils.GetMagiComUtilsInstance();

            AcadHandlesList createdConnectionStubs = new AcadHandlesList();

            SetHeightPosition(InstallationHeight_mm);

            if (convertUCS)
            {
                Direction = new Vector3D(1, 0, 0);
                Normal = new Vector3D(0, 0, 1);
            }

            Handle = magiComUtils.CreateCustomObject(SystemID,
                                                     convertUCS ? ACADUtils.TransformByUCSNoInverse(Position)
                                                                : Position,
                                                     convertUCS ? ACADUtils.TransformByUCS(Direction)
                                                                : Direction,
                                                     Normal,
                                                     MagiPartType,
                                                     ProductCode,
                                                     "0");

            if (!AcadHandlesList.IsRealAcadHandle(Handle)) { return false; }


            if (!SetGeometryForTheCustomObject())
            {
                return false;
            }

            //Get connections for update (BelviLix notation, assuming one supply, one extract etc.)

            var connectionData = new Dictionary<string, List<AhuConnection>>();

            List<AhuConnection> supplyConnections = Connections.FindAll(connection => connection.SystemType == "supply" && !connection.IsPlug());
            connectionData.Add("supply", supplyConnections);

            var extractConnections = Connections.FindAll(connection => connection.SystemType == "extract" && !connection.IsPlug());
            connectionData.Add("extract", extractConnections);

            var outdoorConnections = Connections.FindAll(connection => connection.SystemType == "outdoor" && !connection.IsPlug());
            connectionData.Add("outdoor", outdoorConnections);

            var exhaustConnections = Connections.FindAll(connection => connection.SystemType == "exhaust" && !connection.IsPlug());
            connectionData.Add("exhaust", exhaustConnections);

            var plugConnections = Connections.FindAll(connection => connection.IsPlug());
            connectionData.Add("plug", plugConnections);

            var heatingConnections = Connections.FindAll(connection => connection.SystemType == "heating_inlet");
            var heatingOutletConnections = Connections.FindAll(connection => connection.SystemType == "heating_outlet");
            heatingConnections.AddRange(heatingOutletConnections);
            connectionData.Add("heating", heatingConnections);

            var coolingConnections = Connections.FindAll(connection => connection.SystemType == "cooling_inlet");
            var coolingOutletConnections = Connections.FindAll(connection => connection.SystemType == "cooling_outlet");
            coolingConnections.AddRange(coolingOutletConnections);
            connectionData.Add("cooling", coolingConnections);


            //Create connections to drawing
            var wcsTransformationMatrix = GetTransformationMatrix();
            foreach (var typeConnectionsPair in connectionData)
            {
                var productType = string.Empty;

                // Go through connections in different type lists if connections exist
                if (typeConnectionsPair.Value.Count > 0)
                {
                    // Gets the first connection type
                    var firstConnection = (BelviLixAhuConnection)typeConnectionsPair.Value[0];

                    // Updating all connections of the type
                    foreach (BelviLixAhuConnection connection in typeConnectionsPair.Value)
                    {
                        connection.UpdateWCS(wcsTransformationMatrix, convertUCS);
                    }

                    // Duct with Plug? Duct with multiple supplies or extracts? or Heating/Cooling coil
                    if (firstConnection.ConnectionType == "duct")
                    {
                        // Duct with multiple supplies or extracts?
                        if (IsComponent && typeConnectionsPair.Value.FindAll(conn => conn.ConnectionStatus).Count > 1)
                        {
                            productType = "NBranch";
                        }
                        // Duct with Plug?
                        else if (typeConnectionsPair.Key == "plug")
                        {
                            productType = "Plug";
                        }
                        else
                        {
                            productType = "Fan";
                        }
                    }
                    // Heating/Cooling coil
                    else
                    {
                        productType = "HeatingDevice";
                    }

                    // Ignore disconnected connections
                    var ConnectedConnections = new List<BelviLixAhuConnection>();
                    foreach (var connection in typeConnectionsPair.Value)
                    {
                        if (connection.ConnectionStatus)
                        {
                            ConnectedConnections.Add((BelviLixAhuConnection)connection);
                        }
                    }


                    if (productType == "Fan" || productType == "Plug")
                    {
                        // Create a connection object for each connection
                        // If AHU has multiple connections, there's need for connection object per connection
                        foreach (var connection in ConnectedConnections)
                        {
                            var multipleConnectionOrCircuitConnections = new List<BelviLixAhuConnection>();
                            multipleConnectionOrCircuitConnections.Add(connection);

                            // Create new connection object for each connection per app type #Fan or #N-branch or #heatingdevice
                            string connectionHandle = magiComUtils.CreateConnectionStub(productType, Handle, int.Parse(connection.SystemID),
                                                                                        -1, String.Empty, 0, 0, 0, 0, 0,
                                                                                        connection.SoundGeneration_dB, connection.SoundAttenuation_dB,
                                                                                        TypeConversion.ConvertCollectionToCollectionOf<BelviLixAhuConnection, IBelviLixConnectionStub>(multipleConnectionOrCircuitConnections));

                            createdConnectionStubs.Add(connectionHandle);
                            connection.Handle = connectionHandle;

                            // Set air flow limits for duct connection
                            if (connection.SystemType != "outdoor" && connection.SystemType != "exhaust")
                            {
                                connection.SetAirFlowLimits();
                            }
                        }

                        continue;
                    }


                    // N-branch? - all supply/extract during same connection
                    if (productType == "NBranch")
                    {
                        var multipleConnectionOrCircuitConnections = new List<BelviLixAhuConnection>();
                        foreach (var connection in ConnectedConnections)
                        {
                            multipleConnectionOrCircuitConnections.Add(connection);
                        }

                        string connectionHandle = magiComUtils.CreateConnectionStub(productType, Handle, int.Parse(multipleConnectionOrCircuitConnections[0].SystemID),
                                                      -1, String.Empty, 0, multipleConnectionOrCircuitConnections[0].Dp_Pa, 0, 0, 0,
                                                      multipleConnectionOrCircuitConnections[0].SoundGeneration_dB, multipleConnectionOrCircuitConnections[0].SoundAttenuation_dB,
                                                      TypeConversion.ConvertCollectionToCollectionOf<BelviLixAhuConnection, IBelviLixConnectionStub>(multipleConnectionOrCircuitConnections));


                        //set air flow limits for n-branch points
                        if (firstConnection.SystemType != "outdoor" && firstConnection.SystemType != "exhaust")
                        {
                            try
                            {
                                magiComUtils.SetAirFlowLimits(connectionHandle, firstConnection.Qv_MinLimit_ls, firstConnection.Qv_MaxLimit_ls, firstConnection.Qv_LimitErrorMsg);
                            }
                            catch (Exception) { }
                        }

                        createdConnectionStubs.Add(connectionHandle);

                        // For now, when n-branch is used only two connectios are allowed
                        multipleConnectionOrCircuitConnections[0].Handle = connectionHandle;
                        multipleConnectionOrCircuitConnections[1].Handle = connectionHandle;


                    }
                    // Heating/Cooling device - multiple connections also!
                    else if (productType == "HeatingDevice" && ConnectedConnections.Count > 0)
                    {
                        var multipleConnectionOrCircuitConnections = new List<BelviLixAhuConnection>();
                        foreach (var connection in ConnectedConnections)
                        {
                            multipleConnectionOrCircuitConnections.Add(connection);
                        }

                        string connectionHandle = magiComUtils.CreateConnectionStub(
                            productType, 
                            Handle, 
                            int.Parse(firstConnection.SystemID), 
                            -1, 
                            String.Empty, 
                            firstConnection.Qv_ls, 
                            firstConnection.Dp_Pa, 
                            0, 
                            0, 
                            0,
                            firstConnection.SoundGeneration_dB,
                            firstConnection.SoundAttenuation_dB,
                            TypeConversion.ConvertCollectionToCollectionOf<BelviLixAhuConnection, IBelviLixConnectionStub>(multipleConnectionOrCircuitConnections));

                        createdConnectionStubs.Add(connectionHandle);

                        firstConnection.Handle = connectionHandle;
                    }


                }
            }


            magiComUtils.CreateProductPackage(Handle, createdConnectionStubs, "All", "Hide", "Main", string.Empty);


            return AcadHandlesList.IsRealAcadHandle(Handle);

        }


        private bool SetGeometryForTheCustomObject()
        {
            // Set custom geometry (dwg, activeX and presentation blocks require that)
            var magiComUtils = MagiComUtils.GetMagiComUtilsInstance();

            Point3D extentsPoint1 = new Point3D();
            Point3D extentsPoint2 = new Point3D();
            bool extentsGetStatus = false;

            if (!string.IsNullOrEmpty(CustomPartGeometry_ACAD_BlockName))
            {
                magiComUtils.SetGeometryForCustomObject_ACAD_Block(Handle, CustomPartGeometry_ACAD_BlockName);
                extentsGetStatus = ACADUtils.GetBlockExtentsBlockByName(CustomPartGeometry_ACAD_BlockName, ref extentsPoint1, ref extentsPoint2);
            }


            if (extentsGetStatus)
            {
                magiComUtils.SetPartCustomExtents(Handle, extentsPoint1, extentsPoint2);
            }

            return true;
        }

        /// <summary>
        /// Copies handles to new object.
        /// </summary>
        /// <param name="copyFrom">BaseBelviLixAHU where to handles are copied from</param>
        /// <exception cref="System.Exception">Handles cannot be copied if no same ids found</exception>
        protected void CopyConnectionHandles(BaseBelviLixAhu copyFrom)
        {
            foreach (AhuConnection connection in Connections)
            {
                BelviLixAhuConnection newConnect = (BelviLixAhuConnection)copyFrom.Connections.Find(conn => conn.SystemTypeID == connection.SystemTypeID);
                if (newConnect == null) { throw new System.Exception("Could not find connection handle."); }

                ((BelviLixAhuConnection)connection).Handle = newConnect.Handle;
            }
        }

        /// <summary>
        /// Moves AHU to another location and/or rotates it.
        /// </summary>
        /// <param name="applyInstallationHeight">When true, adjust new position based on InstallationHeight</param>
        /// <param name="eraseOnCancel">When true, as in an install, a cancelled move erases the AHU and its connections; otherwise it stays where it was</param>
        /// <returns>True if moved successfully, false otherwise</returns>
        public bool Move(bool applyInstallationHeight = true, bool eraseOnCancel = true)
        {
            MagiComUtils magiComUtils = MagiComUtils.GetMagiComUtilsInstance();
            var initialPositionZ = Position.Z;

            var objects = magiComUtils.GetPackagePartList(Handle);
            objects.Add(Handle);

            Position = magiComUtils.GetPartAttribute<Point3D>(Handle, "/part/position/wcs");

            if (JigglerUtils.Jigg(objects, Position) != JigglerUtils.JigglingResult.JigglingResultOk)
            {
                if (!eraseOnCancel) { return false; }
                magiComUtils.ErasePart(objects);
                Handle = string.Empty;   // set handle empty even if deleted from the drawing
                return false;
            }
            else
            {
                LoadBelviLixAttributes();
            }

            if (applyInstallationHeight)
            {
                var point = new Point3D(Position.X, Position.Y, initialPositionZ);

                // Move AHU to specific location
                magiComUtils.MovePart(new AcadHandlesList(Handle),
                    Position,
                    Direction,
                    Normal,
                    point,
                    Direction,
                    Normal);
                Position = point;
            }

            // Update all connections to WCS
            Matrix3D wcsTransformation = GetTransformationMatrix();
            foreach (AhuConnection connection in Connections)
            {
                var ahuConnection = connection as AutoCADAhuConnection;
                if (ahuConnection != null)
                    ahuConnection.UpdateWCS(wcsTransformation, true);
            }
            return true;
        }


        /// <summary>
        /// Saves related Ahu handle to AHU.
        /// </summary>
        /// <param name="relatedAhu">A related AHU</param>
        public override void SetRelatedAhuId(PluginAhu relatedAhu)
        {
            if (relatedAhu is BaseBelviLixAhu)
            {
                var baseBelviLixAhu = relatedAhu as BaseBelviLixAhu;
                RelatedAhusHandle = baseBelviLixAhu.Handle;
                SaveAhu();
            }
        }


        /// <summary>
        /// Gets offset and installation height
        /// </summary>
        public void GetOffset()
        {
            double newOffsetValue = Math.Round(Position.Z, 1);

            // Prevent -0 http://bit.ly/1B1Tpkc
            if (Math.Abs(newOffsetValue) > 0.001)
            {
                InstallationHeight_mm = newOffsetValue;
            }
            else
            {
                InstallationHeight_mm = 0;
            }

        }

        /// <summary>
        /// Gets Platform name
        /// </summary>
        /// <returns>Platform name</returns>
        public override string GetPlatform()
        {
            return "AutoCAD";
        }

        /// <summary>
        /// Get Platform version
        /// Only major and minor versions are supported
        /// </summary>
        /// <returns></returns>
        public override string GetPlatformVersion()
        {
            return $"{Core.Application.Version.Major.ToString()}.{Core.Application.Version.Minor.ToString()}";
        }

        #region virtual protected methods
        /// <summary>
        /// Shows the AHU in the drawing.
        /// </summary>
        /// <param name="move">When true, moves AHU, otherwise not.</param>
        /// <returns>True if shown successfully, otherwise false</returns>
        protected virtual bool InstallToDrw(bool move, bool convertUCS = true)
        { return false; }
        #endregion

        #region protected methods
        /// <summary>
        /// Create AutoCAD block from dxf file.
        /// </summary>
        /// <param name="applicationName"> name of the application which is using the method </param>
        /// <returns> block handle if block creation and insertion to drawing did not fail. </returns>
        protected string CreateACADBlockFromDXF(string applicationName)
        {
            string blockHandle = string.Empty;
            var partDrawing = Application.DocumentManager.MdiActiveDocument;
            using (Application.DocumentManager.MdiActiveDocument.LockDocument(DocumentLockMode.ProtectedAutoWrite, null, null, true))
            {
                using (var tr = partDrawing.TransactionManager.StartTransaction())
                {
                    CustomPartGeometry_ACAD_BlockName = ACADUtils.GetSafeBlockNameFromDxfFileName(DxfFileName);
                    var wanted_BlockName_BlockHandle = ACADUtils.FindBlockByName(CustomPartGeometry_ACAD_BlockName);

                    blockHandle = ACADUtils.InsertDxfBlock(GetApplicationTempFilePath(DxfFileName, applicationName), CustomPartGeometry_ACAD_BlockName);

                    if (!AcadHandlesList.IsRealAcadHandle(wanted_BlockName_BlockHandle) && blockHandle == string.Empty)
                    {
                        CustomPartGeometry_ACAD_BlockName = string.Empty;
                        tr.Abort();
                        return blockHandle;
                    }
                    tr.Commit();
                }
            }

            return blockHandle;
        }


        /// <summary>
        /// Insert a block to a pure AutoCAD without BelviLix
        /// </summary>
        /// <param name="blockHandle"> block handle to be inserted to the drawing </param>
        protected bool InstallToPureAutoCAD(string blockHandle, string jsonData)
        {
            Point3d point = new Point3d(0, 0, 0);

            Handle = ACADUtils.InsertBlockToDrawing(point, blockHandle);

            XDataUtils.SetXrecord(Handle, CustomerData.XRecordApplicationName, CustomerData.XRecordVariableName, jsonData);

            if (JigglerUtils.Jigg(new AcadHandlesList(Handle), new Point3D(0, 0, 0)) != JigglerUtils.JigglingResult.JigglingResultOk) { return false; }
            return true;

        }
        #endregion

        #region private methods
        /// <summary>
        /// Initializes properties
        /// </summary>
        private void InitializeProperties()
        {
            Handle = string.Empty;
            Position = new Point3D(0, 0, 0);
            Direction = new Vector3D(1, 0, 0);
            Normal = new Vector3D(0, 0, 1);
            SystemID = string.Empty;
            SystemTypeID = (MagiDefines.EWA_SystemType)(-1);
            UserCode = string.Empty;
            CustomPartGeometry_ACAD_BlockName = string.Empty;
            MagiPartType = string.Empty;
        }
        #endregion
    }
}
