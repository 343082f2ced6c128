/*
 * Builds a roof inlet under a selected roof cowl and connects the two with ducts. Each public
 * method first resolves the inlet's product and variant record IDs in the QPD database, then
 * positions its connection stubs relative to the cowl. `UpdateInletConnectionData` and
 * `CalculateInletConnPosition` rotate and move each connection.
 * `DetermineSystemTypeForInletConnection` assigns each connection to exhaust or outdoor air by
 * distance. The methods then create the inlet object, its connection stubs and one duct per cowl
 * connection. Each handle is added to the caller's list as it is created, so a run that stops part
 * way still leaves the handles made so far in the list.
 */
using BelviLix.Plugins.AutoCAD.Utils;
using BelviLix.Plugins.Models;
using static BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.MagiCOM;
using BelviLix.Plugins.QPD;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;

namespace BelviLix.Plugins.AutoCAD.Ventilation
{
    /// <summary>
    /// Holds no drawing state of its own; every call reads the cowl and the QPD records again, and
    /// all results go into the handle list passed by reference.
    /// </summary>
    public class RoofInletService
    {
        /// <summary>
        /// QPD table number used both to fetch the inlet's geometry stream by product ID and to
        /// position on the variant record whose attributes are read afterwards.
        /// </summary>
        private const uint AirDeviceGeomTable = 5724225;
        /// <summary>
        /// Attribute read from the current QPD record once the variant record has been fetched; its
        /// string tells GetPartConnections and the geometry setter which connections to use.
        /// </summary>
        private const short AirDeviceConnectionListAttribute = 1507;
        /// <summary>
        /// Compared with magiComUtils.GetVersion(); only at or above it is the inlet registered in
        /// the project and its stubs linked to the product.
        /// </summary>
        private const int ComLinkMinimumVersion = 20200800;

        private QPDManager qpdManager;
        private MagiComUtils magiComUtils;
        private VentilationACADService ventilationService;

        public RoofInletService(QPDManager manager, VentilationACADService ventService)
        {
            qpdManager = manager;
            // The MagiCOM helper comes from its shared instance getter rather than from the
            // caller, unlike the other two collaborators.
            magiComUtils = MagiComUtils.GetMagiComUtilsInstance();
            ventilationService = ventService;
        }

        /// <summary>
        /// Creates roof inlet with two connectors or one connector. Roof cowl connector is shorter than inlet's.
        /// </summary>
        /// <param name="roofCowl">Roof cowl</param>
        /// <param name="cowlHandle">AutoCAD handle of selected roof cowl</param>
        /// <param name="list">List of AutoCAD created handles</param>
        public bool CreateRoofInlet(AirDevicePackage roofCowl, string cowlHandle, ref AcadHandlesList list)
        {
            // Vertical gap, in drawing units, left between the cowl connection and the inlet and
            // between each up-facing inlet connection and its cowl connection.
            const int inletDist = 2;
            // The number of cowl connections picks the mode: 2 means a second (outdoor) connection
            // exists and two stubs and ducts are made, any other count gives one stub and one
            // duct.
            int cowlConnCount = magiComUtils.GetPartAttribute<int>(cowlHandle, "count(/part/connection)");

            string codeAll = roofCowl.Inlet.GetAirDeviceProductCodeAll();
            string variantCodeAll = roofCowl.Inlet.Variant.GetAirDeviceProductCodeAll();
            // The product ID is looked up while excluding the customer application value; the
            // variant ID lookup below passes true and an empty string instead.
            roofCowl.Inlet.ID = qpdManager.FindRecordIDWithProductCode(codeAll, roofCowl.Inlet.Class, false, CustomerSpecificData.QPDExcludeApplicationValue);
            roofCowl.Inlet.Variant.ID = qpdManager.FindRecordIDWithProductCode(variantCodeAll, roofCowl.Inlet.Class, true, "");

            // The geometry stream is fetched by the product ID, while the following FetchEqualRec
            // positions the QPD manager on the variant record; the attribute, curve and dimension
            // reads after it depend on that current record.
            MemoryStream geomStream = qpdManager.GetQmodelStreamForRecord(AirDeviceGeomTable, roofCowl.Inlet.ID);
            List<BelviLixConnectionStub> inletConns = new List<BelviLixConnectionStub>();

            if (qpdManager.FetchEqualRec(AirDeviceGeomTable, roofCowl.Inlet.Variant.ID))
            {
                string inletConnectionIndexes = qpdManager.GetStringAttribute(AirDeviceConnectionListAttribute);
                // This method passes 100 and 799 as the last two arguments, where the
                // combination-cowl method passes 0 and 1000.
                inletConns = ventilationService.GetPartConnections(ref geomStream, inletConnectionIndexes, roofCowl.Devices[0].Class, 100, 799);

                DpCurve dpCurve = qpdManager.GetDpCurveAttribute();
                Point3D cowlConnPos = magiComUtils.GetPartAttribute<Point3D>(cowlHandle, "/part/position/wcs");
                PartConnectionData cowlConnData = magiComUtils.GetPartConnectionData(cowlHandle, 0);
                Point3D? outdoorCowlConnPos = null;
                if (cowlConnCount == 2)
                {
                    // Connection index 1 is the second cowl connection; it is only read when the
                    // cowl has two, otherwise outdoorCowlConnPos stays null and every inlet
                    // connection is treated as exhaust.
                    outdoorCowlConnPos = magiComUtils.GetPartAttribute<Point3D>(cowlHandle, "/part/connection[1]/position/wcs");
                }
                // The inlet takes the X and Y of the cowl's part position but the Z of its first
                // connection, lowered by inletDist; e.g. connection Z 3000 gives inlet Z 2998.
                Point3D inletPos = new Point3D(cowlConnPos.X, cowlConnPos.Y, cowlConnData.Position.Z - inletDist);
                // The object points straight down; its normal is the X axis for a two-connection
                // cowl and otherwise follows the cowl connection's normal.
                string acadInletHandle = magiComUtils.CreateCustomObject(roofCowl.IncludesExhaustDevice ? roofCowl.ExhaustSystemID : roofCowl.OutdoorSystemID, inletPos,
                    new Vector3D(0, 0, -1), cowlConnCount == 2 ? new Vector3D(1, 0, 0) : cowlConnData.Normal, "Roof inlet", variantCodeAll, "0");
                if (acadInletHandle != string.Empty)
                {
                    list.Add(acadInletHandle);
                    magiComUtils.SetGeometryForCustomObject_QModel(acadInletHandle, geomStream, inletConnectionIndexes);

                    // The direction is read back from the created object, so the rotation applied
                    // to the connections matches what the drawing actually holds.
                    Vector3D inletConnDirDrw = ACADUtils.TransformByUCS(magiComUtils.GetPartAttribute<Vector3D>(acadInletHandle, "/part/direction/wcs"));
                    BelviLixConnectionStub inletConn = new BelviLixConnectionStub();
                    BelviLixConnectionStub inletConn2 = new BelviLixConnectionStub();

                    List<BelviLixConnectionStub> connectionA = new List<BelviLixConnectionStub>();
                    List<BelviLixConnectionStub> connectionB = new List<BelviLixConnectionStub>();
                    double dim1 = 0;
                    double dim2 = 0;
                    int shapeID = 0;
                    // Acts as a small state machine: 1 until the first up-facing connection is
                    // met, then 2, so the first upward connection opens group A and later ones go
                    // to group B.
                    int filters = 1;

                    // If the dimension data cannot be read, no connection is updated or grouped,
                    // and inletConn and inletConn2 stay as empty stubs.
                    if (qpdManager.GetConnectionInfoFromAirDeviceDimData(ref shapeID, ref dim1, ref dim2))
                    {
                        //Update inlet connection data
                        foreach (BelviLixConnectionStub conn in inletConns)
                        {
                            if (cowlConnCount == 2)
                            {
                                UpdateInletConnectionData(conn, cowlConnData, outdoorCowlConnPos, inletConnDirDrw, inletPos, inletDist, dim1, dim2, shapeID);
                            }
                            else
                            {
                                UpdateInletConnectionData(conn, cowlConnData, null, inletConnDirDrw, inletPos, inletDist, dim1, dim2, shapeID);
                            }

                            // The exact Equals test works because UpdateInletConnectionData rounds
                            // each direction component to a whole number first.
                            if ((conn.Direction.Equals(new Vector3D(0, 0, 1))) && filters == 1)
                            {
                                inletConn = conn;
                                connectionA.Add(conn);
                                filters = 2;
                            }
                            else if (conn.Direction.Equals(new Vector3D(0, 0, 1)) && filters == 2)
                            {
                                inletConn2 = conn;
                                connectionB.Add(conn);
                            }

                            else if (cowlConnCount == 2)
                            {
                                double Dist1 = ACADUtils.CalculateDistance(conn.Position, inletConn.Position);
                                double Dist2 = ACADUtils.CalculateDistance(conn.Position, inletConn2.Position);
                                if (Dist1 < Dist2)
                                {
                                    connectionA.Add(conn);
                                }
                                else
                                {
                                    connectionB.Add(conn);
                                }
                            }
                        }
                    }

                    // Fallback flow and pressure-drop reference values, replaced only when the
                    // curve exists and both of its values are positive.
                    double flowref = 5000;
                    double dpref = 0.00001;
                    if (dpCurve != null && dpCurve.FlowRef > 0 && dpCurve.DpRef > 0)
                    {
                        flowref = dpCurve.FlowRef;
                        dpref = dpCurve.DpRef;
                    }
                    List<double> attenuation = qpdManager.GetAttenuationAttribute();
                    string systemId = roofCowl.IncludesExhaustDevice ? roofCowl.ExhaustSystemID : roofCowl.OutdoorSystemID;
                    // The system type follows the same exhaust/outdoor choice as the system ID on
                    // the line above, so both always describe the same system.
                    int systemTypeId = roofCowl.IncludesExhaustDevice ? (int)MagiDefines.EWA_SystemType.SYS_EXA : (int)MagiDefines.EWA_SystemType.SYS_OUT;
                    string newStubHandle = string.Empty;
                    string newStubHandle2 = string.Empty;
                    var version = magiComUtils.GetVersion();
                    bool canUseComLink = version >= ComLinkMinimumVersion;

                    if (canUseComLink)
                    {
                        // Registration happens before the stubs are created and does not depend on
                        // whether they succeed.
                        magiComUtils.AddDeviceToBelviLixProject(CustomerSpecificData.QpdDBFilename, "dOtherComponentType", "PLUGIN", roofCowl.Inlet.ID, roofCowl.Inlet.Variant.ID);
                    }
                    if (cowlConnCount == 2)
                    {
                        // In two-connection mode both stubs carry the same system ID and type;
                        // only their connection lists differ.
                        newStubHandle = magiComUtils.CreateConnectionStub("Component", acadInletHandle, connectionA, Convert.ToInt32(systemId), systemTypeId, string.Empty,
                            0, 0, flowref, dpref, 0, null, attenuation);
                        newStubHandle2 = magiComUtils.CreateConnectionStub("Component", acadInletHandle, connectionB, Convert.ToInt32(systemId), systemTypeId, string.Empty,
                            0, 0, flowref, dpref, 0, null, attenuation);
                        if (canUseComLink)
                        {
                            magiComUtils.LinkStubToProduct(newStubHandle, roofCowl.Inlet.ID, roofCowl.Inlet.Variant.ID, "AXW");
                            magiComUtils.LinkStubToProduct(newStubHandle2, roofCowl.Inlet.ID, roofCowl.Inlet.Variant.ID, "AXW");
                        }
                    }
                    else
                    {
                        // A single-connection cowl gets one stub holding every inlet connection,
                        // including side connections that were not grouped above.
                        newStubHandle = magiComUtils.CreateConnectionStub("Component", acadInletHandle, inletConns, Convert.ToInt32(systemId), systemTypeId, string.Empty,
                            0, 0, flowref, dpref, 0, null, attenuation);
                        if (canUseComLink)
                        {
                            magiComUtils.LinkStubToProduct(newStubHandle, roofCowl.Inlet.ID, roofCowl.Inlet.Variant.ID, "AXW");
                        }
                    }

                    // Requires the first stub, and the second one only when the cowl has two
                    // connections; otherwise nothing further is added and the method returns
                    // false.
                    if (newStubHandle != string.Empty && (cowlConnCount != 2 || newStubHandle2 != string.Empty))
                    {
                        list.Add(newStubHandle);
                        MagiProjDuctSerie currentSerie = null;
                        // The duct series is chosen from the cowl's first connection; round shape
                        // 0 passes its diameter, any other shape its width.
                        if (GetSuitableDuctSerie(cowlConnData.ShapeId, cowlConnData.ShapeId == 0 ? cowlConnData.Diameter : cowlConnData.Width, cowlConnData.Height, ref currentSerie))
                        {

                            // Runs from the cowl's first connection to the first up-facing inlet
                            // connection. The duct is round when that connection's shape is 0, and
                            // the height is 0 for round.
                            string ductHandle = magiComUtils.CreateDuct(cowlHandle, cowlConnData.Position, newStubHandle, inletConn.Position, roofCowl.IncludesExhaustDevice ? roofCowl.ExhaustSystemID : roofCowl.OutdoorSystemID, -1, cowlConnData.Direction, cowlConnData.Normal,
                                currentSerie.ID, inletConn.ShapeID == 0, inletConn.ShapeID == 0 ? inletConn.Diameter : inletConn.Width, inletConn.ShapeID == 0 ? 0 : inletConn.Height);
                            if (ductHandle != string.Empty)
                            {
                                list.Add(ductHandle);
                                if (cowlConnCount == 2)
                                {
                                    // The second stub is added only after the first duct exists,
                                    // so on an earlier failure it is created but not listed.
                                    list.Add(newStubHandle2);
                                    // The second duct starts at the cowl's second connection and
                                    // ends at the last up-facing inlet connection, reusing the
                                    // first connection's direction, normal and duct series.
                                    string ductHandle2 = magiComUtils.CreateDuct(cowlHandle, outdoorCowlConnPos, newStubHandle2, inletConn2.Position, roofCowl.IncludesExhaustDevice ? roofCowl.ExhaustSystemID : roofCowl.OutdoorSystemID, -1, cowlConnData.Direction, cowlConnData.Normal,
                                        currentSerie.ID, inletConn2.ShapeID == 0, inletConn2.ShapeID == 0 ? inletConn2.Diameter : inletConn2.Width, inletConn2.ShapeID == 0 ? 0 : inletConn2.Height);
                                    if (ductHandle2 != string.Empty)
                                    {
                                        list.Add(ductHandle2);
                                        // Success in two-connection mode needs both ducts; if the
                                        // second fails, control falls through to return false with
                                        // the earlier handles still listed.
                                        return true;
                                    }
                                }
                                else
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            // Reached when the variant record is missing, the inlet object or a stub is not
            // created, no duct series is found, or a duct fails.
            return false;
        }

        /// <summary>
        /// Creates roof inlet with exhaust and outdoor connectors for a combination cowl.
        /// </summary>
        /// <param name="roofCowl">Roof cowl</param>
        /// <param name="hoodHandle">AutoCAD handle of selected roof cowl</param>
        /// <param name="list">List of AutoCAD created handles</param>
        /// <param name="extraConnectionHandle">AutoCAD handle of the outdoor connection</param>
        public bool CreateRoofInletForCombinationCowl(AirDevicePackage roofCowl, string hoodHandle, ref AcadHandlesList list, string extraConnectionHandle = "")
        {
            // Larger gap than in CreateRoofInlet; also used when placing each up-facing connection
            // below its cowl connection.
            const int inletDist = 5; //Distance between inlet and roof.
            string inletProductCode = roofCowl.Inlet.GetAirDeviceProductCodeAll();
            string inletVariantCode = roofCowl.Inlet.Variant.GetAirDeviceProductCodeAll();
            roofCowl.Inlet.ID = qpdManager.FindRecordIDWithProductCode(inletProductCode, roofCowl.Inlet.Class, false, CustomerSpecificData.QPDExcludeApplicationValue);
            roofCowl.Inlet.Variant.ID = qpdManager.FindRecordIDWithProductCode(inletVariantCode, roofCowl.Inlet.Class, true, "");

            // Any exception from here on is swallowed and the method returns false. Handles
            // already added to the list stay there.
            try
            {
                MemoryStream geomStream = qpdManager.GetQmodelStreamForRecord(AirDeviceGeomTable, roofCowl.Inlet.ID);
                List<BelviLixConnectionStub> inletConns = new List<BelviLixConnectionStub>();
                if (qpdManager.FetchEqualRec(AirDeviceGeomTable, roofCowl.Inlet.Variant.ID))
                {
                    string inletGeomStringIndexes = qpdManager.GetStringAttribute(AirDeviceConnectionListAttribute);
                    // This lookup passes 0 and 1000, where CreateRoofInlet passes 100 and 799.
                    inletConns = ventilationService.GetPartConnections(ref geomStream, inletGeomStringIndexes, roofCowl.Devices[0].Class, 0, 1000);
                    Point3D hoodConnPos = magiComUtils.GetPartAttribute<Point3D>(hoodHandle, "/part/position/wcs");
                    // The outdoor connection is a separate object, and its part position stands in
                    // for the cowl's second connection.
                    Point3D extraConnPos = magiComUtils.GetPartAttribute<Point3D>(extraConnectionHandle, "/part/position/wcs");
                    PartConnectionData hoodConnData = magiComUtils.GetPartConnectionData(hoodHandle, 0);
                    // Direction and normal are fixed downward and along X, then transformed by the
                    // UCS, rather than read back from a created object.
                    Vector3D inletDirectionDrw = ACADUtils.TransformByUCS(new Vector3D(0, 0, -1));
                    Vector3D inletNormalDrw = ACADUtils.TransformByUCS(new Vector3D(1, 0, 0));
                    Point3D inletPos = new Point3D(hoodConnPos.X, hoodConnPos.Y, hoodConnData.Position.Z - inletDist);

                    List<BelviLixConnectionStub> outdoorConnections = new List<BelviLixConnectionStub>();    //Outdoor connections
                    List<BelviLixConnectionStub> exhaustConnections = new List<BelviLixConnectionStub>();   //Exhaust connections
                    
                    double dim1 = 0;
                    double dim2 = 0;
                    int shapeID = 0;
                    if (qpdManager.GetConnectionInfoFromAirDeviceDimData(ref shapeID, ref dim1, ref dim2))
                    {
                        //Update inlet connection data
                        foreach (BelviLixConnectionStub conn in inletConns)
                        {
                            // Each connection gets its system type from its distance to the hood
                            // and to the extra connection, and is then split into the exhaust or
                            // the outdoor group by that type.
                            UpdateInletConnectionData(conn, hoodConnData, extraConnPos, inletDirectionDrw, inletPos, inletDist, dim1, dim2, shapeID);
                            if (conn.SysType == MagiDefines.EWA_SystemType.SYS_EXA)
                            {
                                exhaustConnections.Add(conn);
                            }
                            else
                            {
                                outdoorConnections.Add(conn);
                            }
                        }
                    }
                    // The inlet object is created in the exhaust system, and its handle is listed
                    // without an empty-handle check.
                    string acadInletHandle = magiComUtils.CreateCustomObject(roofCowl.ExhaustSystemID, inletPos,
                    inletDirectionDrw, inletNormalDrw, "Roof inlet", inletVariantCode, "0");
                    list.Add(acadInletHandle);

                    //Geom
                    magiComUtils.SetGeometryForCustomObject_QModel(acadInletHandle, geomStream, inletGeomStringIndexes);

                    double flowref = 5000;
                    double dpref = 0.00001;
                    DpCurve dpCurve = qpdManager.GetDpCurveAttribute();
                    if (dpCurve != null && dpCurve.FlowRef > 0 && dpCurve.DpRef > 0)
                    {
                        flowref = dpCurve.FlowRef;
                        dpref = dpCurve.DpRef;
                    }
                    List<double> attenuation = qpdManager.GetAttenuationAttribute();
                    int exhaustId = Convert.ToInt32(roofCowl.ExhaustSystemID);
                    int outdoorId = Convert.ToInt32(roofCowl.OutdoorSystemID);

                    var version = magiComUtils.GetVersion();
                    bool canUseComLink = version >= ComLinkMinimumVersion;

                    if (canUseComLink)
                    {
                        magiComUtils.AddDeviceToBelviLixProject(CustomerSpecificData.QpdDBFilename, "dOtherComponentType", "PLUGIN", roofCowl.Inlet.ID, roofCowl.Inlet.Variant.ID);
                    }

                    // Both groups need at least one connection; an empty group makes the [0] index
                    // throw, and the catch turns that into false.
                    string exhStubHandle = magiComUtils.CreateConnectionStub("Component", acadInletHandle, exhaustConnections, exhaustId, (int)exhaustConnections[0].SysType, string.Empty,
                         0, 0, flowref, dpref, 0, null, attenuation);
                    string outStubHandle = magiComUtils.CreateConnectionStub("Component", acadInletHandle, outdoorConnections, outdoorId, (int)outdoorConnections[0].SysType, string.Empty,
                        0, 0, flowref, dpref, 0, null, attenuation);
                
                    // Unlike CreateRoofInlet, the stubs are linked to the product only after both
                    // have been created.
                    if ((exhStubHandle != string.Empty) && (outStubHandle != string.Empty))
                    {
                        list.Add(exhStubHandle);
                        list.Add(outStubHandle);

                        if (canUseComLink)
                        {
                            magiComUtils.LinkStubToProduct(exhStubHandle, roofCowl.Inlet.ID, roofCowl.Inlet.Variant.ID, "AXW");
                            magiComUtils.LinkStubToProduct(outStubHandle, roofCowl.Inlet.ID, roofCowl.Inlet.Variant.ID, "AXW");
                        }

                        // Each group needs one up-facing connection. Find returns null otherwise,
                        // and the Position access below then throws into the catch.
                        BelviLixConnectionStub exhCon = exhaustConnections.Find(conn => conn.Direction.Equals(new Vector3D(0, 0, 1)));
                        BelviLixConnectionStub outCon = outdoorConnections.Find(conn => conn.Direction.Equals(new Vector3D(0, 0, 1)));

                        MagiProjDuctSerie currentSerie = null;
                        // Here the series comes from the inlet's first connection, not from the
                        // hood connection as in CreateRoofInlet.
                        if (GetSuitableDuctSerie(inletConns[0].ShapeID, inletConns[0].ShapeID == 0 ? inletConns[0].Diameter : inletConns[0].Width, inletConns[0].Height, ref currentSerie))
                        {
                            string ductHandle = magiComUtils.CreateDuct(hoodHandle, hoodConnData.Position, exhStubHandle, exhCon.Position, roofCowl.ExhaustSystemID, -1, hoodConnData.Direction, hoodConnData.Normal,
                                currentSerie.ID, exhCon.ShapeID == 0, exhCon.ShapeID == 0 ? exhCon.Diameter : exhCon.Width, exhCon.ShapeID == 0 ? 0 : exhCon.Height);
                            // The outdoor duct starts at the extra connection's position but
                            // reuses the hood connection's direction and normal.
                            string ductHandle2 = magiComUtils.CreateDuct(extraConnectionHandle, extraConnPos, outStubHandle, outCon.Position, roofCowl.OutdoorSystemID, -1, hoodConnData.Direction, hoodConnData.Normal,
                                currentSerie.ID, outCon.ShapeID == 0, outCon.ShapeID == 0 ? outCon.Diameter : outCon.Width, outCon.ShapeID == 0 ? 0 : outCon.Height);
                            // Both duct handles are listed only when both exist; if one fails,
                            // neither is listed but any created duct stays in the drawing.
                            if ((ductHandle != string.Empty) && (ductHandle2 != string.Empty))
                            {
                                list.Add(ductHandle);
                                list.Add(ductHandle2);
                                return true;
                            }
                        }
                    }
                }
            }
            catch(Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Returns false after showing a message when no series fits or the size cannot be added.
        /// On success, serie holds the series to use.
        /// </summary>
        private bool GetSuitableDuctSerie(int shapeId, double widthOrDiameter, double height, ref MagiProjDuctSerie serie)
        {
            string message = string.Empty;
            bool append = false;

            // The service fills message when nothing matches and sets append when the series
            // matches but lacks this exact size.
            serie = ventilationService.GetFirstMatchingDuctSerie(ref message, ref append, shapeId, widthOrDiameter, height);

            if (serie == null)
            {
                MessageBox.Show(message, CustomerSpecificData.GetApplicationNameVersion());
                return false;
            }
            else
            {
                if (append)
                {
                    string sizeToBeAdded = string.Empty;
                    if (shapeId == (int)MagiDefines.EWA_DuctShapeID.RECTANGULAR)
                    {
                        // Rectangular sizes are written as width x height, e.g. 400 and 200 give
                        // "400x200"; other shapes give only the width or diameter.
                        sizeToBeAdded = string.Format("{0}x{1}", widthOrDiameter, height);
                    }
                    else
                    {
                        sizeToBeAdded = string.Format("{0}", widthOrDiameter);
                    }
                        
                    // A negative return is treated as failure; any zero or positive result counts
                    // as success.
                    if (magiComUtils.AddDuctSizeToDuctSerie(serie.ID, sizeToBeAdded, "1", "0", "15") < 0)
                    {
                        MessageBox.Show("Failed to add required duct size to serie.", CustomerSpecificData.GetApplicationNameVersion());
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Mutates conn in place: direction, normal, position and system type first, then shape and
        /// size.
        /// </summary>
        private void UpdateInletConnectionData(BelviLixConnectionStub conn, PartConnectionData cowlConnData, Point3D? outdoorConnPos, Vector3D inletDirDrw, Point3D inletPos, int inletDist, double dim1, double dim2, int shapeID)
        {
            // The rotation angle is the one between the X axis and the inlet direction; for a
            // downward inlet in the world UCS the two vectors are at a right angle.
            double angle = ACADUtils.GetAngle(new Vector3D(1, 0 ,0), inletDirDrw);
            conn.Direction = ACADUtils.RotateVector(conn.Direction, angle, new Vector3D(0, 1, 0));
            // Rounding snaps tiny floating-point leftovers from the rotation to whole numbers
            // (e.g. 6e-17 becomes 0), so later exact comparisons with (0,0,1) succeed.
            conn.Direction = new Vector3D(Math.Round(conn.Direction.X, 0), Math.Round(conn.Direction.Y, 0), Math.Round(conn.Direction.Z, 0));
            conn.Normal = cowlConnData.Normal;
            // Positioning must come before the shape is assigned, because it also sets SysType.
            CalculateInletConnPosition(conn, inletDist, cowlConnData.Position, outdoorConnPos, inletPos, angle);

            // Up-facing connections copy the cowl connection's shape and all sizes so the
            // connecting duct matches the cowl. Other connections take the dimensions read from
            // the air device data.
            if (cowlConnData != null && conn.Direction.Equals(new Vector3D(0, 0, 1)))
            {
                conn.ShapeID = cowlConnData.ShapeId;
                conn.Diameter = cowlConnData.Diameter;
                conn.Height = cowlConnData.Height;
                conn.Width = cowlConnData.Width;
            }
            else
            {
                conn.ShapeID = shapeID;
                // dim2 of 0 means a round connection sized by dim1; otherwise dim1 is the width
                // and dim2 the height. Fields not assigned keep their earlier values.
                if (dim2 == 0)
                {
                    conn.Diameter = dim1;
                }
                else
                {
                    conn.Height = dim2;
                    conn.Width = dim1;
                }
            }
        }

        private void CalculateInletConnPosition(BelviLixConnectionStub conn, int inletDistance, Point3D cowlConnPos, Point3D? outdoorConnPos, Point3D inletPos, double angle)
        {
            Vector3D moveVector = new Vector3D();
            // The connection's local offset is rotated about the Y axis by the same angle as its
            // direction, then transformed into drawing coordinates.
            Vector3D tempPos = ACADUtils.RotateVector(new Vector3D(conn.Position.X, conn.Position.Y, conn.Position.Z), angle, new Vector3D(0, 1, 0));
            conn.Position = new Point3D(tempPos.X, tempPos.Y, tempPos.Z);
            conn.Position = ACADUtils.TransformByUCSNoInverse(conn.Position);

            // The system type is decided on the rotated, transformed position but before the
            // connection is moved, so the distances use where the geometry places it.
            conn.SysType = DetermineSystemTypeForInletConnection(conn, cowlConnPos, outdoorConnPos);

            // An up-facing connection is moved to sit inletDistance directly below its own cowl
            // connection; e.g. target (1000, 2000, 3000) with distance 2 lands at (1000, 2000,
            // 2998).
            if (conn.Direction.Equals(new Vector3D(0, 0, 1)))
            {
                if (conn.SysType == MagiDefines.EWA_SystemType.SYS_EXA)
                {
                    moveVector = new Vector3D(cowlConnPos.X - conn.Position.X, cowlConnPos.Y - conn.Position.Y,
                        (cowlConnPos.Z - inletDistance) - conn.Position.Z);
                }
                else
                {
                    // SYS_OUT is only returned when outdoorConnPos has a value, so this cast
                    // always reads a real position.
                    Point3D pos = (Point3D)outdoorConnPos;
                    moveVector = new Vector3D(pos.X - conn.Position.X, pos.Y - conn.Position.Y,
                        pos.Z - inletDistance - conn.Position.Z);
                }
                conn.Position = ACADUtils.MovePointByVector(conn.Position, moveVector);
            }
            else
            {
                // Other connections keep their X and Y, and their Z is offset by the inlet's
                // insertion height.
                conn.Position = new Point3D(conn.Position.X, conn.Position.Y, (inletPos.Z + conn.Position.Z));
            }
        }

        /// <summary>
        /// With no outdoor position every connection is exhaust. Otherwise the nearer cowl
        /// connection wins, and an exact tie counts as exhaust.
        /// </summary>
        private MagiDefines.EWA_SystemType DetermineSystemTypeForInletConnection(BelviLixConnectionStub conn, Point3D cowlExhaustConnPos, Point3D? cowlOutdoorConnPos)
        {
            if (!cowlOutdoorConnPos.HasValue)
            {
                return MagiDefines.EWA_SystemType.SYS_EXA;
            }
            double distanceToOutdoor = ACADUtils.CalculateDistance(conn.Position, (Point3D)cowlOutdoorConnPos);
            double distanceToExhaust = ACADUtils.CalculateDistance(conn.Position, cowlExhaustConnPos);

            if (distanceToOutdoor < distanceToExhaust)
            {
                return MagiDefines.EWA_SystemType.SYS_OUT;
            }
            else
            {
                return MagiDefines.EWA_SystemType.SYS_EXA;
            }
        }
    }
}
