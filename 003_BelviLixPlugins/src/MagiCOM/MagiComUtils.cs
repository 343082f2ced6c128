/*
 * Wraps one MagiCOM object behind a shared instance and turns typed C# calls into the attribute
 * paths and XML command strings that object takes. Reads and writes go through GetPartAttribute
 * and SetPartAttribute, which move values as invariant-culture text, so numbers, points and
 * vectors are handled the same under any locale. Each part-creation method builds an XML request
 * with XmlWriter or XDocument and passes it to one of the two private CreatePart overloads, which
 * return the handle the create call writes out. Binary payloads are first loaded into a numbered
 * binary variable, referred to by that id in an attribute or command, and freed afterwards, so the
 * load, use and free order matters. Project queries read a Count(...) value first and then fetch
 * each element by a zero-based index built into the path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media.Media3D;
using System.Xml;
using System.Xml.Linq;

using BelviLix.Plugins.AutoCAD.Utils;
using BelviLix.Plugins.Utils;

namespace BelviLix.Plugins.MagiCOM
{
    /// <summary>
    /// Util class for MagiCOM.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Reviewed.")]
    public class MagiComUtils
    {
        /// <summary>
        /// Get value of part attribute.
        /// </summary>
        /// <typeparam name="T">Type of attribute.</typeparam>
        /// <param name="_handle">Part handle.</param>
        /// <param name="_name">Attribute name.</param>
        /// <returns>Attribute value or default value of the type.</returns>
        public T GetPartAttribute<T>(string _handle, string _name)
        {
            // Delegates with default(T) as the fallback, so a missing int reads as 0, a string as
            // null and a Point3D as the origin. Callers of this overload cannot tell a stored zero
            // from a failed read; pass an explicit default such as NaN or -1 when that matters.
            return this.GetPartAttribute<T>(_handle, _name, default(T));
        }

        /// <summary>
        /// Get value of part attribute.
        /// </summary>
        /// <typeparam name="T">Type of attribute.</typeparam>
        /// <param name="_handle">Part handle.</param>
        /// <param name="_name">Attribute name.</param>
        /// <param name="_default_value">Value returned if the attribute can't be read.</param>
        /// <returns>Attribute value or the given default value.</returns>
        public T GetPartAttribute<T>(string _handle, string _name, T _default_value)
        {
            string attribute;
            // Only a zero status from GetPartAtt counts as success here; any other status skips
            // conversion entirely and the caller's default comes back untouched.
            if (mc.GetPartAtt(_handle, _name, out attribute) == 0)
            {
                // TypeDescriptor finds the converter registered for T, so T decides the parsing:
                // StringConverter passes text through, Int32Converter parses digits, and the WPF
                // Point3D and Vector3D converters parse three numbers.
                TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
                if (converter != null)
                {
                    // Parsing uses the invariant culture, so "1.5" means one and a half on every
                    // machine. Text the converter cannot parse throws out of this method instead
                    // of falling back to the default, e.g. "12.5" read as int.
                    return (T)converter.ConvertFromInvariantString(attribute);
                }
            }

            return _default_value;
        }

        /// <summary>
        /// Set new value to part attribute.
        /// </summary>
        /// <typeparam name="T">Type of attribute.</typeparam>
        /// <param name="_handle">Part handle.</param>
        /// <param name="_name">Attribute name.</param>
        /// <param name="_value">Attribute value.</param>
        /// <returns>Returns 0 if SUCCEED and -1 if FAILED.</returns>
        public int SetPartAttribute<T>(string _handle, string _name, T _value)
        {
            int _return = -1;

            // Points and vectors go to the dedicated SetPartAttPoint call as three doubles and are
            // never turned into text here; a Vector3D is sent through that same point call with
            // its X, Y and Z as the three values.
            if (_value is Point3D)
            {
                // The cast goes through object because C# cannot convert an unconstrained type
                // parameter straight to a struct type.
                var point = (Point3D)(object)_value;
                _return = mc.SetPartAttPoint(_handle, _name, point.X, point.Y, point.Z);
            }
            else if (_value is Vector3D)
            {
                var vector = (Vector3D)(object)_value;
                _return = mc.SetPartAttPoint(_handle, _name, vector.X, vector.Y, vector.Z);
            }
            else
            {
                // Every other type becomes invariant-culture text, so 0.5 is sent as "0.5", never
                // "0,5", an int 1 as "1", and a null value as an empty string.
                _return = mc.SetPartAtt(_handle, _name, Convert.ToString(_value, CultureInfo.InvariantCulture));
            }

            // Each of the three branches assigns the status, so the result is always the status of
            // the call that was made.
            return _return;
        }

        /// <summary>
        /// Binary variable set data from stream.
        /// </summary>
        /// <param name="ivar">Binary variable id.</param>
        /// <param name="dataStream">Data stream.</param>
        /// <returns>Returns 0 if SUCCEED or other value in error case.</returns>
        public int BinVariableSetData(int ivar, Stream dataStream)
        {
            int _return = -1;

            // The amount of binary data informed in the bytes argument must agree with the current size (in bytes) of the binary variable with identifier ivar. Use BelviLix::SetBinVariableSize() to set allocate memory and set the size (in bytes) of the data.
            mc.SetBinVariableSize(ivar, (int)dataStream.Length);

            // post condition: set data
            using (dataStream)
            {
                // read data from the stream to the buffer
                if (dataStream.CanSeek)
                {
                    // Set the position of the stream to the beginning of the stream.
                    dataStream.Position = 0;
                }

                // convert from MemoryStream to binary
                byte[] streamData = new byte[dataStream.Length];
                // The stream length must fit in an int, since both the size and the read count are
                // cast from Length. The buffer always covers the full length; the position is
                // reset to 0 above only for seekable streams.
                int bytesToRead = (int)dataStream.Length;
                int offset = 0;

                // Stream.Read may return fewer bytes than asked, so the loop keeps reading at the
                // running offset until nothing remains. Example: a 10-byte stream read as 6 then 4
                // moves offset from 0 to 6 to 10 and bytesToRead from 10 to 4 to 0.
                do
                {
                    int bytesRead = dataStream.Read(streamData, offset, bytesToRead);
                    // A zero-byte read marks end of stream: the loop stops early and the unread
                    // tail of the buffer stays as zero bytes, which are still sent because the
                    // whole buffer is written.
                    if (bytesRead == 0)
                    {
                        offset = bytesToRead;
                        bytesToRead = 0;
                        break;
                    }

                    offset += bytesRead;
                    bytesToRead -= bytesRead;
                } while (bytesToRead > 0);

                // The full buffer is written at offset 0 after conversion by
                // TypeConversion.ByteArrayToHexString, and the status of that write is what the
                // method returns.
                _return = mc.SetBinVariableData(ivar, 0, TypeConversion.ByteArrayToHexString(streamData));
            }

            // By this point the using block has disposed the stream the caller passed in, so
            // callers must not read from it again.
            return _return;
        }

        /// <summary>
        /// Binary variable set data from file.
        /// </summary>
        /// <param name="ivar">Binary variable id.</param>
        /// <param name="filename">File name.</param>
        /// <returns>Returns 0 if SUCCEED or other value in error case.</returns>
        public int BinVariableSetData(int ivar, string filename)
        {
            // File.OpenRead throws for a missing or locked file before any binary variable is
            // sized or written.
            FileStream dataStream = File.OpenRead(filename);
            int _return = BinVariableSetData(ivar, dataStream);
            // The inner overload has already disposed the stream; closing it again has no further
            // effect. This line runs only if nothing threw.
            dataStream.Close();
            return _return;
        }

        /// <summary>
        /// Binary variable free memory.
        /// </summary>
        /// <param name="ivar">Binary variable id.</param>
        /// <returns>Returns 0 if SUCCEED or other value in error case.</returns>
        public int BinVariableFree(int ivar)
        {
            // Paired with BinVariableSetData: the methods in this class free the same id right
            // after the attribute or product command that refers to it.
            return mc.FreeBinVariable(ivar);
        }

        /// <summary>
        /// Return part connection position, direction, normal and size.
        /// Error code is EWA_ERROR_OBJECT_UNKNOWN if object is not found by the given handle
        /// else Error code is EWA_ERROR_EWA_ERROR_INVALID_ATTRIBUTE if not existing conn_index
        /// </summary>
        /// <param name="handle">Part handle.</param>
        /// <param name="connInd">Connection index.</param>
        /// <returns>PartConnectionData class.</returns>
        public PartConnectionData GetPartConnectionData(string handle, int connInd)
        {
            // Starts from a fresh PartConnectionData, so each value that is not read keeps
            // whatever that type's constructor set.
            PartConnectionData _return = new PartConnectionData();
            // One try surrounds every read, so a conversion exception stops all later reads and
            // returns what was filled so far; e.g. bad direction text leaves Position set but
            // Normal and all sizes unread.
            try
            {
                string attribute = string.Empty;

                // connInd is inserted as given; elsewhere in this class connection indices run
                // from 0 to Count-1, so connInd 1 gives "/part/connection[1]/position/wcs".
                string attributeName = string.Format("/part/connection[{0}]/position/wcs", connInd);
                int ret = mc.GetPartAtt(handle, attributeName, out attribute);
                if (ret == 0)
                {
                    TypeConverter converter = TypeDescriptor.GetConverter(typeof(Point3D));

                    if (converter != null)
                    {
                        _return.Position = (Point3D)converter.ConvertFromInvariantString(attribute);
                    }
                }

                attributeName = string.Format("/part/connection[{0}]/direction/wcs", connInd);
                ret = mc.GetPartAtt(handle, attributeName, out attribute);
                if (ret == 0)
                {
                    TypeConverter converter = TypeDescriptor.GetConverter(typeof(Vector3D));
                    if (converter != null)
                    {
                        _return.Direction = (Vector3D)converter.ConvertFromInvariantString(attribute);
                    }
                }

                attributeName = string.Format("/part/connection[{0}]/normal/wcs", connInd);
                ret = mc.GetPartAtt(handle, attributeName, out attribute);
                if (ret == 0)
                {
                    TypeConverter converter = TypeDescriptor.GetConverter(typeof(Vector3D));
                    if (converter != null)
                    {
                        _return.Normal = (Vector3D)converter.ConvertFromInvariantString(attribute);
                    }
                }

                // size
                attributeName = string.Format("/part/connection[{0}]/ductsize/shape/id", connInd);
                ret = mc.GetPartAtt(handle, attributeName, out attribute);
                if (ret == 0)
                {
                    TypeConverter converter = TypeDescriptor.GetConverter(typeof(int));
                    if (converter != null)
                    {
                        _return.ShapeId = (int)converter.ConvertFromInvariantString(attribute);
                    }
                }

                // The shape decides which size fields are read: the circular id reads only
                // Diameter, any other id reads Height and Width. If the shape id was not read,
                // ShapeId keeps its initial value and that value picks the branch.
                if (_return.ShapeId == (int)MagiDefines.EWA_DuctShapeID.CIRCULAR) // circular
                {
                    attributeName = string.Format("/part/connection[{0}]/ductsize/diameter", connInd);
                    ret = mc.GetPartAtt(handle, attributeName, out attribute);
                    if (ret == 0)
                    {
                        TypeConverter converter = TypeDescriptor.GetConverter(typeof(int));
                        if (converter != null)
                        {
                            // Sizes are parsed as int, so text such as "100.5" throws, ends the
                            // remaining reads through the catch and leaves Diameter unset.
                            _return.Diameter = (int)converter.ConvertFromInvariantString(attribute);
                        }
                    }
                }
                else
                {
                    attributeName = string.Format("/part/connection[{0}]/ductsize/height", connInd);
                    ret = mc.GetPartAtt(handle, attributeName, out attribute);
                    if (ret == 0)
                    {
                        TypeConverter converter = TypeDescriptor.GetConverter(typeof(int));
                        if (converter != null)
                        {
                            _return.Height = (int)converter.ConvertFromInvariantString(attribute);
                        }
                    }

                    attributeName = string.Format("/part/connection[{0}]/ductsize/width", connInd);
                    ret = mc.GetPartAtt(handle, attributeName, out attribute);
                    if (ret == 0)
                    {
                        TypeConverter converter = TypeDescriptor.GetConverter(typeof(int));
                        if (converter != null)
                        {
                            _return.Width = (int)converter.ConvertFromInvariantString(attribute);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // do nothing
            }

            // Exceptions are swallowed above, so an object is always returned and callers cannot
            // tell a complete read from a partial one.
            return _return;
        }

        // Single instance of MagiComUtils
        private static MagiComUtils magiComUtils;

        /// <summary>
        /// Initializes a new instance of the <see cref="MagiComUtils"/> class.
        /// Constructor.
        /// </summary>
        private MagiComUtils()
        {
            // The constructor is private, so instances come only from GetMagiComUtilsInstance, and
            // each one builds its own new MagiCOM.
            mc = new MagiCOM();
        }

        /// <summary>
        /// Copy of MagiCOM class.
        /// </summary>
        private MagiCOM mc;

        /// <summary>
        /// Get instance of MagiComUtils class.
        /// </summary>
        /// <returns>Returns instance of MagiComUtils.MagiComUtils class.</returns>
        public static MagiComUtils GetMagiComUtilsInstance()
        {
            // The shared instance is rebuilt when there is none, when its mc is null, or when
            // McComInstanceCreated is false, so a failed creation is tried again on the next call
            // rather than kept. A rebuild drops the old wrapped object together with any flags set
            // on it.
            if (magiComUtils == null || magiComUtils.mc == null || !magiComUtils.mc.McComInstanceCreated)
            {
                magiComUtils = new MagiComUtils();
            }

            return magiComUtils;
        }

        /// <summary>
        /// Gets the version of the BelviLix.
        /// </summary>
        /// <returns>Version number, groving number.</returns>
        public int GetVersion()
        {
            // Callers in this class compare this integer with a threshold, as SelectPart and
            // IsBelviLixLoaded do, treating a larger number as a newer build.
            return mc.GetVersion();
        }

        // track calls flag
        /// <summary>
        /// Gets or sets a value indicating whether track ecb functions calls.
        /// </summary>
        public bool TrackCalls
        {
            get
            {
                // No copy is kept here; the flag lives in the wrapped object, so after
                // GetMagiComUtilsInstance builds a new instance it is whatever that new object
                // starts with.
                return mc.TrackCalls;
            }

            set
            {
                mc.TrackCalls = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether log errors is activated.
        /// </summary>
        public bool LogErrors
        {
            get
            {
                // Several probes below save this flag, clear it, read an attribute that may not
                // exist and then restore it, so that expected failures are not logged.
                return mc.LogErrors;
            }

            set
            {
                mc.LogErrors = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether log everything is activated.
        /// </summary>
        public bool LogEverything
        {
            get
            {
                // Pass-through like TrackCalls; the value is held by the wrapped object only.
                return mc.LogEverything;
            }

            set
            {
                mc.LogEverything = value;
            }
        }

        /// <summary>
        /// Gets the last call as string.
        /// </summary>
        /// <returns>Call as string, otherwise empty string.</returns>
        public string GetLastCallString()
        {
            // The add-product methods below append this text to their exception messages right
            // after a failing call, so it describes the most recent call made.
            return mc.GetLastCallString();
        }

        /// <summary>
        /// Gets the last error.
        /// </summary>
        /// <returns>Error as string, otherwise empty string.</returns>
        public string GetLastError()
        {
            // Pass-through; reading it does not change any state in this class.
            return mc.GetLastError();
        }

        /// <summary>
        /// Converts Point/Vector to string.
        /// </summary>
        /// <typeparam name="T">Point3D or Vector3D.</typeparam>
        /// <param name="pointOrVector">Point or Vector.</param>
        /// <returns>String.</returns>
        public string POrVTostring<T>(T pointOrVector) where T : IFormattable
        {
            StringBuilder returnSB = new StringBuilder();
            // Only Point3D and Vector3D produce text; any other IFormattable T gives an empty
            // string. Example: Point3D(1, 2.5, -3) becomes "1 2.5 -3", space-separated with
            // invariant decimals.
            if (pointOrVector is Point3D)
            {
                var point = (Point3D)(object)pointOrVector;
                returnSB.AppendFormat("{0} {1} {2}", point.X.ToString(CultureInfo.InvariantCulture), point.Y.ToString(CultureInfo.InvariantCulture), point.Z.ToString(CultureInfo.InvariantCulture));
            }
            else if (pointOrVector is Vector3D)
            {
                var vector = (Vector3D)(object)pointOrVector;
                returnSB.AppendFormat("{0} {1} {2}", vector.X.ToString(CultureInfo.InvariantCulture), vector.Y.ToString(CultureInfo.InvariantCulture), vector.Z.ToString(CultureInfo.InvariantCulture));
            }

            // The shunt creation methods use this for their WCS values, while the XmlWriter
            // builders use TypeConversion.NPVtoString instead.
            return returnSB.ToString();
        }

        /// <summary>
        /// Get parts (not endconnections) that are connected (one ore more times) to the part defined by the given handle.
        /// </summary>
        /// <param name="handle">selectParts result string.AcadHandle.</param>
        /// <returns>Return list of selectParts string results.</returns>
        public AcadHandlesList GetAllParts(string handle)
        {
            // The list starts with the given handle itself, so the result always holds it, even
            // when the part has no connections.
            var cadHandles = new AcadHandlesList { { handle } };
            bool continueFind = true;
            // Each pass adds the parts one hop beyond the current set and stops on the first pass
            // that adds nothing. A chain A-B-C started from A takes three passes: add B, add C,
            // then none. Every pass queries every handle found so far.
            while (continueFind)
            {
                continueFind = GetParts(ref cadHandles);
            }

            return cadHandles;
        }

        /// <summary>
        /// Get parts that are connected (one ore more times) to the parts defined by the given handles.
        /// </summary>
        /// <param name="handles">Array of handle.</param>
        /// <returns>Return true is more part were found.</returns>
        private bool GetParts(ref AcadHandlesList handles)
        {
            // GetAllConnectedParts is called with onlyRealHandles true, so connection ends that
            // IsRealAcadHandle rejects never enter the result, and only handles absent from the
            // current list are gathered, which lets the outer loop reach its stopping point.
            var connHandles = new AcadHandlesList();
            // for all cad handles
            foreach (string h in handles)
            {
                // enumerate part connections
                foreach (string e in GetAllConnectedParts(h, true))
                {
                    // check if handle already exists than don't add handle it
                    if (!handles.Contains(e))
                    {
                        connHandles.Add(e);
                    }
                }
            }

            // Check if we found any new handles
            if (connHandles.Count == 0)
            {
                // No new handle was found, which tells GetAllParts to stop looping.
                return false;
            }

            // There were some connections added so just search recursivly new handles
            handles.Add(connHandles);
            // The new handles are appended to the caller's list in place, so the next pass scans
            // them as well.
            return true;
        }

        /// <summary>
        /// Write BelviLixConnectionStub part list to xml.
        /// </summary>
        /// <param name="xmlw">XmlWriter.</param>
        /// <param name="Connections">List of BelviLixConnectionStub to write xml.</param>
        private int WriteConnectionStubConnections(ref XmlWriter xmlw, ref IEnumerable<IBelviLixConnectionStub> Connections)
        {
            // A null sequence writes nothing and returns 0, the same result as an empty one, and
            // CreateConnectionStub throws on 0.
            if (Connections == null)
            {
                return 0;
            }

            int connectionsCount = 0;

            // Each connection becomes one Connection element holding Position, Direction and
            // Normal as WCS text and a Shape ID, followed by the size elements that the shape id
            // selects.
            xmlw.WriteStartElement("Connections");

            foreach (var conn in Connections)
            {
                xmlw.WriteStartElement("Connection");

                xmlw.WriteStartElement("Position");
                xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(conn.Position));
                xmlw.WriteEndElement();   // Position

                xmlw.WriteStartElement("Direction");
                xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(conn.Direction));
                xmlw.WriteEndElement();   // Direction

                xmlw.WriteStartElement("Normal");
                xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(conn.Normal));
                xmlw.WriteEndElement();   // Normal

                xmlw.WriteStartElement("Shape");
                xmlw.WriteElementString("ID", conn.ShapeID.ToString());
                xmlw.WriteEndElement();   // Shape

                // The circular id writes only Diameter and the rectangular id writes Width then
                // Height; any other id throws here, so the command is never sent and no part is
                // created.
                if (conn.ShapeID == (int)MagiDefines.EWA_DuctShapeID.CIRCULAR)
                {
                    xmlw.WriteElementString("Diameter", TypeConversion.NPVtoString(conn.Diameter));
                }
                else if (conn.ShapeID == (int)MagiDefines.EWA_DuctShapeID.RECTANGULAR)
                {
                    xmlw.WriteElementString("Width", TypeConversion.NPVtoString(conn.Width));
                    xmlw.WriteElementString("Height", TypeConversion.NPVtoString(conn.Height));
                }
                else
                {
                    throw new ApplicationException("CreateConnectionStub: Unknown shape id = " + conn.ShapeID);
                }

                xmlw.WriteEndElement();   // Connection

                // The count lets the caller reject a non-null sequence that yielded no items.
                connectionsCount++;
            }

            xmlw.WriteEndElement();   // Connections

            return connectionsCount;
        }

    /// <summary>
    /// Variant of the main overload with Connections moved ahead of the optional values so those
    /// can take defaults. The -1 and 0 defaults make the main overload leave those elements out,
    /// except where it raises a value to its lower bound first.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Reviewed.")]
        public string CreateConnectionStub(string FunctionName, string ParentHandle,
            IEnumerable<IBelviLixConnectionStub> Connections,
            int SystemID,
            int SystemTypeID = -1,
            string CustomPartType = "",
            double Qv_set_ls = 0,
            double Dp_set_Pa = 0,
            double DpCurve_Qv_ls = 0,
            double DpCurve_dp_Pa = 0,
            double P_Heating_W = 0,
            IEnumerable<double> SoundGeneration_dB = null,
            IEnumerable<double> SoundAttenuation_dB = null)
        {
            // Only reorders the arguments; all logic is in the main overload.
            return CreateConnectionStub(FunctionName, ParentHandle, SystemID, SystemTypeID, CustomPartType, Qv_set_ls, Dp_set_Pa, DpCurve_Qv_ls, DpCurve_dp_Pa, P_Heating_W, SoundGeneration_dB, SoundAttenuation_dB, Connections);
        }

        /// <summary>
        /// String names that CreateConnectionStub compares FunctionName against. The method also
        /// tests for "HeatingDevice", which has no field here, while Plug and GasDevice match none
        /// of its branches, so for them only the common elements and connections are written.
        /// </summary>
        public class ConnectionStub_FunctionalType
        {
            public static readonly string Fan = "Fan";
            public static readonly string DuctworkRoot = "DuctworkRoot";
            public static readonly string Pump = "Pump";
            public static readonly string PipeworkRoot = "PipeworkRoot";
            public static readonly string Plug = "Plug";
            public static readonly string TerminalDevice = "TerminalDevice";
            public static readonly string WaterDevice = "WaterDevice";
            public static readonly string Radiator = "Radiator";
            public static readonly string HotColdWaterJoint = "HotColdWaterJoint";
            public static readonly string HotCircWaterJoint = "HotCircWaterJoint";
            public static readonly string NBranch = "NBranch";
            public static readonly string Component = "Component";
            public static readonly string GasDevice = "GasDevice";
        }

        /// <summary>
        /// SystemType.
        /// </summary>
        public enum SystemTypeName
        {
            /// <summary>
            /// GetSystems and GetVentilationSystems use ToString() of these members as a path
            /// segment, so renaming a member changes the path read; ductwork gives
            /// "/project/ductwork/system".
            /// </summary>
            ductwork = 0,
            heating = 1,
            water = 2,
            sewer = 3,
            sprinkler = 4,
            gas = 5,
            electric = 6,
            data = 7,
            cableroute = 8,
        }

[SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Reviewed.")]
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1651:DoNotUsePlaceholderElements", Justification = "Reviewed")]
        public string CreateConnectionStub(string FunctionName, string ParentHandle,
            int SystemID, int SystemTypeID, string CustomPartType, double Qv_set_ls, double Dp_set_Pa, double DpCurve_Qv_ls, double DpCurve_dp_Pa, double P_Heating_W,
            IEnumerable<double> SoundGeneration_dB, IEnumerable<double> SoundAttenuation_dB,
            IEnumerable<IBelviLixConnectionStub> Connections)
        {
            // Builds one CreateConnectionStub XML command. Elements are written only for the
            // function names that use them, and each numeric value is clamped or dropped by the
            // thresholds below before the command is sent.
            StringBuilder xmlsb = new StringBuilder();
            // The text in the StringBuilder is complete only after Flush and Close below, so it is
            // read only after those calls.
            XmlWriter xmlw = XmlWriter.Create(xmlsb);

            xmlw.WriteStartElement("CreateConnectionStub");

            xmlw.WriteStartElement("Function");
            xmlw.WriteElementString("Name", FunctionName);
            xmlw.WriteEndElement();   // function

            // ParentPart is written only when IsRealAcadHandle accepts the handle; any other value
            // is left out without an error.
            if (AcadHandlesList.IsRealAcadHandle(ParentHandle))
            {
                xmlw.WriteElementString("ParentPart", ParentHandle);
            }

            xmlw.WriteStartElement("System");
            xmlw.WriteElementString("ID", SystemID.ToString());

            // A negative SystemTypeID, such as the -1 default, leaves the Type element out of
            // System.
            if (SystemTypeID >= 0)
            {
                xmlw.WriteStartElement("Type");
                xmlw.WriteElementString("ID", SystemTypeID.ToString());
                xmlw.WriteEndElement();   // Type
            }

            xmlw.WriteEndElement();   // System

            // Null and empty both leave CustomPartType out.
            if (!string.IsNullOrEmpty(CustomPartType))
            {
                xmlw.WriteElementString("CustomPartType", CustomPartType);
            }

            // Qv_Set applies to TerminalDevice, Radiator, HeatingDevice and WaterDevice. The first
            // three are clamped into 1e-05..99999 first, so a 0 rises to 1e-05 and is still
            // written, while a WaterDevice is written only when its own value reaches 1e-05.
            if (FunctionName == ConnectionStub_FunctionalType.TerminalDevice || FunctionName == ConnectionStub_FunctionalType.Radiator || FunctionName == "HeatingDevice" || FunctionName == ConnectionStub_FunctionalType.WaterDevice)
            {
                // apply limits if terminal type
                if (FunctionName == ConnectionStub_FunctionalType.TerminalDevice || FunctionName == ConnectionStub_FunctionalType.Radiator || FunctionName == "HeatingDevice")
                {
                    Qv_set_ls = TypeConversion.Clamp(Qv_set_ls, 1e-05, 99999d);
                }

                // This test uses >=, while the pressure and curve tests below use >, so a value of
                // exactly 1e-05 is written here.
                if (Qv_set_ls >= 1e-05)
                {
                    xmlw.WriteStartElement("Qv_Set");
                    xmlw.WriteElementString("ls", TypeConversion.NPVtoString(Qv_set_ls));
                    xmlw.WriteEndElement();   // Qv_set
                }
            }

            // set dp_set if "device" or "balance root" or "duct/pipework row" or "pump"
            if (FunctionName == ConnectionStub_FunctionalType.DuctworkRoot || FunctionName == ConnectionStub_FunctionalType.Fan || FunctionName == ConnectionStub_FunctionalType.PipeworkRoot || FunctionName == ConnectionStub_FunctionalType.Pump || FunctionName == ConnectionStub_FunctionalType.TerminalDevice || FunctionName == ConnectionStub_FunctionalType.Radiator || FunctionName == ConnectionStub_FunctionalType.HotColdWaterJoint || FunctionName == ConnectionStub_FunctionalType.HotCircWaterJoint || FunctionName == "HeatingDevice" || FunctionName == ConnectionStub_FunctionalType.WaterDevice || FunctionName == ConnectionStub_FunctionalType.NBranch || FunctionName == ConnectionStub_FunctionalType.Component)
            {
                // apply tolerance limits if terminal type or radiator
                if (FunctionName == ConnectionStub_FunctionalType.TerminalDevice || FunctionName == ConnectionStub_FunctionalType.Radiator || FunctionName == "HeatingDevice")
                {
                    // Only TerminalDevice, Radiator and HeatingDevice clamp dp into 1e-06..99999;
                    // the other listed functions send their value uncapped, so a pressure above
                    // 99999 for a Fan is written as given.
                    Dp_set_Pa = TypeConversion.Clamp(Dp_set_Pa, 1e-06, 99999d);
                }

                // Strictly greater than 1e-06: a zero clamped up to 1e-06 still fails this test,
                // so a terminal device with dp 0 gets no dp_Set, unlike Qv_Set above.
                if (Dp_set_Pa > 1e-06)
                {
                    xmlw.WriteStartElement("dp_Set");
                    xmlw.WriteElementString("Pa", TypeConversion.NPVtoString(Dp_set_Pa));
                    xmlw.WriteEndElement();   // dp_set
                }
            }

            // set DpCurve if "device" or "balance root" or "duct row" or "pump"
            if (FunctionName == ConnectionStub_FunctionalType.DuctworkRoot || FunctionName == ConnectionStub_FunctionalType.Fan || FunctionName == ConnectionStub_FunctionalType.PipeworkRoot || FunctionName == ConnectionStub_FunctionalType.Pump || FunctionName == ConnectionStub_FunctionalType.HotColdWaterJoint
                || FunctionName == ConnectionStub_FunctionalType.HotCircWaterJoint || FunctionName == ConnectionStub_FunctionalType.NBranch || FunctionName == ConnectionStub_FunctionalType.Component || FunctionName == ConnectionStub_FunctionalType.TerminalDevice)
            {
                // The curve needs both a flow above 1e-05 and a pressure above 1e-06; the clamps
                // after that only cap each value at 99999. Radiator, HeatingDevice and WaterDevice
                // are not in the list, so they never get a DpCurve.
                if (DpCurve_Qv_ls > 1e-05 && DpCurve_dp_Pa > 1e-06)
                {
                    xmlw.WriteStartElement("DpCurve");

                    xmlw.WriteStartElement("Qv");
                    xmlw.WriteElementString("ls", TypeConversion.NPVtoString(TypeConversion.Clamp(DpCurve_Qv_ls, 1e-05, 99999d)));
                    xmlw.WriteEndElement();

                    xmlw.WriteStartElement("dp");
                    xmlw.WriteElementString("Pa", TypeConversion.NPVtoString(TypeConversion.Clamp(DpCurve_dp_Pa, 1e-06, 99999d)));
                    xmlw.WriteEndElement();

                    xmlw.WriteEndElement();
                }
            }

            // set Power if "radiator"
            if (FunctionName == ConnectionStub_FunctionalType.Radiator && P_Heating_W > 1e-05)
            {
                xmlw.WriteStartElement("P_Heating");
                // Heating power is written only for Radiator, not HeatingDevice, and is capped at
                // 999999, ten times the other upper bounds.
                xmlw.WriteElementString("W", TypeConversion.NPVtoString(TypeConversion.Clamp(P_Heating_W, 1e-05, 999999d)));
                xmlw.WriteEndElement();   // p_heating
            }

            // sound generation
            if (SoundGeneration_dB != null)
            {
                // Generation sound is written only for DuctworkRoot, Fan, NBranch and Component;
                // the values are joined by TypeConversion.GetSpaceDelimeteredString, and an empty
                // result writes nothing.
                if (FunctionName == ConnectionStub_FunctionalType.DuctworkRoot || FunctionName == ConnectionStub_FunctionalType.Fan || FunctionName == ConnectionStub_FunctionalType.NBranch || FunctionName == ConnectionStub_FunctionalType.Component)
                {
                    string soundStr = TypeConversion.GetSpaceDelimeteredString<double>(SoundGeneration_dB);

                    if (!string.IsNullOrEmpty(soundStr))
                    {
                        xmlw.WriteStartElement("Sound");
                        xmlw.WriteStartElement("Generation");
                        xmlw.WriteElementString("dB", soundStr);
                        xmlw.WriteEndElement();   // Generation
                        xmlw.WriteEndElement();   // Sound
                    }
                }
            }

            // sound attenuation
            if (SoundAttenuation_dB != null)
            {
                // Attenuation is limited to NBranch and Component. When both sound lists are given
                // for those, two separate Sound elements are written, one for generation and one
                // for attenuation.
                if (FunctionName == ConnectionStub_FunctionalType.NBranch || FunctionName == ConnectionStub_FunctionalType.Component)
                {
                    string soundStr = TypeConversion.GetSpaceDelimeteredString<double>(SoundAttenuation_dB);

                    if (!string.IsNullOrEmpty(soundStr))
                    {
                        xmlw.WriteStartElement("Sound");
                        xmlw.WriteStartElement("Attenuation");
                        xmlw.WriteElementString("dB", soundStr);
                        xmlw.WriteEndElement();   // Attenuation
                        xmlw.WriteEndElement();   // Sound
                    }
                }
            }

            // connections list (Position&Normal):
            if (Connections == null || WriteConnectionStubConnections(ref xmlw, ref Connections) == 0)
            {
                // Connections are written last and checked only after all other elements; with
                // none, this throws and the command is never sent, so at least one connection is
                // required. The null test comes first, so a null sequence never reaches the
                // writer.
                throw new ApplicationException("CreateConnectionStub: There are no connections.");
            }

            xmlw.WriteEndElement();   // CreateConnectionStub
            xmlw.Flush();
            xmlw.Close();

            string part_acad_handle = "";

            // create part
            mc.CreateConnectionStub(xmlsb.ToString(), out part_acad_handle);

            // The handle written out by the create call is returned as it is; the call's status
            // code is not used here.
            return part_acad_handle;
        }

        /// <summary>
        /// Writes the lower and upper sizing-flow limits and the message as three attributes on the
        /// given handle. The doubles are sent as invariant text, e.g. 12.5 as "12.5", and the three
        /// status codes are discarded.
        /// </summary>
        public void SetAirFlowLimits(
            string conn_acad_handle,
            double Qv_MinLimit_ls,
            double Qv_MaxLimit_ls,
            string Qv_LimitErrorMsg)
        {
            // Mandatory
            this.SetPartAttribute(conn_acad_handle, "/Part/Qv_SizingFlow/Limit/Lower/ls", Qv_MinLimit_ls);
            this.SetPartAttribute(conn_acad_handle, "/Part/Qv_SizingFlow/Limit/Upper/ls", Qv_MaxLimit_ls);
            this.SetPartAttribute(conn_acad_handle, "/Part/Qv_SizingFlow/Limit/Message", Qv_LimitErrorMsg);
        }

        /// <summary>
        /// Creates an EWAPART_CUSTOM part and returns its handle. An empty CustomPartType falls
        /// back to "Special", and ProductCode fills ifcClassType, which also falls back to
        /// "Special" when empty.
        /// </summary>
        public string CreateCustomObject(
            string SystemID,
            Point3D Position,
            Vector3D Direction,
            Vector3D Normal,
            string CustomPartType,
            string ProductCode,
            string LayerName)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriter xmlw = XmlWriter.Create(sb);

            xmlw.WriteStartElement("CreatePart");
            xmlw.WriteStartElement("Part");

            xmlw.WriteStartElement("Type");
                xmlw.WriteElementString("Define", "EWAPART_CUSTOM");
            xmlw.WriteEndElement();   // Type

            xmlw.WriteStartElement("System");
                xmlw.WriteElementString("ID", SystemID);
            xmlw.WriteEndElement();   // System

            xmlw.WriteStartElement("Position");
                xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(Position));
            xmlw.WriteEndElement();   // Position

            xmlw.WriteStartElement("Direction");
                xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(Direction));
            xmlw.WriteEndElement();   // Direction

            xmlw.WriteStartElement("Normal");
                xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(Normal));
            xmlw.WriteEndElement();   // Normal

            xmlw.WriteElementString("CustomPartType", string.IsNullOrEmpty(CustomPartType) ? "Special" : CustomPartType);

            xmlw.WriteElementString("ifcClassType", string.IsNullOrEmpty(ProductCode) ? "Special" : ProductCode);

            // Productcode is left out when empty, while ifcClassType above is always written.
            if (!string.IsNullOrEmpty(ProductCode))
            {
                xmlw.WriteElementString("Productcode", ProductCode);
            }

            // LayerName is written as given; a null name writes an empty Name element.
            xmlw.WriteStartElement("Geometry");
                xmlw.WriteStartElement("Layer");
                    xmlw.WriteElementString("Name", LayerName);
                xmlw.WriteEndElement();   // Layer
            xmlw.WriteEndElement();   // Geometry

            xmlw.WriteEndElement();   // Part
            xmlw.WriteEndElement();   // CreatePart
            xmlw.Flush();
            xmlw.Close();

            // Goes through the StringBuilder overload of CreatePart, which sends the text and
            // returns the handle.
            return CreatePart(sb);
        }

        /// <summary>
        /// Binary variable 1 serves as a scratch slot: the model is loaded, its id is set as the
        /// QModel binvar attribute, and the slot is freed right after, so nothing later can read
        /// it. Other methods here also use slot 1, so these steps must not interleave with them.
        /// </summary>
        public void SetGeometryForCustomObject_QModel(
            string PartHandle,
            Stream QModelStream,
            string QModelParams)
        {
            int qmodelBinVar = 1;
            // The load's status is not checked, so the attribute is set even if loading failed.
            this.BinVariableSetData(qmodelBinVar, QModelStream);

            this.SetPartAttribute(PartHandle, "/Part/Geometry/Source[0]/QModel/binvar", qmodelBinVar);
            this.BinVariableFree(qmodelBinVar);
            // Params is written only when non-empty; a null or empty value leaves any existing
            // Params as it is.
            if (!string.IsNullOrEmpty(QModelParams))
            {
                this.SetPartAttribute(PartHandle, "/Part/Geometry/Source[0]/QModel/Params", QModelParams);
            }
        }

        public void SetGeometryForCustomObject_QModel(
            string PartHandle,
            string FileName,
            string QModelParams)
        {
            // Opens the file and hands it on; BinVariableSetData disposes the stream, and the
            // Close here runs only if nothing threw.
            FileStream qmodelStream = File.OpenRead(FileName);
            this.SetGeometryForCustomObject_QModel(PartHandle, qmodelStream, QModelParams);
            qmodelStream.Close();
        }

        public void SetGeometryForCustomObject_GM_Model(
           string PartHandle,
           Stream gm_model_stream)
        {
            // Same slot-1 load, set and free order as the QModel overload, with the binvar under
            // gm_model and no parameters.
            int gm_modelBinVar = 1;
            this.BinVariableSetData(gm_modelBinVar, gm_model_stream);
            this.SetPartAttribute(PartHandle, "/Part/Geometry/Source[0]/gm_model/binvar", gm_modelBinVar);
            this.BinVariableFree(gm_modelBinVar);
        }

        public void SetGeometryForCustomObject_ACAD_Block(
            string PartHandle,
            string ACAD_Block_Name)
        {
            // Points the geometry at a block by name through one attribute; no binary variable is
            // involved.
            this.SetPartAttribute(PartHandle, "/Part/Geometry/Source[0]/Block/Name", ACAD_Block_Name);
        }

        /// <summary>
        /// Writes the QPD class and product keys as direct children of CreatePart, then type,
        /// system, orientation, flow and the optional grille and collar values inside Part.
        /// </summary>
        public string CreateAirTerminalDevice(
            string QPDClassName,
            string UserCode,
            string ProductFamilyKey,
            string ProductKey,
            string PartTypeDefine,
            string SystemID,
            Point3D Position,
            Vector3D Direction,
            Vector3D Normal,
            double AirFlow_l_s,
            int GrilleAngle_deg,
            int CollarLength_mm)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriter xmlw = XmlWriter.Create(sb);

            xmlw.WriteStartElement("CreatePart");

            xmlw.WriteStartElement("QPDClass");
                xmlw.WriteElementString("Name", QPDClassName);
            xmlw.WriteEndElement();   // QPDClass

            xmlw.WriteElementString("Usercode", UserCode);
            xmlw.WriteElementString("Productfamilykey", ProductFamilyKey);
            xmlw.WriteElementString("Productkey", ProductKey);

            xmlw.WriteStartElement("Part");

            xmlw.WriteStartElement("Type");
                xmlw.WriteElementString("Define", PartTypeDefine);
            xmlw.WriteEndElement();   // Type

            xmlw.WriteStartElement("System");
                xmlw.WriteElementString("ID", SystemID);
            xmlw.WriteEndElement();   // System

            xmlw.WriteStartElement("Position");
                xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(Position));
            xmlw.WriteEndElement();   // Position

            xmlw.WriteStartElement("Direction");
                xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(Direction));
            xmlw.WriteEndElement();   // Direction

            xmlw.WriteStartElement("Normal");
                xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(Normal));
            xmlw.WriteEndElement();   // Normal

            xmlw.WriteStartElement("qv_set");
                // Flow is written with invariant culture and without the clamping
                // CreateConnectionStub applies, so 12.5 is sent as "12.5" and a 0 as "0".
                xmlw.WriteElementString("ls", AirFlow_l_s.ToString(CultureInfo.InvariantCulture));
            xmlw.WriteEndElement();   // qv_set

            // An angle or collar length of 0 or less leaves its element out, so 0 acts as unset.
            if (GrilleAngle_deg > 0)
            {
                xmlw.WriteElementString("GrilleAngle", GrilleAngle_deg.ToString());
            }

            if (CollarLength_mm > 0)
            {
                xmlw.WriteElementString("CollarLength", CollarLength_mm.ToString());
            }

            xmlw.WriteEndElement();   // Part
            xmlw.WriteEndElement();   // CreatePart
            xmlw.Flush();
            xmlw.Close();

            // Sent through the StringBuilder overload of CreatePart, whose handle is returned.
            return CreatePart(sb);
        }

        /// <summary>
        /// Builds the request as an XDocument with ValveConfiguration ID fixed at "3001" and a
        /// BalancingValve with dpmin and dpmax beside a single control-valve kv. All values are
        /// strings passed through unchanged, so the caller decides their number format; a null
        /// value gives an empty element.
        /// </summary>
        public string CreateControlAndBalancingValveShunt(
            string UserCode,
            string ProductFamilyKey,
            string ProductKey,
            string SystemID,
            string SecondarySystemID,
            string BehaviorList,
            string QvSizingLS,
            string DrivingPressureMinPa,
            string BValveDPMin,
            string BValveDPMax,
            string ControlValveKV,
            string DeltaTMode,
            string DeltaT,
            string QvTolPrs,
            string DpTolPrs,
            Point3D Pos,
            Vector3D Dir,
            Vector3D Nor)
        {
            // create xml 

            var doc = new XDocument(
                new XElement("CreatePart",
                    new XElement("QPDClass", new XElement("Name", "hShuntStationType")),
                    new XElement("Usercode", UserCode),
                    new XElement("Productfamilykey", ProductFamilyKey),
                    new XElement("Productkey", ProductKey),
                    new XElement("SecondaryHeatingSystem", new XElement("ID", SecondarySystemID)),
                    new XElement("Part",
                        new XElement("Type",
                            new XElement("Define", "EWAPART_SHUNT")),
                             new XElement("Behavior",
                                new XElement("List", BehaviorList)
                                 ),
                            new XElement("Position",
                                new XElement("WCS", POrVTostring(Pos))
                                ),
                            new XElement("Normal",
                                new XElement("WCS", POrVTostring(Nor))
                                ),
                            new XElement("Direction",
                                new XElement("WCS", POrVTostring(Dir))
                                ),
                            new XElement("System",
                                new XElement("ID", SystemID)
                                ),
                            new XElement("Shunt",
                                new XElement("ValveConfiguration",
                                    new XElement("ID", "3001")
                                ),
                                new XElement("Qv_Sizing",
                                    new XElement("ls", QvSizingLS)
                                ),
                                new XElement("DrivingPressure",
                                    new XElement("min",
                                        new XElement("Pa", DrivingPressureMinPa)
                                    )
                                ),
                                new XElement("ControlValve",
                                    new XElement("kv", ControlValveKV)
                                ),
                                new XElement("BalancingValve",
                                    new XElement("kv",
                                        new XElement("dpmin", BValveDPMin),
                                        new XElement("dpmax", BValveDPMax)
                                    )
                                ),
                                new XElement("deltaTmode",
                                    new XElement("ID", DeltaTMode)
                                    ),
                                new XElement("deltaT", DeltaT),
                                new XElement("Tolerance",
                                    new XElement("Qv",
                                        new XElement("prs", QvTolPrs)
                                    ),
                                    new XElement("dp",
                                        new XElement("prs", DpTolPrs)
                                    )
                                )
                            )   // "shunt"
                        )   // "part"
                    )   // "createpart"
                );

            // Sent through the XDocument overload of CreatePart, which serializes the tree without
            // formatting.
            return CreatePart(doc);
        }

        /// <summary>
        /// Same layout as the balancing-valve shunt, but ValveConfiguration is "3002", the
        /// ControlValve kv holds dpmin and dpmax children, and no BalancingValve element is
        /// written.
        /// </summary>
        public string CreateAdjustableControlValveShunt(
            string UserCode,
            string ProductFamilyKey,
            string ProductKey,
            string SystemID,
            string SecondarySystemID,
            string BehaviorList,
            string QvSizingLS,
            string DrivingPressureMinPa,
            string CValveKVforMinDP,
            string CValveKVforMaxDP,
            string DeltaTMode,
            string DeltaT,
            string QvTolPrs,
            string DpTolPrs,
            Point3D Pos,
            Vector3D Dir,
            Vector3D Nor)
        {
            // create xml 

            var doc = new XDocument(
                new XElement("CreatePart",
                    new XElement("QPDClass", new XElement("Name", "hShuntStationType")),
                    new XElement("Usercode", UserCode),
                    new XElement("Productfamilykey", ProductFamilyKey),
                    new XElement("Productkey", ProductKey),
                    new XElement("SecondaryHeatingSystem", new XElement("ID", SecondarySystemID)),
                    new XElement("Part",
                        new XElement("Type",
                            new XElement("Define", "EWAPART_SHUNT")),
                             new XElement("Behavior",
                                new XElement("List", BehaviorList)
                                 ),
                            new XElement("Position",
                                new XElement("WCS", POrVTostring(Pos))
                                ),
                            new XElement("Normal",
                                new XElement("WCS", POrVTostring(Nor))
                                ),
                            new XElement("Direction",
                                new XElement("WCS", POrVTostring(Dir))
                                ),
                            new XElement("System",
                                new XElement("ID", SystemID)
                                ),
                            new XElement("Shunt",
                                new XElement("ValveConfiguration",
                                    // valve configuration
                                    new XElement("ID", "3002")
                                ),
                                new XElement("Qv_Sizing",
                                    new XElement("ls", QvSizingLS)
                                ),
                                new XElement("DrivingPressure",
                                    new XElement("min",
                                        new XElement("Pa", DrivingPressureMinPa)
                                    )
                                ),
                                new XElement("ControlValve",
                                    new XElement("kv",
                                        new XElement("dpmin", CValveKVforMinDP),
                                        new XElement("dpmax", CValveKVforMaxDP)
                                    )
                                ),
                                new XElement("deltaTmode",
                                    new XElement("ID", DeltaTMode)
                                    ),
                                new XElement("deltaT", DeltaT),
                                new XElement("Tolerance",
                                    new XElement("Qv",
                                        new XElement("prs", QvTolPrs)
                                    ),
                                    new XElement("dp",
                                        new XElement("prs", DpTolPrs)
                                    )
                                )
                            )   // "shunt"
                        )   // "part"
                    )   // "createpart"
                );

            // Sent through the XDocument overload of CreatePart, as in the other shunt methods.
            return CreatePart(doc);
        }

        /// <summary>
        /// ValveConfiguration is "3003" here; ControlValve holds dpmin and dpmax elements each with
        /// a Pa child, so pressures are passed rather than kv values, and there is no
        /// BalancingValve.
        /// </summary>
        public string CreatePressureIndependentControlValveShunt(
          string UserCode,
          string ProductFamilyKey,
          string ProductKey,
          string SystemID,
          string SecondarySystemID,
          string BehaviorList,
          string QvSizingLS,
          string DrivingPressureMinPa,
          string CValveDPMinPa,
          string CValveDPMaxPa,
          string DeltaTMode,
          string DeltaT,
          string QvTolPrs,
          string DpTolPrs,
          Point3D Pos,
          Vector3D Dir,
          Vector3D Nor)
        {
            // create xml 

            var doc = new XDocument(
                new XElement("CreatePart",
                    new XElement("QPDClass", new XElement("Name", "hShuntStationType")),
                    new XElement("Usercode", UserCode),
                    new XElement("Productfamilykey", ProductFamilyKey),
                    new XElement("Productkey", ProductKey),
                    new XElement("SecondaryHeatingSystem", new XElement("ID", SecondarySystemID)),
                    new XElement("Part",
                        new XElement("Type",
                            new XElement("Define", "EWAPART_SHUNT")),
                             new XElement("Behavior",
                                new XElement("List", BehaviorList)
                                 ),
                            new XElement("Position",
                                new XElement("WCS", POrVTostring(Pos))
                                ),
                            new XElement("Normal",
                                new XElement("WCS", POrVTostring(Nor))
                                ),
                            new XElement("Direction",
                                new XElement("WCS", POrVTostring(Dir))
                                ),
                            new XElement("System",
                                new XElement("ID", SystemID)
                                ),
                            new XElement("Shunt",
                                new XElement("ValveConfiguration",
                                    // valve configuration
                                    new XElement("ID", "3003")
                                ),
                                new XElement("Qv_Sizing",
                                    new XElement("ls", QvSizingLS)
                                ),
                                new XElement("DrivingPressure",
                                    new XElement("min",
                                        new XElement("Pa", DrivingPressureMinPa)
                                    )
                                ),
                                new XElement("ControlValve",
                                    new XElement("dpmin",
                                        new XElement("Pa", CValveDPMinPa)
                                    ),
                                    new XElement("dpmax",
                                        new XElement("Pa", CValveDPMaxPa)
                                    )
                                ),
                                new XElement("deltaTmode",
                                    new XElement("ID", DeltaTMode)
                                    ),
                                new XElement("deltaT", DeltaT),
                                new XElement("Tolerance",
                                    new XElement("Qv",
                                        new XElement("prs", QvTolPrs)
                                    ),
                                    new XElement("dp",
                                        new XElement("prs", DpTolPrs)
                                    )
                                )
                            )   // "shunt"
                        )   // "part"
                    )   // "createpart"
                );

            // Sent through the XDocument overload of CreatePart, as in the other shunt methods.
            return CreatePart(doc);
        }

        /// <summary>
        /// Create manifold part.
        /// Send XML structure to BelviLix create part function.
        /// </summary>
        /// <param name="QPDClassName">QPD class name.</param>
        /// <param name="UserCode">User code.</param>
        /// <param name="ProductFamilyKey">Family ID of the item.</param>
        /// <param name="ProductKey">Variant ID of the item.</param>
        /// <param name="PartTypeDefine">Part type.</param>
        /// <param name="SystemID">System ID.</param>
        /// <param name="SystemTypeID">System type.</param>
        /// <param name="Position">Part insertion position.</param>
        /// <param name="Direction">Reference position.</param>
        /// <param name="Normal">Normal direction.</param>
        /// <param name="SecondarySystemTypeID">Secondary system type, -1 if none.</param>
        /// <returns>BelviLix cad handle.</returns>
      [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Reviewed.")]
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1651:DoNotUsePlaceholderElements", Justification = "Reviewed.")]
        public string CreateManifold(
            string QPDClassName,
            string UserCode,
            string ProductFamilyKey,
            string ProductKey,
            string PartTypeDefine,
            string SystemID,
            MagiDefines.EWA_SystemType SystemTypeID,
            Point3D Position,
            Vector3D Direction,
            Vector3D Normal,
            MagiDefines.EWA_SystemType SecondarySystemTypeID)
    {
            // System carries both the ID and a Type ID written as the enum's integer value.
            StringBuilder sb = new StringBuilder();
            XmlWriter xmlw = XmlWriter.Create(sb);

            xmlw.WriteStartElement("CreatePart");

            xmlw.WriteStartElement("QPDClass");
            xmlw.WriteElementString("Name", QPDClassName);
            xmlw.WriteEndElement();   // QPDClass

            xmlw.WriteElementString("Usercode", UserCode);
            xmlw.WriteElementString("Productfamilykey", ProductFamilyKey);
            xmlw.WriteElementString("Productkey", ProductKey);

            xmlw.WriteStartElement("Part");

            xmlw.WriteStartElement("Type");
            xmlw.WriteElementString("Define", PartTypeDefine);
            xmlw.WriteEndElement();   // Type

            xmlw.WriteStartElement("System");
            xmlw.WriteElementString("ID", SystemID);

            xmlw.WriteStartElement("Type");
            xmlw.WriteElementString("ID", ((int)SystemTypeID).ToString());
            xmlw.WriteEndElement();   // Type

            xmlw.WriteEndElement();   // System

            xmlw.WriteStartElement("Position");
            xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(Position));
            xmlw.WriteEndElement();   // Position

            xmlw.WriteStartElement("Direction");
            xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(Direction));
            xmlw.WriteEndElement();   // Direction

            xmlw.WriteStartElement("Normal");
            xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(Normal));
            xmlw.WriteEndElement();   // Normal

            xmlw.WriteEndElement();   // Part

            // <Manifold>
            if ((int)SecondarySystemTypeID != -1)
            {
                // Manifold sits after Part, directly under CreatePart, and is written only when
                // SecondarySystemTypeID is not -1, so callers cast -1 to the enum to mean no
                // secondary system.
                xmlw.WriteStartElement("Manifold");
                xmlw.WriteStartElement("Secondary");
                xmlw.WriteStartElement("System");
                xmlw.WriteStartElement("Type");
                xmlw.WriteElementString("ID", ((int)SecondarySystemTypeID).ToString());
                xmlw.WriteEndElement();   // Type
                xmlw.WriteEndElement();   // System
                xmlw.WriteEndElement();   // Secondary
                xmlw.WriteEndElement();   // Manifold
            }

            xmlw.WriteEndElement();   // CreatePart
            xmlw.Flush();
            xmlw.Close();

            // Sent through the StringBuilder overload of CreatePart, whose handle is returned.
            return CreatePart(sb);
        }

        /// <summary>
        /// Create HEATINGPACKAGE valve part.
        /// </summary>
        /// <param name="QPDClass">QPD class.</param>
        /// <param name="TypeDefine">Type definition.</param>
        /// <param name="UserCode">User code.</param>
        /// <param name="ProductFamilyKey">Family ID of the item.</param>
        /// <param name="ProductKey">Variant ID of the item.</param>
        /// <param name="Position">The point where the item will be inserted.</param>
        /// <param name="Direction">The reference point.</param>
        /// <param name="Normal">The normal to the item.</param>
        /// <param name="PipeSegmentACADHandle">The segment to create a connection to.</param>
        /// <param name="IsSizeLocked">Locked flag.</param>
        /// <returns>BelviLix Cad handle.</returns>
        public string CreateValve(
            string QPDClass,
            string TypeDefine,
            string UserCode,
            string ProductFamilyKey,
            string ProductKey,
            Point3D Position,
            Vector3D Direction,
            Vector3D Normal,
            string PipeSegmentACADHandle,
            bool IsSizeLocked)
        {
            // No System element is written; the valve is tied to an existing segment through the
            // Connection element instead.
            StringBuilder sb = new StringBuilder();
            XmlWriter xmlw = XmlWriter.Create(sb);

            xmlw.WriteStartElement("CreatePart");

            xmlw.WriteStartElement("QPDClass");
            xmlw.WriteElementString("Name", QPDClass);
            xmlw.WriteEndElement();   // QPDClass

            xmlw.WriteElementString("Usercode", UserCode);
            xmlw.WriteElementString("ProductFamilyKey", ProductFamilyKey);
            xmlw.WriteElementString("ProductKey", ProductKey);

            xmlw.WriteStartElement("Part");

            xmlw.WriteStartElement("Type");
            xmlw.WriteElementString("Define", TypeDefine);
            xmlw.WriteEndElement();   // Type

            // Locked/Size is written as "1" only when IsSizeLocked is true; otherwise the element
            // is absent rather than "0".
            if (IsSizeLocked)
            {
                xmlw.WriteStartElement("Locked");
                xmlw.WriteElementString("Size", "1");
                xmlw.WriteEndElement();   // Locked
            }

            xmlw.WriteStartElement("Position");
            xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(Position));
            xmlw.WriteEndElement();   // Position

            xmlw.WriteStartElement("Direction");
            xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(Direction));
            xmlw.WriteEndElement();   // Direction

            xmlw.WriteStartElement("Normal");
            xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(Normal));
            xmlw.WriteEndElement();   // Normal

            xmlw.WriteStartElement("Connection");
            // The segment handle is written as given, without the IsRealAcadHandle check that
            // CreatePipe applies to its ends.
            xmlw.WriteElementString("ConnectedTo", PipeSegmentACADHandle);
            xmlw.WriteEndElement();   // Connection

            xmlw.WriteEndElement();   // Part
            xmlw.WriteEndElement();   // CreatePart
            xmlw.Flush();
            xmlw.Close();

            return CreatePart(sb);
        }

        /// <summary>
        /// Pipes are sent with the EWAPART_DUCT type and always with shape ID "0", the id
        /// CreateDuct uses for circular, plus the given Diameter; the system type is always
        /// written, even when negative.
        /// </summary>
        public string CreatePipe(
                string acad_handle_1, Point3D? pos_1,
                string acad_handle_2, Point3D? pos_2,
                string SystemID,
                int SystemTypeID,
                Vector3D Normal,
                /* Size */
                string PipeSerieID,
                double Diameter,
                double LDCoefficient,
                bool IsSizeLocked)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriter xmlw = XmlWriter.Create(sb);

            xmlw.WriteStartElement("CreatePart");

            xmlw.WriteStartElement("Part");

            xmlw.WriteStartElement("Type");
            xmlw.WriteElementString("Define", "EWAPART_DUCT");
            xmlw.WriteEndElement();   // Type

            xmlw.WriteStartElement("System");
            xmlw.WriteElementString("ID", SystemID);

            xmlw.WriteStartElement("Type");
            xmlw.WriteElementString("ID", SystemTypeID.ToString());
            xmlw.WriteEndElement();   // Type

            xmlw.WriteEndElement();   // System

            xmlw.WriteStartElement("Normal");
            xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(Normal));
            xmlw.WriteEndElement();   // Normal

            xmlw.WriteStartElement("Serie");
            xmlw.WriteElementString("ID", PipeSerieID);
            xmlw.WriteEndElement();   // Serie

            // Part size
            xmlw.WriteStartElement("Shape");
            xmlw.WriteElementString("ID", "0");
            xmlw.WriteEndElement();   // Shape
            xmlw.WriteElementString("Diameter", TypeConversion.NPVtoString(Diameter));

            // Duct bend  (optional)
            if (LDCoefficient != 0)
            {
                // An LDCoefficient of exactly 0 leaves Bend out; other values are written with
                // invariant culture, e.g. 1.5 as "1.5".
                xmlw.WriteStartElement("Bend");
                xmlw.WriteElementString("LDCoefficient", LDCoefficient.ToString(CultureInfo.InvariantCulture));
                xmlw.WriteEndElement();   // Bend
            }

            // Lock size
            if (IsSizeLocked)
            {
                xmlw.WriteStartElement("Locked");
                xmlw.WriteElementString("Size", "1");
                xmlw.WriteEndElement();   // Locked
            }

            // connections
            if (AcadHandlesList.IsRealAcadHandle(acad_handle_1) || pos_1.HasValue)
            {
                // An end becomes a Connection when it has a real handle, a position, or both; with
                // neither, nothing is written for that end, so a pipe can be sent with zero, one
                // or two connections. Example: a null handle with position (0,0,0) writes a
                // Connection holding only Position.
                xmlw.WriteStartElement("Connection");
                if (AcadHandlesList.IsRealAcadHandle(acad_handle_1))
                {
                    xmlw.WriteElementString("ConnectedTo", acad_handle_1);
                }

                if (pos_1.HasValue)
                {
                    xmlw.WriteStartElement("Position");
                    xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(pos_1));
                    xmlw.WriteEndElement();   // Position
                }

                xmlw.WriteEndElement();   // Connection
            }

            // The second end follows the same rules, and Connection elements keep the argument
            // order.
            if (AcadHandlesList.IsRealAcadHandle(acad_handle_2) || pos_2.HasValue)
            {
                xmlw.WriteStartElement("Connection");
                if (AcadHandlesList.IsRealAcadHandle(acad_handle_2))
                {
                    xmlw.WriteElementString("ConnectedTo", acad_handle_2);
                }

                if (pos_2.HasValue)
                {
                    xmlw.WriteStartElement("Position");
                    xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(pos_2));
                    xmlw.WriteEndElement();   // Position
                }

                xmlw.WriteEndElement();   // Connection
            }

            xmlw.WriteEndElement();   // Part
            xmlw.WriteEndElement();   // CreatePart
            xmlw.Flush();
            xmlw.Close();

            return CreatePart(sb);
        }

        /// <summary>
        /// Full duct overload: Direction is optional and a SystemTypeID below 0 leaves the system
        /// type out, unlike CreatePipe, which always writes it.
        /// </summary>
        public string CreateDuct(
                string acad_handle_1, Point3D? pos_1,
                string acad_handle_2, Point3D? pos_2,
                string SystemID,
                int SystemTypeID,
                Vector3D? Direction,
                Vector3D Normal,
                /* Size */
                string ductSerie,
                bool isCircular,
                double dim1,
                double dim2,
                double LDCoefficient = 0,
                bool IsSizeLocked = false)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriter xmlw = XmlWriter.Create(sb);

            xmlw.WriteStartElement("CreatePart");

            xmlw.WriteStartElement("Part");

            xmlw.WriteStartElement("Type");
            xmlw.WriteElementString("Define", "EWAPART_DUCT");
            xmlw.WriteEndElement();   // Type

            xmlw.WriteStartElement("System");
            xmlw.WriteElementString("ID", SystemID);

            if (SystemTypeID >= 0)
            {
                xmlw.WriteStartElement("Type");
                xmlw.WriteElementString("ID", SystemTypeID.ToString());
                xmlw.WriteEndElement();   // Type
            }
            
            xmlw.WriteEndElement();   // System
            
            if (Direction.HasValue)
            {
                xmlw.WriteStartElement("Direction");
                xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(Direction));
                xmlw.WriteEndElement();   // Direction
            }

            xmlw.WriteStartElement("Normal");
            xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(Normal));
            xmlw.WriteEndElement();   // Normal

            xmlw.WriteStartElement("Serie");
            xmlw.WriteElementString("ID", ductSerie);
            xmlw.WriteEndElement();   // Serie

            // Part size
            // circular/rectangular:
            if (isCircular)
            {
                // isCircular picks shape "0" with dim1 as the diameter and dim2 unused; otherwise
                // shape "1" takes dim1 as the width and dim2 as the height. Example: false, 400,
                // 200 writes Width 400 and Height 200.
                xmlw.WriteStartElement("Shape");
                xmlw.WriteElementString("ID", "0");
                xmlw.WriteEndElement();   // Shape
                xmlw.WriteElementString("Diameter", TypeConversion.NPVtoString(dim1));
            }
            else
            {
                xmlw.WriteStartElement("Shape");
                xmlw.WriteElementString("ID", "1");
                xmlw.WriteEndElement(); // Shape
                xmlw.WriteElementString("Width", TypeConversion.NPVtoString(dim1));
                xmlw.WriteElementString("Height", TypeConversion.NPVtoString(dim2));
            }

            // Duct bend  (optional)
            if (LDCoefficient != 0)
            {
                xmlw.WriteStartElement("Bend");
                xmlw.WriteElementString("LDCoefficient", LDCoefficient.ToString(CultureInfo.InvariantCulture));
                xmlw.WriteEndElement();   // Bend
            }

            // Lock size
            if (IsSizeLocked)
            {
                xmlw.WriteStartElement("Locked");
                xmlw.WriteElementString("Size", "1");
                xmlw.WriteEndElement();   // Locked
            }

            // connections
            if (AcadHandlesList.IsRealAcadHandle(acad_handle_1) || pos_1.HasValue)
            {
                // Each end follows the same rules as in CreatePipe: written when it has a real
                // handle, a position or both.
                xmlw.WriteStartElement("Connection");
                if (AcadHandlesList.IsRealAcadHandle(acad_handle_1))
                {
                    xmlw.WriteElementString("ConnectedTo", acad_handle_1);
                }

                if (pos_1.HasValue)
                {
                    xmlw.WriteStartElement("Position");
                    xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(pos_1));
                    xmlw.WriteEndElement();   // Position
                }

                xmlw.WriteEndElement();   // Connection
            }

            if (AcadHandlesList.IsRealAcadHandle(acad_handle_2) || pos_2.HasValue)
            {
                xmlw.WriteStartElement("Connection");
                if (AcadHandlesList.IsRealAcadHandle(acad_handle_2))
                {
                    xmlw.WriteElementString("ConnectedTo", acad_handle_2);
                }

                if (pos_2.HasValue)
                {
                    xmlw.WriteStartElement("Position");
                    xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(pos_2));
                    xmlw.WriteEndElement();   // Position
                }

                xmlw.WriteEndElement();   // Connection
            }

            xmlw.WriteEndElement();   // Part
            xmlw.WriteEndElement();   // CreatePart
            xmlw.Flush();
            xmlw.Close();

            return CreatePart(sb);
        }
        
/// <summary>
/// Overload without Direction; it passes null, so the full overload leaves the Direction element
/// out.
/// </summary>
[SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Reviewed.")]
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1651:DoNotUsePlaceholderElements", Justification = "Reviewed.")]
        public string CreateDuct(
                string acad_handle_1, Point3D? pos_1,
                string acad_handle_2, Point3D? pos_2,
                string SystemID,
                int SystemTypeID,
                Vector3D Normal,
                /* Size */
                string ductSerie,
                bool isCircular,
                double dim1,
                double dim2,
                double LDCoefficient,
                bool IsSizeLocked = false)
        {
            return CreateDuct(acad_handle_1, pos_1, acad_handle_2, pos_2, SystemID, SystemTypeID, null, Normal, ductSerie, isCircular, dim1, dim2, LDCoefficient, IsSizeLocked);
        }

        /// <summary>
        /// A joint part carries only a position and the duct it connects to; no system, size or
        /// orientation is written.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Reviewed.")]
        public string CreateJointPart(string ductHandle, Point3D position)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriter xmlw = XmlWriter.Create(sb);

            xmlw.WriteStartElement("CreatePart");

            xmlw.WriteStartElement("Part");

            xmlw.WriteStartElement("Type");
            xmlw.WriteElementString("Define", "EWAPART_JOINTPART");
            xmlw.WriteEndElement();   // Type

            xmlw.WriteStartElement("Position");
            xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(position));
            xmlw.WriteEndElement();   // Position

            xmlw.WriteStartElement("Connection");
            xmlw.WriteElementString("ConnectedTo", ductHandle);
            xmlw.WriteEndElement();   // Connection

            xmlw.WriteEndElement();   // Part
            xmlw.WriteEndElement();   // CreatePart
            xmlw.Flush();
            xmlw.Close();

            return CreatePart(sb);
        }

        /// <summary>
        /// Writes the cooling-beam data as a CoolingBeam element next to Part rather than inside
        /// it; the supply-air section reuses SystemID.
        /// </summary>
        public string CreateClimateBeam(
            /* QPD */
               string QPDClassName,
            string UserCode,
            string ProductFamilyKey,
            string ProductKey,

                // position
            string SystemID,
            Point3D Position,
            Vector3D Direction,
            Vector3D Normal,

                // CoolingBeam
            double AirFlow_l_s,

                // CoolingBeam.Cooling
            string CoolingSystemId,
            double CoolingPower_w,

                // CoolingBeam.Heating
            string HeatingSystemId,
            double HeatingPower_w)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriter xmlw = XmlWriter.Create(sb);

            xmlw.WriteStartElement("CreatePart");

            xmlw.WriteStartElement("QPDClass");
                xmlw.WriteElementString("Name", QPDClassName);
            xmlw.WriteEndElement();   // QPDClass

            xmlw.WriteElementString("Usercode", UserCode);
            xmlw.WriteElementString("Productfamilykey", ProductFamilyKey);
            xmlw.WriteElementString("Productkey", ProductKey);

            xmlw.WriteStartElement("Part");

            xmlw.WriteStartElement("Type");
                xmlw.WriteElementString("Define", "EWAPART_COOLINGBEAM");
            xmlw.WriteEndElement();   // Type

            xmlw.WriteStartElement("System");
                xmlw.WriteElementString("ID", SystemID);
            xmlw.WriteEndElement();   // System

            xmlw.WriteStartElement("Position");
                xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(Position));
            xmlw.WriteEndElement();   // Position

            xmlw.WriteStartElement("Direction");
                xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(Direction));
            xmlw.WriteEndElement();   // Direction

            xmlw.WriteStartElement("Normal");
                xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(Normal));
            xmlw.WriteEndElement();   // Normal

            xmlw.WriteEndElement();   // Part

            xmlw.WriteStartElement("CoolingBeam");

                xmlw.WriteStartElement("SupplyAir");
                    xmlw.WriteStartElement("System");
                        xmlw.WriteElementString("ID", SystemID);
                    xmlw.WriteEndElement();   // System
                    xmlw.WriteStartElement("qv_set");
                        xmlw.WriteElementString("ls", AirFlow_l_s.ToString(CultureInfo.InvariantCulture));
                    xmlw.WriteEndElement();   // qv_set
                xmlw.WriteEndElement();   // SupplyAir

                // A cooling or heating section is written only when its system id is neither "-1"
                // nor empty; a null id passes both tests and writes a section with an empty ID.
                if ((CoolingSystemId != "-1") && (CoolingSystemId != ""))
                {
                    xmlw.WriteStartElement("Cooling");
                        xmlw.WriteStartElement("System");
                            xmlw.WriteElementString("ID", CoolingSystemId);
                        xmlw.WriteEndElement();   // "System"
                        xmlw.WriteStartElement("p_heating");
                            // The cooling power goes in an element named p_heating, the same name
                            // the heating section uses, and dp_set pa is fixed at "0" in both
                            // sections.
                            xmlw.WriteElementString("w", CoolingPower_w.ToString(CultureInfo.InvariantCulture));
                        xmlw.WriteEndElement();   // "p_heating"
                        xmlw.WriteStartElement("dp_set");
                            xmlw.WriteElementString("pa", "0");
                        xmlw.WriteEndElement();   // "dp_set"
                    xmlw.WriteEndElement();   // Cooling
                }

                if ((HeatingSystemId != "-1") && (HeatingSystemId != ""))
                {
                    xmlw.WriteStartElement("Heating");
                        xmlw.WriteStartElement("System");
                            xmlw.WriteElementString("ID", HeatingSystemId);
                        xmlw.WriteEndElement();   // "System"
                        xmlw.WriteStartElement("p_heating");
                            xmlw.WriteElementString("w", HeatingPower_w.ToString(CultureInfo.InvariantCulture));
                        xmlw.WriteEndElement();   // "p_heating"
                        xmlw.WriteStartElement("dp_set");
                            xmlw.WriteElementString("pa", "0");
                        xmlw.WriteEndElement();   // "dp_set"
                    xmlw.WriteEndElement();   // "Heating"
                }

            xmlw.WriteEndElement();   // "CoolingBeam"

            xmlw.WriteEndElement();   // "CreatePart"
            xmlw.Flush();
            xmlw.Close();

            return CreatePart(sb);
        }

        /// <summary>
        /// Create PROVISION_FOR_VOID part.
        /// Send XML structure to BelviLix create part function.
        /// </summary>
        /// <param name="layerVar">Layer variable.</param>
        /// <param name="position">Part insertion position.</param>
        /// <param name="direction">Reference position.</param>
        /// <param name="normal">Normal direction.</param>
        /// <param name="shape">Part shape.</param>
        /// <param name="diameter">Diameter.</param>
        /// <param name="length">Length.</param>
        /// <param name="isForVentilation">Is for ventilation system value.</param>
        /// <param name="isForPiping">Is for piping value.</param>
        /// <param name="isForPlumbing">Is for plumbing value.</param>
        /// <param name="isForSprinkler">Is for sprinkler value.</param>
        /// <param name="isForElectrical">Is for electrical value.</param>
        /// <param name="isNew">Is new value.</param>
        /// <param name="feedback">Feedback value.</param>
        /// <param name="status">Status value.</param>
        /// <param name="userVariables">List of user variables variables: UserVar1...26.</param>
        /// <param name="note">Note value.</param>
        /// <returns>BelviLix cad handle.</returns>
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Reviewed.")]
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1651:DoNotUsePlaceholderElements", Justification = "Reviewed.")]
        public string CreateProvisionForVoid(
            string layerVar,
            Point3D position,
            Vector3D direction,
            Vector3D normal,
            string shape,
            string diameter,
            string length,
            bool isForVentilation,
            bool isForPiping,
            bool isForPlumbing,
            bool isForSprinkler,
            bool isForElectrical,
            bool isNew,
            string feedback,
            string status,
            List<string> userVariables,
            string note)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriter xmlw = XmlWriter.Create(sb);

            xmlw.WriteStartElement("CreatePart");
            // layerVar goes in a PFV element placed directly under CreatePart, before Part.
            xmlw.WriteElementString("PFV", layerVar);

            xmlw.WriteStartElement("Part");
            xmlw.WriteStartElement("Type");
            xmlw.WriteElementString("Define", "EWAPART_VOID_PROVISION");
            xmlw.WriteEndElement();   // Type

            xmlw.WriteStartElement("Position");
            xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(position));
            xmlw.WriteEndElement();   // Position

            xmlw.WriteStartElement("Direction");
            xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(direction));
            xmlw.WriteEndElement();   // Direction

            xmlw.WriteStartElement("Normal");
            xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(normal));
            xmlw.WriteEndElement();   // Normal

            // Shape, diameter and length are strings passed straight through, so the caller sets
            // their format.
            xmlw.WriteStartElement("Shape");
            xmlw.WriteElementString("ID", shape);
            xmlw.WriteEndElement();   // Shape

            xmlw.WriteElementString("Diameter", diameter);
            xmlw.WriteElementString("Length", length);

            // Void groups the is_for flags, is_new and Constructor; each bool becomes "1" or "0".
            xmlw.WriteStartElement("Void");
            xmlw.WriteStartElement("is_for");

            xmlw.WriteElementString("Ventilation", isForVentilation ? "1" : "0");
            xmlw.WriteElementString("Piping", isForPiping ? "1" : "0");
            xmlw.WriteElementString("Plumbing", isForPlumbing ? "1" : "0");
            xmlw.WriteElementString("Sprinkler", isForSprinkler ? "1" : "0");
            xmlw.WriteElementString("Electrical", isForElectrical ? "1" : "0");

            xmlw.WriteEndElement();
            xmlw.WriteElementString("is_new", isNew ? "1" : "0");

            xmlw.WriteStartElement("Constructor");
            xmlw.WriteElementString("Feedback", feedback);
            xmlw.WriteElementString("Status", status);
            xmlw.WriteEndElement();

            xmlw.WriteEndElement();

            // User variables are numbered from 1 by list position, and empty entries are skipped
            // without renumbering, so ["a", "", "c"] writes UserVar1 "a" and UserVar3 "c". A null
            // entry is not string.Empty and is written as an empty element; a null list throws
            // here, and then nothing is sent.
            for (int i = 0; i < userVariables.Count; ++i)
            {
                string userVariable = userVariables[i];
                if (userVariable != string.Empty)
                {
                    xmlw.WriteElementString("UserVar" + (i + 1).ToString(), userVariable);
                }
            }

            // A null note writes an empty Note element.
            xmlw.WriteElementString("Note", note);
            xmlw.WriteEndElement();   // Part
            xmlw.WriteEndElement();   // CreatePart

            xmlw.Flush();
            xmlw.Close();

            return CreatePart(sb);
        }

        /// <summary>
        /// Uses the fixed QPD class dFlowDamperType, always locks the size and ties the damper to
        /// connectedTo, which is formatted through NPVtoString like the coordinates.
        /// </summary>
        public string CreateFlowDamper(
            string UserCode,
            string ProductFamilyKey,
            string ProductKey,
            string PartTypeDefine,
            string SystemID,
            Point3D Position,
            Vector3D Direction,
            Vector3D Normal,
            double AirFlow_l_s, 
            string connectedTo,
            int GrilleAngle_deg,
            int CollarLength_mm)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriter xmlw = XmlWriter.Create(sb);

            xmlw.WriteStartElement("CreatePart");

            xmlw.WriteStartElement("QPDClass");
            xmlw.WriteElementString("Name", "dFlowDamperType");
            xmlw.WriteEndElement();   // QPDClass

            xmlw.WriteElementString("Usercode", UserCode);
            xmlw.WriteElementString("Productfamilykey", ProductFamilyKey);
            xmlw.WriteElementString("Productkey", ProductKey);

            xmlw.WriteStartElement("Part");

            xmlw.WriteStartElement("Type");
            xmlw.WriteElementString("Define", PartTypeDefine);
            xmlw.WriteEndElement();   // Type

            xmlw.WriteStartElement("Locked");
            xmlw.WriteElementString("Size", "1");
            xmlw.WriteEndElement();   // Locked

            xmlw.WriteStartElement("System");
            xmlw.WriteElementString("ID", SystemID);
            xmlw.WriteEndElement();   // System

            xmlw.WriteStartElement("Position");
            xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(Position));
            xmlw.WriteEndElement();   // Position

            xmlw.WriteStartElement("Direction");
            xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(Direction));
            xmlw.WriteEndElement();   // Direction

            xmlw.WriteStartElement("Normal");
            xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(Normal));
            xmlw.WriteEndElement();   // Normal

            xmlw.WriteStartElement("Connection");
            xmlw.WriteElementString("ConnectedTo", TypeConversion.NPVtoString(connectedTo));
            xmlw.WriteEndElement();   // Connection

            xmlw.WriteEndElement();   // Part
            xmlw.WriteEndElement();   // CreatePart
            xmlw.Flush();
            xmlw.Close();

            // Sent through the StringBuilder overload of CreatePart, whose handle is returned.
            return CreatePart(sb);
        }

        /// <summary>
        /// Create part.
        /// </summary>
        /// <param name="xmlsb">XML part definition string builder.</param>
        /// <returns>BelviLix cad handle (fromat xDDDD).</returns>
        private string CreatePart(StringBuilder xmlsb)
        {
            // The create call's status code is discarded; only the handle it writes out is
            // returned.
            string acad_handle = string.Empty;
            string xmlstr = xmlsb.ToString();
            mc.CreatePart(xmlstr, out acad_handle);

            return acad_handle;
        }

        /// <summary>
        /// Create part.
        /// </summary>
        /// <param name="xdoc">XML part definition XDocument.</param>
        /// <returns>BelviLix cad handle (fromat xDDDD).</returns>
        private string CreatePart(XDocument xdoc)
        {
            string acad_handle = string.Empty;
            // DisableFormatting serializes the tree on one line without indentation, so no
            // whitespace is added around element values.
            mc.CreatePart(xdoc.ToString(SaveOptions.DisableFormatting), out acad_handle);

            return acad_handle;
        }

        /// <summary>
        /// Checks if part is of a defined type.
        /// </summary>
        /// <param name="PartHandle">Part.</param>
        /// <param name="PartTypeID">Define type (define as integer).</param>
        /// <returns>Returns yes if matched.</returns>
        public bool IsPartOfType(string PartHandle, int PartTypeID)
        {
            // A failed read gives 0, so asking for type id 0 on an unknown handle returns true.
            int check = this.GetPartAttribute<int>(PartHandle, "/Part/Type/ID");
            return check == PartTypeID;
        }

        /// <summary>
        /// Checks if part is of a defined type.
        /// </summary>
        /// <param name="PartHandle">Part.</param>
        /// <param name="PartTypeDefine">Define type (define as string).</param>
        /// <returns>Returns yes if matched.</returns>
        public bool IsPartOfType(string PartHandle, string PartTypeDefine)
        {
            // Plain string equality, so case matters; a failed read gives null, which matches only
            // a null PartTypeDefine.
            return this.GetPartAttribute<string>(PartHandle, "/Part/Type/Define") == PartTypeDefine;
        }

        /// <summary>
        /// Checks if part shape is rectangular.
        /// </summary>
        /// <param name="PartHandle">Part.</param>
        /// <returns>Returns yes if matched.</returns>
        public bool IsPartRectangular(string PartHandle)
        {
            // A failed read gives 0, which is then compared with the RECTANGULAR id.
            int check = this.GetPartAttribute<int>(PartHandle, "/Part/Shape/ID");
            return check == (int)MagiDefines.EWA_DuctShapeID.RECTANGULAR;
        }
        
            /// <summary>
            /// Sends a single MovePart command for the whole list: the handles as one string, plus
            /// a From and a To set of position, direction and normal. Nothing is returned and no
            /// status is kept.
            /// </summary>
            public void MovePart(
                AcadHandlesList partHandles,
                Point3D FromPos,
                Vector3D FromDir,
                Vector3D FromNor,
                Point3D ToPos,
                Vector3D ToDir,
                Vector3D ToNor)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriter xmlw = XmlWriter.Create(sb);

                xmlw.WriteStartElement("MovePart");
                    xmlw.WriteElementString("PartList", partHandles.GetAcadHandlesString());
                    xmlw.WriteStartElement("FromPosition");
                        xmlw.WriteStartElement("Position");
                            xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(FromPos));
                        xmlw.WriteEndElement(); // Position        
                        xmlw.WriteStartElement("Direction");
                            xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(FromDir));
                        xmlw.WriteEndElement(); // Direction               
                        xmlw.WriteStartElement("Normal");
                            xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(FromNor));
                        xmlw.WriteEndElement(); // Normal
                    xmlw.WriteEndElement(); // FromPosition               
                    xmlw.WriteStartElement("ToPosition");
                        xmlw.WriteStartElement("Position");
                            xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(ToPos));
                        xmlw.WriteEndElement(); // Position        
                        xmlw.WriteStartElement("Direction");
                            xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(ToDir));
                        xmlw.WriteEndElement(); // Direction               
                        xmlw.WriteStartElement("Normal");
                            xmlw.WriteElementString("WCS", TypeConversion.NPVtoString(ToNor));
                        xmlw.WriteEndElement(); // Normal
                    xmlw.WriteEndElement(); // ToPosition               
                xmlw.WriteEndElement();   // "MovePart"

                xmlw.Flush();
                xmlw.Close();

            mc.MovePart(sb.ToString());
        }

        /// <summary>
        /// Erase selected part.
        /// </summary>
        /// <param name="partHandles">List of part handles.</param>
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1651:DoNotUsePlaceholderElements", Justification = "Reviewed.")]
        public void ErasePart(AcadHandlesList partHandles)
        {
            // Converts the list to its string form and sends it through the string overload.
            ErasePart(partHandles.GetAcadHandlesString());
        }

        public void ErasePart(string partHandlesStr)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriter xmlw = XmlWriter.Create(sb);

            xmlw.WriteStartElement("Erasepart");
            xmlw.WriteElementString("PartList", partHandlesStr);
            xmlw.WriteEndElement();   // Erase part (PartList)

            xmlw.Flush();
            xmlw.Close();

            // The erase call's result is not used, so callers get no status back.
            mc.ErasePart(sb.ToString());
        }
        /// <summary>
        /// The default is passed explicitly, so a part with no package, or a failed read, gives an
        /// empty string instead of null.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1651:DoNotUsePlaceholderElements", Justification = "Reviewed.")]
        public string GetPackageMainPart(string PartHandle)
        {
            return this.GetPartAttribute<string>(PartHandle, "/part/package/mainpart", string.Empty);
        }

        /// <summary>
        /// An empty or failed read gives an AcadHandlesList built from an empty string.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1651:DoNotUsePlaceholderElements", Justification = "Reviewed.")]
        public AcadHandlesList GetPackagePartList(string mainPartHandle)
        {
            return new AcadHandlesList(this.GetPartAttribute<string>(mainPartHandle, "/Part/Package/PartList", string.Empty));
        }
    
    /// <summary>
    /// Replaces the whole package part list in one attribute write; the status is discarded.
    /// </summary>
    public void SetPackagePartList(string mainPartHandle, AcadHandlesList partHandles)
    {
        this.SetPartAttribute(mainPartHandle, "/Part/Package/PartList", partHandles.GetAcadHandlesString());
    }
    
/// <summary>
/// Sets the part list first, then each non-empty behaviour value as its own attribute on the main
/// part; null or empty behaviours are not written, so earlier values stay as they were.
/// </summary>
[SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Reviewed")]
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1651:DoNotUsePlaceholderElements", Justification = "Reviewed.")]
        public void CreateProductPackage(string mainPartHandle, AcadHandlesList partHandles, string Behaviour_Move, string Behaviour_Hiding, string Behaviour_BOM, string Behaviour_Calculation)
    {
        this.SetPackagePartList(mainPartHandle, partHandles);

        // specify optional values
        if (!string.IsNullOrEmpty(Behaviour_Move))
        {
            this.SetPartAttribute(mainPartHandle, "/Part/Package/Behaviour/MOVE", Behaviour_Move);
        }

        if (!string.IsNullOrEmpty(Behaviour_Hiding))
        {
            this.SetPartAttribute(mainPartHandle, "/Part/Package/Behaviour/Hiding", Behaviour_Hiding);
        }

        if (!string.IsNullOrEmpty(Behaviour_BOM))
        {
            this.SetPartAttribute(mainPartHandle, "/Part/Package/Behaviour/BOM", Behaviour_BOM);
        }

        if (!string.IsNullOrEmpty(Behaviour_Calculation))
        {
            this.SetPartAttribute(mainPartHandle, "/Part/Package/Behaviour/Calculation", Behaviour_Calculation);
        }
    }

      
  [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Reviewed.")]
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1651:DoNotUsePlaceholderElements", Justification = "Reviewed.")]
        public void GetTwoConnectedParts(string segment, out string part0, out string part1)
        {
            part0 = "";
            part1 = "";

            // The count is read as a double from the Count(...) expression; a failed read gives 0,
            // and both outputs stay empty strings.
            double count = this.GetPartAttribute<double>(segment, "Count(/Part/Connection)");

            if (count > 0)
            {
                // Only the first two connections are read, so a part with three or more still
                // returns just the first two; a connection read that fails gives null here, not an
                // empty string.
                part0 = this.GetPartAttribute<string>(segment, "/Part/Connection[0]/ConnectedTo");
            }

            if (count > 1)
            {
                part1 = this.GetPartAttribute<string>(segment, "/Part/Connection[1]/ConnectedTo");
            }
        }

        /// <summary>
        /// Walks connections 0 to count-1. With onlyRealHandles true, values that IsRealAcadHandle
        /// rejects are skipped; with false, every ConnectedTo value is kept, including null from a
        /// failed read.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Reviewed.")]
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1651:DoNotUsePlaceholderElements", Justification = "Reviewed.")]
        public AcadHandlesList GetAllConnectedParts(string partHandle, bool onlyRealHandles = true)
        {
            AcadHandlesList cadHandles = new AcadHandlesList();

            double count = this.GetPartAttribute<double>(partHandle, "Count(/Part/Connection)");

            // i is compared with the double count, so a count of 3.0 runs indices 0, 1 and 2.
            for (int i = 0; i < count; i++)
            {
                string handle = this.GetPartAttribute<string>(partHandle, "/Part/Connection[" + i.ToString() + "]/ConnectedTo");
                if (!onlyRealHandles || (onlyRealHandles && AcadHandlesList.IsRealAcadHandle(handle)))
                {
                    cadHandles.Add(handle);
                }
            }

            return cadHandles;
        }

    /// <summary>
    /// Points go through SetPartAttribute's Point3D branch, so each extent is sent as three doubles
    /// rather than text.
    /// </summary>
    public void SetPartCustomExtents(string PartHandle, Point3D ext_min, Point3D ext_max)
    {
        this.SetPartAttribute(PartHandle, "/Part/Custom/ExtentsMin", ext_min);
        this.SetPartAttribute(PartHandle, "/Part/Custom/ExtentsMax", ext_max);
    }
    
    public bool GetPartCustomExtents(string PartHandle, ref Point3D ext_min, ref Point3D ext_max)
    {
        // NaN marks a missing value. Point3D.Equals compares with double.Equals, under which NaN
        // equals NaN, so a failed read is detected here, while the == operator would never match
        // NaN.
        Point3D nanPoint = new Point3D(double.NaN, double.NaN, double.NaN);

        ext_min = this.GetPartAttribute<Point3D>(PartHandle, "/Part/Custom/ExtentsMin", nanPoint);
        ext_max = this.GetPartAttribute<Point3D>(PartHandle, "/Part/Custom/ExtentsMax", nanPoint);

        // True only when both extents were read; the ref outputs are overwritten either way, with
        // NaN points on failure.
        return !ext_min.Equals(nanPoint) && !ext_max.Equals(nanPoint);
    }

   [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Reviewed.")]
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1651:DoNotUsePlaceholderElements", Justification = "Reviewed.")]
        public List<string> FindParts(string customPartType, string className, Dictionary<string, string> customAttributes)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriter xmlw = XmlWriter.Create(sb);

            xmlw.WriteStartElement("SelectPart");
                // The padded values such as " ALL " and " true " are sent exactly as written.
                xmlw.WriteElementString("Method", " ALL ");
                xmlw.WriteStartElement("Filter");
                    xmlw.WriteElementString("SkipFrozen", " true ");
                    xmlw.WriteElementString("SkipHidden", " true ");
                    xmlw.WriteStartElement("Part");
                        xmlw.WriteStartElement("Class");
                            // An empty className falls back to MAGIPathwaySegment; a null
                            // className is not string.Empty and writes an empty Name element.
                            if (className == string.Empty)
                                xmlw.WriteElementString("Name", " MAGIPathwaySegment ");
                            else
                                xmlw.WriteElementString("Name", className);
                    xmlw.WriteEndElement();   // Class
                    xmlw.WriteElementString("customparttype", customPartType);

                    // customAttributes must not be null. Each key becomes an element name under
                    // custom, so a key that is not a valid XML name makes WriteElementString
                    // throw.
                    if (customAttributes.Count > 0)
                    {
                        xmlw.WriteStartElement("custom");
                        foreach (KeyValuePair<string, string> attribute in customAttributes)
                        {
                            xmlw.WriteElementString(attribute.Key, attribute.Value);
                        }

                        xmlw.WriteEndElement();   // custom
                    }

                xmlw.WriteEndElement();   // Part
            xmlw.WriteEndElement();   // Filter
            xmlw.WriteEndElement();   // selectpart

            xmlw.Flush();
            xmlw.Close();

            string acad_handle_str = string.Empty;
            mc.SelectPart(sb.ToString(), out acad_handle_str);
            // The result is split on single spaces, so an empty result gives a list with one empty
            // string, and doubled spaces give empty entries.
            return acad_handle_str.Split(' ').ToList<string>();
        }

        public string SelectPart(double x1, double y1, double z1, double x2, double y2, double z2, string className = "")
        {
            StringBuilder sb = new StringBuilder();
            XmlWriter xmlw = XmlWriter.Create(sb);

            // Invariant culture keeps a point as the decimal separator, so the space-separated
            // list cannot be confused with a comma decimal.
            string x1str = x1.ToString(CultureInfo.InvariantCulture);
            string y1str = y1.ToString(CultureInfo.InvariantCulture);
            string z1str = z1.ToString(CultureInfo.InvariantCulture);

            string x2str = x2.ToString(CultureInfo.InvariantCulture);
            string y2str = y2.ToString(CultureInfo.InvariantCulture);
            string z2str = z2.ToString(CultureInfo.InvariantCulture);

            xmlw.WriteStartElement("SelectPart");
            xmlw.WriteElementString("Method", " SSGET ");
            xmlw.WriteElementString("SSGetMethod", " C ");
            xmlw.WriteStartElement("Points");

            // The version is read through the shared instance rather than this object. At or above
            // 20150700 both corners are sent as six numbers, below it only X and Y of each:
            // (0,0,0)-(10,5,3) gives " 0 0 0 10 5 3 " or " 0 0 10 5 ".
            if (MagiComUtils.GetMagiComUtilsInstance().GetVersion() >= 20150700)
            {
                xmlw.WriteValue(" " + x1str + " " + y1str + " " + z1str + " " + x2str + " " + y2str + " " + z2str + " ");
            }
            else
            {
                xmlw.WriteValue(" " + x1str + " " + y1str + " " + x2str + " " + y2str + " ");
            }

            xmlw.WriteEndElement();   // Points
            xmlw.WriteStartElement("Filter");
            xmlw.WriteElementString("SkipFrozen", " true ");
            xmlw.WriteElementString("SkipHidden", " true ");
            xmlw.WriteStartElement("Part");
            xmlw.WriteStartElement("Class");

            if (className == string.Empty)
            {
                xmlw.WriteElementString("Name", " MAGIPathwaySegment ");
            }
            else
            {
                xmlw.WriteElementString("Name", className);
            }

            xmlw.WriteEndElement();   // Class
            xmlw.WriteEndElement();   // Part
            xmlw.WriteEndElement();   // Filter
            xmlw.WriteEndElement();   // selectpart

            xmlw.Flush();
            xmlw.Close();
            string handle = string.Empty;
            // Returns the raw selection string without splitting it, unlike FindParts.
            mc.SelectPart(sb.ToString(), out handle);
            return handle;
        }
    
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Reviewed.")]
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1651:DoNotUsePlaceholderElements", Justification = "Reviewed.")]
        public string SelectPart(List<Point3D> polygonPoints, string className = "", string SSGetMethod = " CP ")
        {
            StringBuilder sb = new StringBuilder();
            XmlWriter xmlw = XmlWriter.Create(sb);

            xmlw.WriteStartElement("SelectPart");
            xmlw.WriteElementString("Method", " SSGET ");
            xmlw.WriteElementString("SSGetMethod", SSGetMethod);
            xmlw.WriteStartElement("Points");
            string polypoints = string.Empty;
            bool first = true;

            // Only X and Y of each point are sent, separated by single spaces with no padding, so
            // (0,0,1) and (10,5,2) give "0 0 10 5"; Z is never used.
            foreach (Point3D point in polygonPoints)
            {
                if (!first)
                {
                    polypoints += " ";
                }
                else
                {
                    first = false;
                }

                polypoints += point.X.ToString(CultureInfo.InvariantCulture) + " " + point.Y.ToString(CultureInfo.InvariantCulture);
            }

            // An empty point list writes an empty Points element.
            xmlw.WriteValue(polypoints);
            xmlw.WriteEndElement();   // Points
            xmlw.WriteStartElement("Filter");
            xmlw.WriteElementString("SkipFrozen", " true ");
            xmlw.WriteElementString("SkipHidden", " true ");
            xmlw.WriteStartElement("Part");
            xmlw.WriteStartElement("Class");

            if (className == string.Empty)
            {
                xmlw.WriteElementString("Name", " MAGIPathwaySegment");
            }
            else
            {
                xmlw.WriteElementString("Name", className);
            }

            xmlw.WriteEndElement();   // Class
            xmlw.WriteEndElement();   // Part
            xmlw.WriteEndElement();   // Filter
            xmlw.WriteEndElement();   // selectpart

            xmlw.Flush();
            xmlw.Close();
            string handle = string.Empty;
            mc.SelectPart(sb.ToString(), out handle);
            return handle;
        }

        public List<string> GetPartCoolingAndHeatingSystemIds(string handle)
        {
            List<string> systemIds = new List<string>();
            try
            {
                // Collects the system id of each package part whose system type reads as heating.
                // GetCoolingAndHeatingSystems likewise reads cooling systems from the heating
                // list, so this one type id covers both.
                foreach (string subHandle in GetPackagePartList(handle))
                {
                    if (this.GetPartAttribute<int>(subHandle, "/part/system/type/id") == (int)MagiDefines.EWA_SystemType.EWA_SYSTEM_HEATING)
                    {
                        systemIds.Add(this.GetPartAttribute<string>(subHandle, "/part/system/id"));
                    }
                }
            }
            catch
            {
                // Any exception returns an empty list and drops the ids gathered before it.
                return new List<string>();
            }

            return systemIds;
        }

        /// <summary>
        /// Check that BelviLix is loaded (MagiCOM.ecb is loaded (import) into AutoCAD).
        /// </summary>
        /// <returns>true if BelviLix is loaded.</returns>
        public bool IsBelviLixLoaded(int versionNumber)
        {
            // check is plugin loaded
            if (!mc.IsLoaded())
            {
                return false;
            }

            // check is plugin is at least some specified version, yyyymmdd
            if (versionNumber > 0 && mc.GetVersion() < versionNumber)
            {
                // A versionNumber of 0 or less skips this check; otherwise the build number must
                // be at least versionNumber.
                return false;
            }

            // Passing both checks above still needs an HPV project file name, so a loaded plugin
            // with no such file returns false.
            return IsBelviLixforHPVLoaded();
        }

        public bool IsBelviLixforHPVLoaded()
        {
            // check is belvilix HPV functionality is loaded
            bool logErrors = mc.LogErrors;
            // Logging is turned off around a read that may fail, and the previous flag is restored
            // afterwards.
            mc.LogErrors = false;
            // Read with an empty handle on a /dwg path; a non-empty epj file name counts as
            // loaded.
            bool opened = !string.IsNullOrEmpty(this.GetPartAttribute<string>(string.Empty, "/dwg/epjfilename", string.Empty));
            mc.LogErrors = logErrors;
            return opened;
        }

        public bool IsBelviLixforMCELoaded()
        {
            // check is belvilix MCE functionality is loaded
            bool logErrors = mc.LogErrors;
            mc.LogErrors = false;
            // Uses handle "0" and counts viewports; any count other than 0 counts as loaded, and a
            // failed read gives 0.
            bool opened = this.GetPartAttribute<int>("0", "Count(/DWG/E/Viewport)") != 0;
            mc.LogErrors = logErrors;
            return opened;
        }

        /// <summary>
        /// Check that BelviLix is loaded and that HPV area present.
        /// </summary>
        /// <returns>HPV area tag or empty string if not.</returns>
        public string GetMarketAreaForHPV()
        {
            bool logErrors = mc.LogErrors;
            mc.LogErrors = false;
            // An empty string means no current HPV market area or a failed read; logging is off
            // meanwhile, as in the other probes.
            string tag = this.GetPartAttribute<string>(string.Empty, "/project/hpv/marketarea/current/tag", string.Empty);
            mc.LogErrors = logErrors;
            return tag;
        }

        /// <summary>
        /// Check that BelviLix is loaded and that MCE area present.
        /// </summary>
        /// <returns>MCE area tag or empty string if not.</returns>
        public string GetMarketAreaForMCE()
        {
            bool logErrors = mc.LogErrors;
            mc.LogErrors = false;
            // Same probe pattern for the MCE market area; empty means none found.
            string tag = this.GetPartAttribute<string>(string.Empty, "/project/e/marketarea/current/tag", string.Empty);
            mc.LogErrors = logErrors;
            return tag;
        }

        public string GetExcludeVersion()
        {
            // check is license excludeversion flag
            bool logErrors = mc.LogErrors;
            mc.LogErrors = false;
            // Returns an empty string when the flag is not set or cannot be read, with logging off
            // during the read.
            string excludeVersion = this.GetPartAttribute<string>(string.Empty, "/app/excludeversion", string.Empty);
            mc.LogErrors = logErrors;
            return excludeVersion;
        }

        public void DisablePagiCADProjectFileAccessChecks()
        {
            // The int 1 goes through SetPartAttribute's text branch and is sent as "1" with an
            // empty handle; the status is discarded.
            this.SetPartAttribute(string.Empty, "/dwg/flag/noPrjFileAccessCheck", 1);
        }

        public int AddDeviceToBelviLixProject(
            string databaseFilePath,
            string className,
            string userCode,
            string familyId,
            string productId)
        {
            // File-path overload: no stream, no symbol model and a symbol length of 0.
            return AddDeviceToBelviLixProject(databaseFilePath, null, className, userCode, familyId, productId, null, 0, null);
        }

        public int AddDeviceToBelviLixProject(
            Stream databaseStream,
            string className,
            string userCode,
            string familyId,
            string productId)
        {
            // Stream overload: no file path and no symbol model.
            return AddDeviceToBelviLixProject(null, databaseStream, className, userCode, familyId, productId, null, 0, null);
        }

        public int AddDeviceToBelviLixProject(
            string qbase_file_path,
            string class_name,
            string user_code,
            string family_id,
            string product_id,
            Stream symbol_gm_model_stream,
            int symbol_length,
            string symbol_scaling_method)
        {
            // File path with a symbol model; the private method loads the symbol into binary slot
            // 1.
            return AddDeviceToBelviLixProject(qbase_file_path, null, class_name, user_code, family_id, product_id, symbol_gm_model_stream, symbol_length, symbol_scaling_method);
        }

        public int AddDeviceToBelviLixProject(
            Stream qbase_stream,
            string class_name,
            string user_code,
            string family_id,
            string product_id,
            Stream symbol_gm_model_stream,
            int symbol_length,
            string symbol_scaling_method)
        {
            // Stream with a symbol model; the qbase data goes to slot 0 and the symbol to slot 1.
            return AddDeviceToBelviLixProject(null, qbase_stream, class_name, user_code, family_id, product_id, symbol_gm_model_stream, symbol_length, symbol_scaling_method);
        }

        /// <summary>
        /// Add duct/pipe serie to belvilix project.
        /// The pipe serie needs to contain at least one size and one symbol.
        /// </summary>
        /// <param name="qbase_file_path">qbase file path.</param>
        /// <param name="class_name">BELVILIX_DUCT_PIPING_LIBRARY.</param>
        /// <param name="serie_id">Serie id like VU-113E-B0_series.</param>
        /// <returns>Return 0 if success.</returns>
        public int AddDuctPipeSerieToBelviLixProject(
            string qbase_file_path,
            string class_name,
            string serie_id)
        {
            // Path-only form; the private method then needs no binary variable.
            return AddDuctPipeSerieToBelviLixProject(qbase_file_path, null, class_name, serie_id);
        }

/// <summary>
/// Sends an AddDuctSerieSize ManageProductData command; every size value is a string passed through
/// as given, and the call's status is returned.
/// </summary>
public int AddDuctSizeToDuctSerie(string serieID, string ductSize, string bendRD, string fitOnLen, string extDuctLen)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriter xmlw = XmlWriter.Create(sb);

            xmlw.WriteStartElement("ManageProductData");
            xmlw.WriteStartElement("Function");
            xmlw.WriteElementString("Name", "AddDuctSerieSize");
            xmlw.WriteEndElement(); // Function

            xmlw.WriteStartElement("Serie");
            xmlw.WriteElementString("ID", serieID);

            xmlw.WriteStartElement("Size");
            xmlw.WriteElementString("Name", ductSize);
            xmlw.WriteElementString("Bend_R_D", bendRD);
            xmlw.WriteElementString("FitOnLength", fitOnLen);
            xmlw.WriteElementString("ExtraDuctLength", extDuctLen);

            xmlw.WriteEndElement(); // Size
            xmlw.WriteEndElement(); // Serie
            xmlw.WriteEndElement(); // ManageProductData

            xmlw.Flush();
            xmlw.Close();

            return mc.ManageProductData(sb.ToString());
        }

        public int AddDuctPipeSerieToBelviLixProject(
            Stream qbase_stream,
            string class_name,
            string serie_id)
        {
            // Stream form; the private method loads the stream into binary slot 0 and frees it
            // afterwards.
            return AddDuctPipeSerieToBelviLixProject(null, qbase_stream, class_name, serie_id);
        }

        public List<BelviLixProjectSystem> GetVentilationSystems()
        {
            // Calls GetSystems on the static shared instance, not on this object, with "ductwork"
            // from SystemTypeName.
            return magiComUtils.GetSystems(SystemTypeName.ductwork.ToString());
        }

        /// <summary>
        /// Get heating and cooling systems form the BelviLix project.
        /// </summary>
        /// <returns>The list of project systems.</returns>
        public List<BelviLixProjectSystem> GetCoolingAndHeatingSystems()
        {
            string systemName = SystemTypeName.heating.ToString();
            // The count is read with -1 as fallback; when it stays -1 the loop below runs zero
            // times and an empty list is returned.
            int systemCount = this.GetPartAttribute<int>(string.Empty, "count(/project/" + systemName + "/system)", -1);
            if (systemCount == -1)
            {
                new ArgumentException("Wrong system name \"" + systemName + "\"");
            }

            var systems = new List<BelviLixProjectSystem>();
            // Each system is classed by its temperatures: supply above return is heating, anything
            // else cooling, so 55/45 gives heating and 7/12 cooling, while equal values or two
            // failed reads (both 0.0) give cooling.
            for (int i = 0; i < systemCount; i++)
            {
                var tempSupply = this.GetPartAttribute<double>(string.Empty, "/project/" + systemName + "/system[" + i.ToString() + "]/temp/supply", 0.0);
                var tempReturn = this.GetPartAttribute<double>(string.Empty, "/project/" + systemName + "/system[" + i.ToString() + "]/temp/return", 0.0);

                systems.Add(new BelviLixProjectSystem(
                    this.GetPartAttribute<string>(string.Empty, "/project/" + systemName + "/system[" + i.ToString() + "]/id"),
                    this.GetPartAttribute<string>(string.Empty, "/project/" + systemName + "/system[" + i.ToString() + "]/name"),
                    MagiDefines.EWA_SystemType.EWA_SYSTEM_HEATING,
                    this.GetPartAttribute<string>(string.Empty, "/project/" + systemName + "/system[" + i.ToString() + "]/usercode"),
                    tempSupply > tempReturn ? PipeSystemType.PipeSystemType_Heating : PipeSystemType.PipeSystemType_Cooling,
                    tempSupply,
                    tempReturn)
                    );
            }

            return systems;
        }
        
        /// <summary>
        /// Get project systems.
        /// </summary>
        /// <param name="systemNameIn">Name of the system (technology): ductwork, water heating, ...</param>
        /// <returns>The list of project systems</returns>
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1651:DoNotUsePlaceholderElements", Justification = "Reviewed.")]
        public List<BelviLixProjectSystem> GetSystems(string systemNameIn)
        {
            // Lowercasing with invariant culture makes "Heating" and "heating" read the same path
            // and match the comparisons below.
            string systemName = systemNameIn.ToLower(CultureInfo.InvariantCulture);
            int systemCount = this.GetPartAttribute<int>(string.Empty, "count(/project/" + systemName + "/system)", -1);
            if (systemCount == -1)
            {
                new ArgumentException("Wrong system name \"" + systemName + "\"");
            }

            var systems = new List<BelviLixProjectSystem>();
            for (int i = 0; i < systemCount; i++)
            {
                double tempSupply = 0.0;
                double tempReturn = 0.0;
                // Only heating systems read supply and return temperatures; all others keep 0.0.
                if (systemName == SystemTypeName.heating.ToString())
                {
                    tempSupply = this.GetPartAttribute<double>(string.Empty, "/project/" + systemName + "/system[" + i.ToString() + "]/temp/supply", 0.0);
                    tempReturn = this.GetPartAttribute<double>(string.Empty, "/project/" + systemName + "/system[" + i.ToString() + "]/temp/return", 0.0);
                }

                // The system type is fixed for heating and water and read from each system's
                // type/id otherwise, where a failed read gives 0. The pipe system type is Heating
                // for heating and DuctOrStub for every other name, water included.
                systems.Add(new BelviLixProjectSystem(
                    this.GetPartAttribute<string>(string.Empty, "/project/" + systemName + "/system[" + i.ToString() + "]/id"),
                    this.GetPartAttribute<string>(string.Empty, "/project/" + systemName + "/system[" + i.ToString() + "]/name"),
                    (MagiDefines.EWA_SystemType)(systemName == SystemTypeName.heating.ToString() ? (int)MagiDefines.EWA_SystemType.EWA_SYSTEM_HEATING :
                        (systemName == SystemTypeName.water.ToString() ? (int)MagiDefines.EWA_SystemType.EWA_SYSTEM_WATER :
                        this.GetPartAttribute<int>(string.Empty, "/project/" + systemName + "/system[" + i.ToString() + "]/type/id"))),
                    this.GetPartAttribute<string>(string.Empty, "/project/" + systemName + "/system[" + i.ToString() + "]/usercode"),
                    systemName == SystemTypeName.heating.ToString() ? PipeSystemType.PipeSystemType_Heating : PipeSystemType.PipeSystemType_DuctOrStub,
                    tempSupply,
                    tempReturn)
                    );
            }

            return systems;
        }

    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Reviewed.")]
        public List<BelviLixProjectSystem> GetBelviLixSystems(string systemName, Func<BelviLixProjectSystem, bool> predicate)
        {
            // Filters the GetSystems result with the caller's predicate; the predicate sees the
            // systems after GetSystems has lowercased the name for its reads.
            var systems = this.GetSystems(systemName).Where(predicate);

            return systems.ToList();
        }

        /// <summary>
        /// Get project pipe series.
        /// </summary>
        /// <returns>Return the list of project pipe series.</returns>
        public List<MagiProjPipeSerie> GetPipeSeries()
        {
            // A failed count gives -1, so the loop runs zero times and an empty list comes back.
            // Series and their sizes are read by index, and each size contributes only its name.
            int pipeSerieCount = this.GetPartAttribute<int>(string.Empty, "Count(/Project/piping/pipeserie)", -1);
            var pipeSeries = new List<MagiProjPipeSerie>();

            for (int i = 0; i < pipeSerieCount; i++)
            {
                int sizesCount = this.GetPartAttribute<int>(string.Empty, "Count(/Project/piping/pipeserie[" + i.ToString() + "]/size)", -1);

                var pipeSizes = new List<MagiProjPipeSerieSize>();
                for (int j = 0; j < sizesCount; j++)
                {
                    pipeSizes.Add(new MagiProjPipeSerieSize(
                        this.GetPartAttribute<string>(string.Empty, "/Project/piping/pipeserie[" + i.ToString() + "]/size[" + j.ToString() + "]/name")));
                }

                pipeSeries.Add(new MagiProjPipeSerie(
                    this.GetPartAttribute<string>(string.Empty, "/Project/piping/pipeserie[" + i.ToString() + "]/ID"),
                    this.GetPartAttribute<string>(string.Empty, "/Project/piping/pipeserie[" + i.ToString() + "]/name"),
                    this.GetPartAttribute<string>(string.Empty, "/Project/piping/pipeserie[" + i.ToString() + "]/usercode"),
                    
                    /* sizes= */ pipeSizes));
            }

            return pipeSeries;
        }

    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Reviewed.")]
        public List<MagiProjDuctSerie> GetDuctSeries()
        {
            // Same walk as GetPipeSeries over ductwork/ductserie; the sizes are held as
            // MagiProjPipeSerieSize objects too.
            int ductSerieCount = this.GetPartAttribute<int>(string.Empty, "count(/project/ductwork/ductserie)", -1);

            var ductSeries = new List<MagiProjDuctSerie>();
            for (int i = 0; i < ductSerieCount; i++)
            {
                int sizesCount = this.GetPartAttribute<int>(string.Empty, "count(/project/ductwork/ductserie[" + i.ToString() + "]/size)", -1);
                var ductSizes = new List<MagiProjPipeSerieSize>();

                for (int j = 0; j < sizesCount; j++)
                {
                    ductSizes.Add(new MagiProjPipeSerieSize(
                                this.GetPartAttribute<string>(string.Empty, "/project/ductwork/ductserie[" + i.ToString() + "]/size[" + j.ToString() + "]/name")));
                }

                ductSeries.Add(new MagiProjDuctSerie(
                        this.GetPartAttribute<string>(string.Empty, "/project/ductwork/ductserie[" + i.ToString() + "]/ID"),
                        this.GetPartAttribute<string>(string.Empty, "/project/ductwork/ductserie[" + i.ToString() + "]/name"),
                        this.GetPartAttribute<string>(string.Empty, "/project/ductwork/ductserie[" + i.ToString() + "]/usercode"),

                        /* sizes= */ ductSizes));
            }

            return ductSeries;
        }

        /// <summary>
        /// Get the apm file floor position.
        /// </summary>
        /// <typeparam name="T">Point3D, Vector3D, double.</typeparam>
        /// <returns>The floor elevation</returns>
        public T GetFloorPosition<T>()
        {
            // T picks the converter, so the same path can be read as Point3D or Vector3D; a failed
            // read gives default(T), e.g. the origin for Point3D.
            return this.GetPartAttribute<T>(string.Empty, "/dwg/floor/position/wcs");
        }

        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Reviewed.")]
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1651:DoNotUsePlaceholderElements", Justification = "Reviewed.")]
        public string GetProjNewUserCode(string ClassName, string UserCodeTemplate, List<string> UserCodePostfixes)
        {
            // All existing user codes of the class are loaded first. SortedList.Add throws on a
            // repeated key or a null key, so two parts with the same code, or a failed read, make
            // this method throw.
            SortedList<string, int> uStringCache = new SortedList<string, int>();

            int count = this.GetPartAttribute<int>(string.Empty, "Count(/Project/QPDClass[" + ClassName + "]/Part)", 0);
            string userCodeStr;

            for (int i = 0; i < count; i++)
            {
                uStringCache.Add(this.GetPartAttribute<string>(string.Empty, "/Project/QPDClass[" + ClassName + "]/Part[" + i.ToString() + "]/Usercode"), i);
            }

            userCodeStr = string.Empty;
            int userCodeNumber = 0;
            bool isInUse = false;
            // Tries numbers from 1 upward. A number is rejected when any template+number+postfix
            // is taken, and the plain template+number is checked by the loop condition. Example:
            // template "AHU", postfixes "-S" and "-E", existing "AHU1-E": 1 is rejected through
            // the postfix, then "AHU2" is returned if free.
            do
            {
                isInUse = false;
                userCodeNumber++;
                if (UserCodePostfixes != null)
                {
                    foreach (var v in UserCodePostfixes)
                    {
                        userCodeStr = UserCodeTemplate + userCodeNumber.ToString() + v;
                        if (uStringCache.Count > 0 && uStringCache.ContainsKey(userCodeStr))
                        {
                            isInUse = true;
                            break;
                        }
                    }
                }

                if (!isInUse)
                {
                    userCodeStr = UserCodeTemplate + userCodeNumber.ToString();
                }
            }
            while (uStringCache.Count > 0 && uStringCache.ContainsKey(userCodeStr));

            // The returned code is the template plus the number, without any postfix.
            return userCodeStr;
        }

        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Reviewed.")]
        public bool IsProjUserCodeInUse(string ClassName, string UserCode, List<string> UserCodePostfixes)
        {
            bool isInUse = false;
            int count = this.GetPartAttribute<int>(string.Empty, "Count(/Project/QPDClass[" + ClassName + "]/Part)", 0);

            for (int i = 0; i < count; i++)
            {
                string usercode = this.GetPartAttribute<string>(string.Empty, "/Project/QPDClass[" + ClassName + "]/Part[" + i.ToString() + "]/Usercode");

                // A stored code equal to UserCode returns true at once; with postfixes, UserCode
                // followed by any postfix also counts, so "V1" with postfix "-S" matches a stored
                // "V1-S".
                if (this.GetPartAttribute<string>(string.Empty, "/Project/QPDClass[" + ClassName + "]/Part[" + i.ToString() + "]/Usercode") == UserCode)
                {
                    return true;
                }

                if (UserCodePostfixes != null)
                {
                    foreach (var v in UserCodePostfixes)
                    {
                        if (usercode == UserCode + v)
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    isInUse = usercode == UserCode;
                }
            }

            return isInUse;
        }

    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Reviewed.")]
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1651:DoNotUsePlaceholderElements", Justification = "Reviewed.")]
        public string FindProductInBelviLixProject(string ClassName, string ProductKey, string ProductSizeKey, string Manufacturer)
        {
            // return product usercode

            string currentUserCode = null;

            // Returns the user code of the first part in the class whose ProductKey matches,
            // checking Manufacturer only when one is given; null when nothing matches.
            int count = this.GetPartAttribute<int>(string.Empty, "Count(/Project/QPDClass[" + ClassName + "]/Part)", 0);

            for (int i = 0; i < count; i++)
            {
                if (this.GetPartAttribute<string>(string.Empty, "/Project/QPDClass[" + ClassName + "]/Part[" + i.ToString() + "]/ProductKey") == ProductKey)
                {
                    if (string.IsNullOrEmpty(Manufacturer) || this.GetPartAttribute<string>(string.Empty, "/Project/QPDClass[" + ClassName + "]/Part[" + i.ToString() + "]/manufacturer") == Manufacturer)
                    {
                        if (string.IsNullOrEmpty(ProductSizeKey))
                        {
                            int countSizes = this.GetPartAttribute<int>(string.Empty, "Count(/Project/QPDClass[" + ClassName + "]/Part[" + i.ToString() + "]/Size)", 0);
                            for (int j = 0; j < countSizes; j++)
                            {
                                if (this.GetPartAttribute<string>(string.Empty, "/Project/QPDClass[" + ClassName + "]/Part[" + i.ToString() + "]/Size[" + j.ToString() + "]/ProductKey") == ProductSizeKey)
                                {
                                    // found ProductSizeKey and ProductKey
                                }
                            }
                        }

                        // return found: usercode
                        currentUserCode = this.GetPartAttribute<string>(string.Empty, "/Project/QPDClass[" + ClassName + "]/Part[" + i.ToString() + "]/UserCode");
                        // Stops at the first match, so later parts with the same key are not
                        // examined.
                        break;
                    }
                }
            }

            return currentUserCode;
        }

    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Reviewed.")]
        public uint FindVariantSizeIndexFromFamily(string ClassName, string FamilyKey, string VariantKey)
        {
            // Searches every part whose ProductKey equals FamilyKey, in part order, and returns
            // the zero-based index of the first size whose ProductKey equals VariantKey.
            int countParts = this.GetPartAttribute<int>(string.Empty, "Count(/Project/QPDClass[" + ClassName + "]/Part)", 0);

            for (int i = 0; i < countParts; i++)
            {
                if (this.GetPartAttribute<string>(string.Empty, "/Project/QPDClass[" + ClassName + "]/Part[" + i.ToString() + "]/ProductKey") == FamilyKey)
                {
                    int countSizes = this.GetPartAttribute<int>(string.Empty, "Count(/Project/QpdClass[" + ClassName + "]/Part[" + i.ToString() + "]/Size)", 0);
                    for (int j = 0; j < countSizes; j++)
                    {
                        if (this.GetPartAttribute<string>(string.Empty, "/Project/QPDClass[" + ClassName + "]/Part[" + i.ToString() + "]/Size[" + j.ToString() + "]/ProductKey") == VariantKey)
                        {
                            return (uint)j;
                        }
                    }
                }
            }

            // 0 is returned both when nothing matches and when the first size matches, so the
            // result alone cannot tell those two cases apart.
            return 0;
        }
        public int LinkStubToProduct(string stubHandle, string familyID, string variantID, string qpdClass)
        {
            // The three writes are combined with bitwise OR; if each returns 0 or -1, any failure
            // makes the result nonzero, e.g. 0 | -1 | 0 = -1. All three writes run even after one
            // fails, because | does not short-circuit.
            return this.SetPartAttribute(stubHandle, "/Part/CustomClass/ID", qpdClass) |
                this.SetPartAttribute(stubHandle, "/Part/Serie/ID", familyID) |
                this.SetPartAttribute(stubHandle, "/Part/ProductKey", variantID);
        }

        public string FindDuctSeriesInBelviLixProject(string seriesName, string seriesUserCode)
        {
            // A failed count gives 0, so the loop is skipped and null is returned.
            int seriesCount = this.GetPartAttribute<int>(null, "count(/project/ductwork/ductserie)");

            for (int i = 0; i < seriesCount; i++)
            {
                string name = this.GetPartAttribute<string>(null, "/project/ductwork/ductserie[" + i.ToString() + "]/name");
                string userCode = this.GetPartAttribute<string>(null, "/project/ductwork/ductserie[" + i.ToString() + "]/usercode");

                // Both name and user code must match; the id of the first series that matches is
                // returned.
                if ((name == seriesName) && (userCode == seriesUserCode))
                {
                    return this.GetPartAttribute<string>(null, "/project/ductwork/ductserie[" + i.ToString() + "]/id");
                }
            }

            return null;
        }

        public void GetVentilationFlowUnitAndLabel(out string unit, out string label)
        {
            // The outputs start empty and stay empty when the unit id cannot be parsed or is not
            // one of the handled units.
            unit = string.Empty;
            label = string.Empty;

            // The unit group index is fixed at 2 and inserted into the ductwork path.
            int ductFlowUnitGroupIndex = 2;
            GetFlowUnitAndLabelWithUnitId(this.GetPartAttribute<string>(null, "/project/ductwork/unitgroup[" + ductFlowUnitGroupIndex.ToString() + "]/unit/id"), ref unit, ref label);
        }

        public void GetPipingFlowUnitAndLabel(out string unit, out string label)
        {
            unit = string.Empty;
            label = string.Empty;

            int pipeFlowUnitGroupIndex = 2;
            // Same fixed index 2, here inserted into the heating path.
            GetFlowUnitAndLabelWithUnitId(this.GetPartAttribute<string>(null, "/project/heating/unitgroup[" + pipeFlowUnitGroupIndex.ToString() + "]/unit/id"), ref unit, ref label);
        }

        /// <summary>
        /// Add device to belvilix project.
        /// IMPORTANT! after success calling this function, BelviLix will delete filename/memory content (AND MagiCOM FW FILE WILL BE UNLOCKED)!!!
        /// Do not call this function if user is editing a file.
        /// </summary>
        /// <param name="qbase_file_path">qbase file path, if null then use qbase_stream.</param>
        /// <param name="qbase_stream">qbase stream, if null and qbase_file_path is link to a file.</param>
        /// <param name="class_name">class name.</param>
        /// <param name="user_code">unique user code.</param>
        /// <param name="family_id">family id.</param>
        /// <param name="product_id">product id (for duct serie pass null or empty).</param>
        /// <param name="symbol_gm_model_stream">gm_model_stream mandatory for hpv, voltti - first symbol.</param>
        /// <param name="symbol_length">symbol length, only if symbol_gm_model_stream is set.</param>
        /// <param name="symbol_scaling_method">scaling method="Nonuniform" | "Nonuniform".</param>
        /// <returns>Returns 0 if success otherwise -1.</returns>
        private int AddDeviceToBelviLixProject(
            string qbase_file_path,
            Stream qbase_stream,
            string class_name,
            string user_code,
            string family_id,
            string product_id,
            Stream symbol_gm_model_stream,
            int symbol_length,
            string symbol_scaling_method)
        {
            // Note: for multiple products in QPD file we need to specify the product manually!!! Copy the <Dampers> and </Dampers> XML parts
            // append from another qbase file to this qbase file

            int qbase_bin_var_id = 0;
            // The qbase stream is loaded into binary slot 0 and the symbol into slot 1, so both
            // can be named in one command. A failed load throws before any XML is sent, but a
            // failure on the symbol comes after slot 0 has been loaded.
            if (qbase_stream != null)
            {
                if (this.BinVariableSetData(qbase_bin_var_id, qbase_stream) != 0)
                {
                    // The message carries GetLastCallString to show the call that failed.
                    throw new ArgumentException("Can't set qbase_stream data to binary variable " + mc.GetLastCallString());
                }
            }

            int symbol_gm_model_bin_var_id = 1;
            if (symbol_gm_model_stream != null)
            {
                if (this.BinVariableSetData(symbol_gm_model_bin_var_id, symbol_gm_model_stream) != 0)
                {
                    throw new ArgumentException("Can't set symbol_gm_model_stream data to binary variable " + mc.GetLastCallString());
                }
            }

            /********************* use ManageProductData ************************/

            StringBuilder sb = new StringBuilder();
            XmlWriter xmlw = XmlWriter.Create(sb);

            xmlw.WriteStartElement("ManageProductData");
            xmlw.WriteStartElement("Function");
            xmlw.WriteElementString("Name", "Add");                          // = ManageProductData.Function.Add
            xmlw.WriteEndElement();   // Function

            // A QPD element appears when a path or a stream is given and may hold both Filename
            // and binvar; with neither, the command has no QPD element.
            if ((qbase_file_path != null && qbase_file_path.Length > 0) || qbase_stream != null)
            {
                xmlw.WriteStartElement("QPD");
                if (!string.IsNullOrEmpty(qbase_file_path))
                {
                    xmlw.WriteElementString("Filename", qbase_file_path);
                }

                if (qbase_stream != null)
                {
                    xmlw.WriteElementString("binvar", qbase_bin_var_id.ToString());
                }

                xmlw.WriteEndElement();   // QPD
            }

            xmlw.WriteStartElement("QPDClass");
            xmlw.WriteElementString("Name", class_name);                 // ex. BELVILIX_QH_VALVE_LIBRARY
            xmlw.WriteEndElement();   // QPDClass

            xmlw.WriteElementString("Usercode", user_code);             // ex. VALVE01  

            xmlw.WriteElementString("Productfamilykey", family_id);       // ex. Valve_SERIE
            // Productkey is left out when product_id is null or empty, the form used for duct
            // series.
            if (!string.IsNullOrEmpty(product_id))
            {
                xmlw.WriteElementString("Productkey", product_id);             // ex. Valve_SERIE;100S_DN20
            }

            /*mandatory for hpv, voltti - first symbol*/

            if (symbol_gm_model_stream != null)
            {
                // The symbol block refers to slot 1 and sets ScalingMethod to "Nonuniform" when
                // none is given.
                xmlw.WriteStartElement("symbol");
                xmlw.WriteStartElement("Source");
                xmlw.WriteStartElement("gm_model");
                xmlw.WriteElementString("binvar", symbol_gm_model_bin_var_id.ToString());
                xmlw.WriteEndElement();   // gm_model
                xmlw.WriteEndElement();   // Source
                xmlw.WriteElementString("Length", symbol_length.ToString());
                xmlw.WriteElementString("ScalingMethod", string.IsNullOrEmpty(symbol_scaling_method) ? "Nonuniform" : symbol_scaling_method);
                xmlw.WriteEndElement();   // symbol
            }

            xmlw.WriteEndElement();   // "ManageProductData"
            xmlw.Flush();
            xmlw.Close();

            // The slots are freed only after ManageProductData returns, because the command refers
            // to them by id.
            int result = this.mc.ManageProductData(sb.ToString());

            /*********************other code ************************/

            if (symbol_gm_model_stream != null)
            {
                if (this.BinVariableFree(symbol_gm_model_bin_var_id) != 0)
                {
                    new Exception("Can't free symbol_gm_model_stream binary variable " + mc.GetLastCallString());
                }
            }

            if (qbase_stream != null)
            {
                if (this.BinVariableFree(qbase_bin_var_id) != 0)
                {
                    new Exception("Can't free qbase_stream binary variable " + mc.GetLastCallString());
                }
            }

            if (result < 0)
            {
                new Exception("Can not add device to BelviLix project " + mc.GetLastCallString());
            }

            // The ManageProductData status is returned unchanged; the results of the frees do not
            // affect it.
            return result;
        }

        /// <summary>
        /// Add duct/pipe serie to belvilix project.
        /// The pipe serie needs to contain at least one size and one symbol.
        /// IMPORTANT! after success calling this function, BelviLix will delete filename/memory content (AND MagiCOM FW FILE WILL BE UNLOCKED)!!!
        /// Do not call this function if user is editing a file.
        /// </summary>
        /// <param name="qbase_file_path">qbase file path, if null then use qbase_stream.</param>
        /// <param name="qbase_stream">qbase stream, if null and qbase_file_path is link to a file.</param>
        /// <param name="class_name">BELVILIX_DUCT_PIPING_LIBRARY.</param>
        /// <param name="serie_id">serie id like VU-113E-B0_series.</param>
        /// <returns>Return 0 if success.</returns>
        private int AddDuctPipeSerieToBelviLixProject(
            string qbase_file_path,
            Stream qbase_stream,
            string class_name,
            string serie_id)
        {
            // Note: for multiple products in QPD file we need to specify the product manually!!! Copy the <Dampers> and </Dampers> XML parts
            // append from another qbase file to this qbase file

            int qbase_bin_var_id = 0;
            // Same slot-0 load, command and free order as AddDeviceToBelviLixProject, with a Serie
            // ID in place of the product keys and symbol.
            if (qbase_stream != null)
            {
                if (this.BinVariableSetData(qbase_bin_var_id, qbase_stream) != 0)
                {
                    throw new ArgumentException("Can't set qbase_stream data to binary variable " + mc.GetLastCallString());
                }
            }

            /********************* use ManageProductData ************************/

            StringBuilder sb = new StringBuilder();
            XmlWriter xmlw = XmlWriter.Create(sb);

            xmlw.WriteStartElement("ManageProductData");
            xmlw.WriteStartElement("Function");
            xmlw.WriteElementString("Name", "Add");                          // = ManageProductData.Function.Add
            xmlw.WriteEndElement();   // Function

            if ((qbase_file_path != null && qbase_file_path.Length > 0) || qbase_stream != null)
            {
                xmlw.WriteStartElement("QPD");
                if (!string.IsNullOrEmpty(qbase_file_path))
                {
                    xmlw.WriteElementString("Filename", qbase_file_path);
                }

                if (qbase_stream != null)
                {
                    xmlw.WriteElementString("binvar", qbase_bin_var_id.ToString());
                }

                xmlw.WriteEndElement();   // QPD
            }

            xmlw.WriteStartElement("QPDClass");
            xmlw.WriteElementString("Name", class_name);                         // ex. BELVILIX_QH_VALVE_LIBRARY
            xmlw.WriteEndElement();   // QPDClass

            xmlw.WriteStartElement("Serie");
            xmlw.WriteElementString("ID", serie_id);
            xmlw.WriteEndElement();   // Serie

            xmlw.WriteEndElement();   // "ManageProductData"
            xmlw.Flush();
            xmlw.Close();

            // The binary slot must still be loaded here, since the command names it by id.
            int result = mc.ManageProductData(sb.ToString());

            /*********************other code ************************/

            if (qbase_stream != null)
            {
                if (this.BinVariableFree(qbase_bin_var_id) != 0)
                {
                    new Exception("Can't free qbase_stream binary variable " + mc.GetLastCallString());
                }
            }

            if (result < 0)
            {
                new Exception("Can not add device to BelviLix project " + mc.GetLastCallString());
            }

            // The ManageProductData status is returned as it is.
            return result;
        }

        private static void GetFlowUnitAndLabelWithUnitId(string unitIdStr, ref string unit, ref string label)
        {
            int unitId;
            // Text that is null or not numeric fails TryParse and leaves unit and label unchanged.
            if (int.TryParse(unitIdStr, out unitId))
            {
                // Any parsed integer can be cast to the enum; a value with no case here, and the
                // UnitQvCfm and UnitQvCfs cases, leave the outputs unchanged.
                switch ((QpdUnit.UnitId)unitId)
                {
                    case QpdUnit.UnitId.UnitQvLs:
                        unit = "l/s";
                        label = "Liters per second";
                        break;

                    case QpdUnit.UnitId.UnitQvLmin:
                        unit = "l/min";
                        label = "Liters per minute";
                        break;

                    case QpdUnit.UnitId.UnitQvLh:
                        unit = "l/h";
                        label = "Liters per hour";
                        break;

                    case QpdUnit.UnitId.UnitQvM3S:
                        unit = "m3/s";
                        label = "Cubic meters per second";
                        break;

                    case QpdUnit.UnitId.UnitQvM3H:
                        unit = "m3/h";
                        label = "Cubic meters per hour";
                        break;

                    case QpdUnit.UnitId.UnitQvCfm:
                        break;

                    case QpdUnit.UnitId.UnitQvCfs:
                        break;
                }
            }
        }
    }
}
