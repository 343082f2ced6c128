/*
 * Places an air-handling-unit component into an AutoCAD drawing and, where possible, splices it
 * into an existing duct. InstallToDrw first builds a block from DXF. It then either creates a
 * custom object with connections, or falls back to a plain AutoCAD insertion that carries the
 * component serialized as JSON. On the custom-object path the user can move the part repeatedly
 * until InsertAsDuctComponent accepts the placement or the move is cancelled. Splicing runs in a
 * fixed order: find a duct in a box around the part, validate size and position, create two joint
 * parts one Length to each side, erase the duct piece between them, align the part, duct each
 * connection to the nearer joint, then erase the joints. All geometry is read and written by
 * handle and attribute path through the MagiComUtils singleton.
 */
using System.Collections.Generic;
using BelviLix.Plugins.AutoCAD.Utils;
using System.Windows.Media.Media3D;
using System.Runtime.Serialization;
using BelviLix.Plugins.MagiCOM;
using System;
using System.Windows;

namespace BelviLix.Plugins.AutoCAD.AHU
{
    [DataContract]
    [KnownType("GetKnownTypes")]
    public class BelviLixAhuComponent : BaseBelviLixAhu
    {
        /// <summary>
        /// Multiplies degrees by π/180; for example 90 gives about 1.5708. Used for the ±90°
        /// rotations in GetSearchAreaCoordinates.
        /// </summary>
        public static double ToRadians(double val)
        {
            return (Math.PI / 180) * val;
        }

        /// <summary>
        /// Resets Position to the origin and installs with move enabled, so the user-driven
        /// placement in InstallToDrw starts from (0, 0, 0).
        /// </summary>
        public override bool Install()
        {
            this.Position = new Point3D(0, 0, 0);
            return InstallToDrw(true);
        }

        /// <summary>
        /// Shows the component in the drawing: with move the user places it, in a duct if one is there; without, it stays at its position.
        /// </summary>
        protected override bool InstallToDrw(bool move, bool convertUCS = true)
        {
            // The application name stays empty when there is no customer data, and it is passed on
            // to the DXF block creation.
            string applicationName = string.Empty;
            if (this.CustomerData != null)
                applicationName = this.CustomerData.ApplicationName;

            string blockHandle = this.CreateACADBlockFromDXF(applicationName);
            // An empty handle means the block could not be created, so nothing else is built and
            // the install reports false.
            if (blockHandle == string.Empty)
            {
                return false;
            }

            // Only when this load check passes is the component made a custom object with
            // connections; otherwise the else branch inserts it as a plain block.
            if (MagiComUtils.GetMagiComUtilsInstance().IsBelviLixLoaded(20130400))
            {
                if (CreateCustomObjectWithConnections(convertUCS))
                {
                    // SaveAhu runs after the custom object exists, so Handle already refers to the
                    // created part. The parent link is written as a part attribute only when
                    // ParentHandle is set.
                    this.SaveAhu();
                    if (ParentHandle != null)
                    {
                        MagiComUtils.GetMagiComUtilsInstance().SetPartAttribute<string>(
                            this.Handle, ParentAhuAttributeName, ParentHandle
                            );
                    }
                    // With move false, the loop is skipped and the install succeeds at the current
                    // position. With move true, the loop repeats until InsertAsDuctComponent
                    // returns true.
                    bool insertOk = !move;
                    // The elevation is captured before any move, so that a placement that does not
                    // land in a duct can be put back at its original Z.
                    double originalComponentZ = this.Position.Z;
                    while (!insertOk)
                    {
                        // A failed or cancelled Move leaves insertOk false, so the method returns
                        // false.
                        if (!Move(false))
                        {
                            break;
                        }
                        bool insertedToDuct = false;
                        // The result is false only when the user chose to reposition, which runs
                        // the loop again. insertedToDuct separately reports whether a duct was
                        // actually split.
                        insertOk = InsertAsDuctComponent(out insertedToDuct);
                        if (!insertedToDuct)
                        {
                            // The part keeps the picked X and Y but returns to the captured Z; for
                            // example, picked at (100, 200, 350) with original Z 0, it ends at
                            // (100, 200, 0).
                            Point3D originalPosition = new Point3D(this.Position.X, this.Position.Y, originalComponentZ);
                            MagiComUtils.GetMagiComUtilsInstance().MovePart(
                                new AcadHandlesList(this.Handle), 
                                Position, this.Direction, this.Normal,
                                originalPosition, this.Direction, this.Normal
                                );
                            this.Position = originalPosition;
                        }
                    }
                    return insertOk;
                }
            }
            else
            {
                // On the fallback path the whole component is serialized to JSON and handed to the
                // plain block insertion.
                string ahuAttributes = this.GetAhu();
                return InstallToPureAutoCAD(blockHandle, ahuAttributes);
            }
            // Reached when the custom object with connections could not be created.
            return false;
        }

        /// <summary>
        /// The incoming copy takes over this object's handle and connection handles, so saving it
        /// overwrites the same drawing part. Only connections of type "pipe" have pressure and flow
        /// written back. The cast throws if copyFrom is not a BelviLixAhuComponent.
        /// </summary>
        public override void UpdateData(Plugins.Models.AHU.PluginAhu copyFrom)
        {
            BelviLixAhuComponent com = (BelviLixAhuComponent)copyFrom;
            com.Handle = this.Handle;
            com.CopyConnectionHandles(this);
            com.SaveAhu();
            foreach (BelviLixAhuConnection connection in com.Connections)
            {
                if (connection.ConnectionType == "pipe")
                {
                    connection.WriteConnectionStubPipeData();
                }
            }
        }

        /// <summary>
        /// Returns false only when validation asked the user to reposition and they answered Yes.
        /// Otherwise it returns true, whether or not a duct was split. Position, direction and
        /// normal are read back from the drawing in WCS rather than taken from this object's
        /// fields.
        /// </summary>
        public bool InsertAsDuctComponent(out bool insertedToDuct)
        {
            insertedToDuct = false;
            MagiComUtils magiComUtils = MagiComUtils.GetMagiComUtilsInstance();
            Point3D point = magiComUtils.GetPartAttribute<Point3D>(Handle, "/part/position/wcs");
            Vector3D dir = magiComUtils.GetPartAttribute<Vector3D>(Handle, "/part/direction/wcs");
            Vector3D normal = magiComUtils.GetPartAttribute<Vector3D>(Handle, "/part/normal/wcs");
            Point3D searchAreaPos1, searchAreaPos2;

            // The box corners are transformed by the UCS for the duct search, while the
            // untransformed corners are what validation compares.
            GetSearchAreaCoordinates(dir, point, out searchAreaPos1, out searchAreaPos2);
            Point3D searchAreaWCSPos1 = ACADUtils.TransformByUCS(searchAreaPos1);
            Point3D searchAreaWCSPos2 = ACADUtils.TransformByUCS(searchAreaPos2);
            string ductToConnect = FindDuctToConnect(searchAreaWCSPos1, searchAreaWCSPos2);
            bool retry = false;
            
            // Validation may clear nothing but can set retry; a false result with retry false
            // means the part stays where it is without splicing.
            if (ValidateConnectingToDuct(point, searchAreaPos1, searchAreaPos2, ref ductToConnect, ref retry))
            {
                Point3D ductPos = magiComUtils.GetPartAttribute<Point3D>(ductToConnect, "/part/position/wcs");
                Vector3D ductDir = magiComUtils.GetPartAttribute<Vector3D>(ductToConnect, "/part/direction/wcs");
                Point3D ductConnPos1 = magiComUtils.GetPartAttribute<Point3D>(ductToConnect, "/part/connection[0]/position/wcs");
                Point3D ductConnPos2 = magiComUtils.GetPartAttribute<Point3D>(ductToConnect, "/part/connection[1]/position/wcs");

                // This first alignment only computes the point on the duct (movePart false) and
                // does not move the part yet.
                Point3D movePointToDuct =   AlignPartWithTheDuct(ductToConnect, ductConnPos1, ductConnPos2, false);
                searchAreaPos1 = movePointToDuct;
                // The joint points lie one component Length along and against the duct direction.
                // For example, aligned point (0, 0, 0), direction (1, 0, 0) and Length 500 give
                // (500, 0, 0) and (-500, 0, 0).
                searchAreaPos1 = searchAreaPos1 + (ductDir * Length);
                searchAreaPos2 = movePointToDuct;
                searchAreaPos2 = searchAreaPos2 + ((-1 * ductDir) * Length);

                // The first joint splits the duct in two. The second joint must therefore be
                // placed on whichever of those two pieces lies nearer the second point.
                string jointPartHandle = magiComUtils.CreateJointPart(ductToConnect, new Point3D(searchAreaPos1.X, searchAreaPos1.Y, searchAreaPos1.Z));
                string jointPartDuct, jointPartDuct2;
                magiComUtils.GetTwoConnectedParts(jointPartHandle, out jointPartDuct, out jointPartDuct2);
                Point3D point3D = new Point3D(searchAreaPos2.X, searchAreaPos2.Y, searchAreaPos2.Z);
                
                string closerDuctHandle = FindCloserDuct(magiComUtils, point3D, jointPartDuct, jointPartDuct2);
                
                string jointPartHandle2 = magiComUtils.CreateJointPart(closerDuctHandle, new Point3D(searchAreaPos2.X, searchAreaPos2.Y, searchAreaPos2.Z));
                // Erasing the piece shared by both joints opens the gap for the component. Only
                // then is the part actually moved onto the duct.
                EraseDuctBetweenJointParts(jointPartHandle, jointPartHandle2);
                AlignPartWithTheDuct(ductToConnect, ductConnPos1, ductConnPos2);

                // At least two connections are required. The first connection starts its duct at
                // its own position; the second starts at its connection[1] point.
                string connectionHandle1 = ((BelviLixAhuConnection)this.Connections[0]).Handle;
                string connectionHandle2 = ((BelviLixAhuConnection)this.Connections[1]).Handle;
                Point3D connectionPoint1 = magiComUtils.GetPartAttribute<Point3D>(connectionHandle1, "/part/position/wcs");
                Vector3D connectionNormal1 = magiComUtils.GetPartAttribute<Vector3D>(connectionHandle1, "/part/normal/wcs");
                Vector3D connectionDir1 = magiComUtils.GetPartAttribute<Vector3D>(connectionHandle1, "/part/direction/wcs");
                Point3D connectionPoint2 = magiComUtils.GetPartAttribute<Point3D>(connectionHandle2, "/part/connection[1]/position/wcs");

                // The series id is taken from a piece of the split duct, so the new ducts match
                // the existing run.
                string idSeries = magiComUtils.GetPartAttribute<string>(jointPartDuct, "/part/serie/id");
                // Each connection is ducted to whichever joint part lies nearer to its connection
                // point.
                string closerDuctHandle1 = this.FindCloserDuct(magiComUtils, connectionPoint1, jointPartHandle, jointPartHandle2);
                CreateDuct(magiComUtils, ((BelviLixAhuConnection)this.Connections[0]), connectionHandle1, connectionPoint1, closerDuctHandle1, connectionNormal1, idSeries);
                string closerDuctHandle2 = this.FindCloserDuct(magiComUtils, connectionPoint2, jointPartHandle, jointPartHandle2);
                CreateDuct(magiComUtils, ((BelviLixAhuConnection)this.Connections[1]), connectionHandle2, connectionPoint2, closerDuctHandle2, connectionNormal1, idSeries);

                // The joints are erased only after both connecting ducts exist.
                EraseJointParts(jointPartHandle, jointPartHandle2);
                insertedToDuct = true;
            }
            else if (retry)
            {
                // The user asked to reposition, so returning false keeps the install loop in
                // InstallToDrw running.
                return false;
            }
            // Also reached when no duct was found, or when a rejection was declined by the user.
            return true;
        }

        /// <summary>
        /// For each duct, picks the end connection nearest the point, then returns the duct whose
        /// nearest end is closer. Ties at either stage go to the second candidate. For example, if
        /// duct1's ends are 300 and 900 away and duct2's are 200 and 1000, then 300 is compared
        /// with 200 and duct2 is returned.
        /// </summary>
        private string FindCloserDuct(MagiComUtils magiComUtils, Point3D point, string duct1, string duct2)
        {
            Point3D rp1p1 = magiComUtils.GetPartAttribute<Point3D>(duct1, "/part/connection[0]/position/wcs");
            Point3D rp1p2 = magiComUtils.GetPartAttribute<Point3D>(duct1, "/part/connection[1]/position/wcs");

            Vector3D lp1 = new Vector3D(point.X - rp1p1.X, point.Y - rp1p1.Y, point.Z - rp1p1.Z);
            Vector3D lp2 = new Vector3D(point.X - rp1p2.X, point.Y - rp1p2.Y, point.Z - rp1p2.Z);

            Point3D closerDuctCon1;
            if (lp1.Length < lp2.Length)
            {
                closerDuctCon1 = rp1p1;
            }
            else
            {
                closerDuctCon1 = rp1p2;
            }

            Point3D rp2p1 = magiComUtils.GetPartAttribute<Point3D>(duct2, "/part/connection[0]/position/wcs");
            Point3D rp2p2 = magiComUtils.GetPartAttribute<Point3D>(duct2, "/part/connection[1]/position/wcs");

            Vector3D lp3 = new Vector3D(point.X - rp2p1.X, point.Y - rp2p1.Y, point.Z - rp2p1.Z);
            Vector3D lp4 = new Vector3D(point.X - rp2p2.X, point.Y - rp2p2.Y, point.Z - rp2p2.Z);

            Point3D closerDuctCon2;
            if (lp3.Length < lp4.Length)
            {
                closerDuctCon2 = rp2p1;
            }
            else
            {
                closerDuctCon2 = rp2p2;
            }

            Vector3D rpLength1 = new Vector3D(point.X - closerDuctCon1.X, point.Y - closerDuctCon1.Y, point.Z - closerDuctCon1.Z);
            Vector3D rpLength2 = new Vector3D(point.X - closerDuctCon2.X, point.Y - closerDuctCon2.Y, point.Z - closerDuctCon2.Z);

            if (rpLength1.Length < rpLength2.Length)
            {
                return duct1;
            }
            return duct2;
        }

        protected enum SearchAreaAxis
        {
            SearchAreaAxisXY = 1,
            SearchAreaAxisXZ = 2
        }

        /// <summary>
        /// Builds two opposite corners of a selection box. One corner is one Length behind the part
        /// and the other one Length ahead. Each is shifted one Width to opposite sides, found by
        /// rotating ±90° about the view direction. For example, with position at the origin,
        /// direction (1, 0, 0), view (0, 0, 1), Length 500 and Width 300, the corners are (-500,
        /// ±300, 0) and (500, ∓300, 0).
        /// </summary>
        private void GetSearchAreaCoordinates(Vector3D componentDir, Point3D componentPos, out Point3D pos1, out Point3D pos2)
        {
            Vector3D windowDir = ACADUtils.GetViewPortViewDirection();

            if (windowDir.Equals(new Vector3D(0, -1, 0)) || windowDir.Equals(new Vector3D(0, 1, 0)))
            {
                Vector3D leftWallDir = new Vector3D(0, 1, 0);
            }
            else if (windowDir.Equals(new Vector3D(1, 0, 0)) || windowDir.Equals(new Vector3D(-1, 0, 0)))
            {
                // For views looking along X, the component direction is turned 90° about Z before
                // the box is built.
                componentDir = ACADUtils.RotateVector(componentDir, ToRadians(90), new Vector3D(0, 0, 1));
                Vector3D leftWallDir = new Vector3D(1, 0, 0);
            }
            else
            {
                Vector3D leftWallDir = new Vector3D(0, 0, 1);
            }

            Vector3D lengthVec = componentDir * Length;
            pos1 = componentPos + (-1) * lengthVec;
            pos2 = componentPos + lengthVec;

            // Both shifts are perpendicular to the view direction. In an axis-aligned view the two
            // corners therefore share that coordinate, which ValidateComponentPosition tests for.
            Vector3D widthVec = ACADUtils.RotateVector(lengthVec, ToRadians(90), windowDir);
            widthVec.Normalize();
            widthVec = widthVec * Width;
            pos1 = ACADUtils.MovePointByVector(pos1, widthVec);

            widthVec = ACADUtils.RotateVector(lengthVec, ToRadians(-90), windowDir);
            widthVec.Normalize();
            widthVec = widthVec * Width;
            pos2 = ACADUtils.MovePointByVector(pos2, widthVec);
        }

        /// <summary>
        /// The shape is chosen by the first connection. Circular ducts get the diameter with zero
        /// second size; rectangular ducts get width and height. int.Parse throws if SystemTypeID is
        /// not an integer.
        /// </summary>
        private void CreateDuct(MagiComUtils magiComUtils, 
                                BelviLixAhuConnection connection, 
                                string connHandle, 
                                Point3D connPoint, 
                                string jointPartHandle, 
                                Vector3D normal, 
                                string idSeries)
        {
            if (this.Connections[0].IsCircular())
            {
                magiComUtils.CreateDuct(
                    connHandle,
                    connPoint,
                    jointPartHandle,
                    null,
                    connection.SystemID,
                    int.Parse(connection.SystemTypeID),
                    normal, idSeries,
                    true,
                    connection.Diameter, 
                    0, 
                    0);
            }
            else
            {
                magiComUtils.CreateDuct(
                    connHandle,
                    connPoint,
                    jointPartHandle,
                    null,
                    connection.SystemID,
                    int.Parse(connection.SystemTypeID),
                    normal, idSeries, 
                    false, 
                    connection.Width, 
                    connection.Height,
                    0);
            }
        }

        /// <param name="connectionPoint1Duct">Connection point one(point not necessary start point)</param>
        /// <param name="movePart">If false part is not moving and function return 'new' position part, which after align.</param>
        private Point3D AlignPartWithTheDuct(string ductHandle, 
                                             Point3D connectionPoint1Duct, 
                                             Point3D connectionPoint2Duct, 
                                             bool movePart = true)
        {
            MagiComUtils magiComUtils = MagiComUtils.GetMagiComUtilsInstance();
            Point3D partPos = magiComUtils.GetPartAttribute<Point3D>(this.Handle, "/part/position/wcs");
            Point3D ductPos = magiComUtils.GetPartAttribute<Point3D>(ductHandle, "/part/position/wcs");
            Vector3D ductDir = magiComUtils.GetPartAttribute<Vector3D>(ductHandle, "/part/direction/wcs");
            Vector3D ductNormal = magiComUtils.GetPartAttribute<Vector3D>(ductHandle, "/part/normal/wcs");
            Point3D partMovePoint = partPos;

            // The vector returned for the part position against the line through the duct's two
            // connection points is subtracted. The result is the aligned point, which is returned
            // as is when movePart is false.
            Vector3D distance = ACADUtils.GetDistanceFromLineVector(partMovePoint, connectionPoint1Duct, connectionPoint2Duct);
            partMovePoint += -1 * distance;
            
            // When moving, the part first takes the duct's direction and normal. It is then
            // shifted again by the offset of its new position from the line through its first
            // connection's points, keeping its re-read orientation.
            if (movePart)
            {
                magiComUtils.MovePart(new AcadHandlesList(this.Handle), partPos, this.Direction, this.Normal, partMovePoint, ductDir, ductNormal);
                Point3D newPartPos = magiComUtils.GetPartAttribute<Point3D>(this.Handle, "/part/position/wcs");
                Vector3D newPartDir = magiComUtils.GetPartAttribute<Vector3D>(this.Handle, "/part/direction/wcs");
                Vector3D newPartNormal = magiComUtils.GetPartAttribute<Vector3D>(this.Handle, "/part/normal/wcs");

                Point3D positionOfConnection1 = magiComUtils.GetPartAttribute<Point3D>(
                    ((BelviLixAhuConnection)this.Connections[0]).Handle, "/part/position/wcs");
                Point3D positionOfConnection2 = magiComUtils.GetPartAttribute<Point3D>(
                    ((BelviLixAhuConnection)this.Connections[0]).Handle, "/part/connection[1]/position/wcs");
                Vector3D connectionDir1 = magiComUtils.GetPartAttribute<Vector3D>(
                    ((BelviLixAhuConnection)this.Connections[0]).Handle, "/part/direction/wcs");
                Vector3D connectionDir2 = magiComUtils.GetPartAttribute<Vector3D>(
                    ((BelviLixAhuConnection)this.Connections[0]).Handle, "/part/direction/wcs");

                Vector3D distance2 = ACADUtils.GetDistanceFromLineVector(newPartPos, positionOfConnection1, positionOfConnection2);
                partMovePoint += distance2;
                magiComUtils.MovePart(new AcadHandlesList(this.Handle), newPartPos, newPartDir, newPartNormal, partMovePoint, newPartDir, newPartNormal);
            }
            return partMovePoint;
        }

        private bool ValidateConnectingToDuct(
            Point3D partPos, 
            Point3D searchAreaPos1,
            Point3D searchAreaPos2,
            ref string ductHandle, 
            ref bool retry)
        {
            MagiComUtils magiComUtils = MagiComUtils.GetMagiComUtilsInstance();

            // An empty handle means no duct was in the box. The method returns false and leaves
            // retry unchanged.
            if (ductHandle == string.Empty)
            {
                return false;
            }

            string ductShapeName = magiComUtils.GetPartAttribute<string>(ductHandle, "/part/shape/name");

            // Sizes are compared exactly against the first connection. Shapes whose name contains
            // "rect" compare width and height; any other shape compares diameter. On a mismatch,
            // answering Yes sets retry.
            if (ductShapeName.ToLower().Contains("rect"))
            {
                double ductWidth = magiComUtils.GetPartAttribute<double>(ductHandle, "/part/width");
                double ductHeight = magiComUtils.GetPartAttribute<double>(ductHandle, "/part/height");

                if (ductWidth != this.Connections[0].Width || ductHeight != this.Connections[0].Height)
                {
                    MessageBoxResult messageResult =
                        MessageBox.Show("Component couldn't be connected to the duct, \r\n Size of the duct does not match to the size of the component's connections. \r\n Would you like to reposition the component?",
                            this.CustomerData.GetApplicationNameVersion(), MessageBoxButton.YesNo);
                    retry = messageResult == MessageBoxResult.Yes;

                    return false;
                }
            } 
            else
            {
                double ductDiameter = magiComUtils.GetPartAttribute<double>(ductHandle, "/part/diameter");

                if (ductDiameter != this.Connections[0].Diameter)
                {
                    MessageBoxResult messageResult =
                        MessageBox.Show("Component couldn't be connected to the duct, \r\n Size of the duct does not match to the size of the component's connections. \r\n Would you like to reposition the component?",
                            this.CustomerData.GetApplicationNameVersion(), MessageBoxButton.YesNo);
                    retry = messageResult == MessageBoxResult.Yes;
                    return false;
                }
            }

            // Only a duct whose size matches goes on to the position check.
            return ValidateComponentPosition(partPos, ductHandle, magiComUtils, searchAreaPos1, searchAreaPos2, ref retry);
        }

        /// <summary>
        /// Requires the spliced span to fit inside the duct. The aligned point and the points one
        /// Length each way along the duct must each lie closer to both duct ends than the duct is
        /// long. For example, a 3000-long duct, Length 500 and an aligned point 400 from the start
        /// puts the backward point 3100 from the far end, so it is rejected.
        /// </summary>
        private bool ValidateComponentPosition(Point3D partPos, string ductHandle,
            MagiComUtils magiComUtils, Point3D searchAreaPos1, Point3D searchAreaPos2, ref bool retry)
        {
            Point3D ductPoint1 = magiComUtils.GetPartAttribute<Point3D>(ductHandle, "/part/startpoint/wcs");
            Point3D ductPoint2 = magiComUtils.GetPartAttribute<Point3D>(ductHandle, "/part/endpoint/wcs");

            Vector3D ductDir = magiComUtils.GetPartAttribute<Vector3D>(ductHandle, "/part/direction/wcs");
            Vector3D ductNormal = magiComUtils.GetPartAttribute<Vector3D>(ductHandle, "/part/normal/wcs");
            Vector3D ahuDir = magiComUtils.GetPartAttribute<Vector3D>(this.Handle, "/part/direction/wcs");

            if (searchAreaPos1.Z == searchAreaPos2.Z)
            {
                partPos.Z = ductPoint1.Z;
            }
            else if (searchAreaPos1.X == searchAreaPos2.X)
            {
                partPos.X = ductPoint1.X;
            }
            else if (searchAreaPos1.Y == searchAreaPos2.Y)
            {
                partPos.Y = ductPoint1.Y;
            }

            Point3D ductConnPoint1 = magiComUtils.GetPartAttribute<Point3D>(ductHandle, "/part/connection[0]/position/wcs");
            Point3D ductConnPoint2 = magiComUtils.GetPartAttribute<Point3D>(ductHandle, "/part/connection[1]/position/wcs");

            // The aligned point is computed from the part's position as stored in the drawing, and
            // it is the point the range check uses.
            partPos = AlignPartWithTheDuct(ductHandle, ductConnPoint1, ductConnPoint2,false);

            Vector3D leftDir = ductDir*-1;

            Point3D posDirection = partPos + ductDir * Length;
            Point3D negDirection = partPos + leftDir * Length;

            Vector3D vec1 = new Vector3D(ductPoint1.X - ductPoint2.X, ductPoint1.Y - ductPoint2.Y, ductPoint1.Z - ductPoint2.Z);
            Vector3D vec2 = new Vector3D(ductPoint1.X - posDirection.X, ductPoint1.Y - posDirection.Y, ductPoint1.Z - posDirection.Z);

            Vector3D vec3 = new Vector3D(posDirection.X - ductPoint2.X, posDirection.Y - ductPoint2.Y, posDirection.Z - ductPoint2.Z);
            Vector3D vec4 = new Vector3D(ductPoint1.X - negDirection.X, ductPoint1.Y - negDirection.Y, ductPoint1.Z - negDirection.Z);
            Vector3D vec5 = new Vector3D(negDirection.X - ductPoint2.X, negDirection.Y - ductPoint2.Y, negDirection.Z - ductPoint2.Z);

            if (vec2.Length >= vec1.Length ||
                vec3.Length >= vec1.Length ||
                vec4.Length >= vec1.Length ||
                vec5.Length >= vec1.Length
                )
            {
                MessageBoxResult messageResult =
                    MessageBox.Show("the duct is too short to be connected to, " +
                    "or the point you showed is too close to the end of the duct. " +
                    "\r\n Would you like to reposition the component?",
                        this.CustomerData.GetApplicationNameVersion(), MessageBoxButton.YesNo);
                retry = messageResult == MessageBoxResult.Yes;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each joint connects two ducts, and the duct both joints share is the segment between
        /// them. d1 is tested before d2. If no duct is shared, an empty list is passed to
        /// ErasePart.
        /// </summary>
        private void EraseDuctBetweenJointParts(string jointPartHandle, string jointPartHandle2)
        {
            MagiComUtils magiComUtils = MagiComUtils.GetMagiComUtilsInstance();
            string d1, d2, d3, d4;
            magiComUtils.GetTwoConnectedParts(jointPartHandle, out d1, out d2);
            magiComUtils.GetTwoConnectedParts(jointPartHandle2, out d3, out d4);

            AcadHandlesList handlesList = new AcadHandlesList();
            if (d1 == d3 || d1 == d4)
            {
                handlesList.Add(d1);
            }
            else if (d2 == d3 || d2 == d4)
            {
                handlesList.Add(d2);
            }
            magiComUtils.ErasePart(handlesList);
        }

        private void EraseJointParts(string jointPartHandle, string jointPartHandle2)
        {
            AcadHandlesList handlesList = new AcadHandlesList();
            handlesList.Add(jointPartHandle);
            handlesList.Add(jointPartHandle2);
            MagiComUtils.GetMagiComUtilsInstance().ErasePart(handlesList);
        }

        private string FindDuctToConnect(Point3D pos1, Point3D pos2)
        {
            // SelectPart returns space-separated handles found inside the box.
            string foundDucts = MagiComUtils.GetMagiComUtilsInstance().SelectPart(
                pos1.X, pos1.Y, pos1.Z,
                pos2.X, pos2.Y, pos2.Z, "");

            if (string.IsNullOrEmpty(foundDucts))
            {
                return string.Empty;
            }

            // The first handle whose type name is "Duct" wins, compared case-insensitively in the
            // current culture. An empty string means none, and ValidateConnectingToDuct treats
            // that as no duct.
            foreach (string handle in foundDucts.Split(' '))
            {
                 if (handle != string.Empty)
                {
                    string ductType = MagiComUtils.GetMagiComUtilsInstance().GetPartAttribute<string>(handle, "/part/type/name");
                    if (ductType.Equals("Duct", StringComparison.CurrentCultureIgnoreCase))
                    {
                        return handle;
                    }
                }
            }

            return string.Empty;
        }

        public BelviLixAhuComponent()
        {
            this.InitializeProperties();
        }

        /// <summary>
        /// AutoCAD object handle of the parent model of this object
        /// </summary>
        public string ParentHandle { get; set; }

        /// <summary>
        /// Named by the KnownType attribute on this class; it extends the base list with this type.
        /// </summary>
        public static List<Type> GetKnownTypes()
        {
            List<Type> types = BaseBelviLixAhu.GetKnownTypes();
            types.Add(typeof(BelviLixAhuComponent));
            return types;
        }

        public override string GetAhu()
        {
            // CreateAhu below is the inverse of this JSON serialization.
            return JSonSerializeUtils.SerializeObject<BelviLixAhuComponent>(this);
        }

        internal static BelviLixAhuComponent CreateAhu(string obj_data)
        {
            return JSonSerializeUtils.DeserializeObject<BelviLixAhuComponent>(obj_data);
        }

        #region ISerializable Members

        /// <summary>
        /// Serializers that honor OnDeserializing can skip constructors, so this hook repeats the
        /// constructor's initialization.
        /// </summary>
        [OnDeserializing()]
        private void OnDeserializingMethod(StreamingContext context)
        {
            this.InitializeProperties();
        }

        /// <summary>
        /// The part type label defaults to "BelviLix Component". When customer data exists, the
        /// customer name replaces the prefix; for example, customer "Acme" gives "Acme Component".
        /// IsComponent is always set to true.
        /// </summary>
        private void InitializeProperties()
        {
            this.MagiPartType = "BelviLix Component";
            if (this.CustomerData != null)
            {
                this.MagiPartType = string.Format("{0} Component", this.CustomerData.Customer);
            }
            base.IsComponent = true;
        }

        #endregion
    }
}
