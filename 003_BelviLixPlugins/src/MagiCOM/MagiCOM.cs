/*
 * Wraps a running BelviLix COM server, found by ProgID at construction, behind methods that each
 * take a static lock, require the server, call one server function and pass its integer result to
 * a shared result check. The check reads the server's last-error text and logs through log4net
 * according to the LogErrors and LogEverything switches. For failures it builds a message from
 * ErrorMsg elements in that text. Wrappers return negative codes unchanged and map any other
 * result to 0, except GetVersion. The last formatted call string is kept per instance and read
 * back with GetLastCallString.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;

using MagiComSrv;
using System.Runtime.InteropServices;
using System.Reflection;


namespace BelviLix.Plugins.MagiCOM
{
    using Util = Utils;

    /// <summary>
    /// Instances share one static lock, so server calls from all instances run one at a time; if
    /// the lookup fails, every call that requires the server throws.
    /// </summary>
    public class MagiCOM
    {
        /// <summary>
        /// Attaches to an already running server rather than starting one; any lookup failure is
        /// swallowed and leaves mMc null, and CheckLoaded(false) then stores the not-loaded message
        /// as the call string without throwing.
        /// </summary>
        public MagiCOM()
        {
            try
            {
                // The lookup takes the static lock too, so it cannot interleave with server calls
                // made through other instances.
                lock (mLockObject)
                    mMc = Marshal.GetActiveObject("MagiComSrv.BelviLix") as MagiComSrv.BelviLix;
            }
            catch
            {
                mMc = null;
            }

            CheckLoaded(false);
        }

        /// <summary>
        /// One of three switches that make each wrapper store its formatted call string; unlike the
        /// other two it selects no logging by itself. Turning it off clears the stored call string.
        /// </summary>
        public bool TrackCalls
        {
            get
            {
                return mTrackCalls;
            }

            set
            {
                if (value == false)
                    mCallTrackerStr = string.Empty;

                mTrackCalls = value;
            }
        }

        /// <summary>
        /// On by default; when on, negative results are logged as errors and their messages are
        /// extracted. Turning it off also clears the stored call string.
        /// </summary>
        public bool LogErrors
        {
            get
            {
                return mLogErrors;
            }

            set
            {
                if (value == false)
                    mCallTrackerStr = string.Empty;

                mLogErrors = value;
            }
        }

        /// <summary>
        /// Same test as IsLoaded: true once the constructor found a running server.
        /// </summary>
        public bool McComInstanceCreated
        {
            get
            {
                if (mMc == null)
                {
                    return false;
                }
                
                return true;
            }
        }

        /// <summary>
        /// When on, every result not logged as an error is logged at Info level, successes
        /// included.
        /// </summary>
        public bool LogEverything
        {
            get
            {
                return mLogEverything;
            }

            set
            {
                if (value == false)
                    mCallTrackerStr = string.Empty;

                mLogEverything = value;
            }
        }

        public bool IsLoaded()
        {
            return mMc != null;
        }
        /// <summary>
        /// Public wrappers call this with the default, so an unattached instance throws
        /// ApplicationException with the message "BelviLix is not loaded" before any COM call; the
        /// constructor passes false only to record that message.
        /// </summary>
        private void CheckLoaded(bool throwIfNotLoaded = true)
        {

            if (!IsLoaded())
            {
                mCallTrackerStr = "BelviLix is not loaded";
                if (throwIfNotLoaded)
                    throw new ApplicationException(mCallTrackerStr);
            }
        }
        /// <summary>
        /// Returns the last formatted call or the not-loaded message; calls made while all three
        /// switches are off leave it unchanged.
        /// </summary>
        public string GetLastCallString()
        {
            return mCallTrackerStr;
        }

        /// <summary>
        /// Returns the server's raw last-error text. CheckCOMResult calls this while the caller
        /// already holds the lock, which works because a C# lock can be re-entered by the thread
        /// that holds it.
        /// </summary>
        public string GetLastError()
        {
            lock (mLockObject)
            {
                CheckLoaded();

                return mMc.getLastError();
            }
        }

        /// <summary>
        /// Returns the server result unchanged instead of mapping positive values to 0, so the
        /// version number reaches the caller; a negative value still goes through the error path.
        /// </summary>
        public int GetVersion()
        {
            lock (mLockObject)
            {
                CheckLoaded();

                int err = mMc.getVersion();

                // The call string is formatted only when some switch is on, and before
                // CheckCOMResult, which puts it at the start of the log line.
                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int getVersion()");

                CheckCOMResult(err);

                return err;
            }
        }

        /// <summary>
        /// Pattern for every wrapper below: lock, require the server, call it, store the call
        /// string, check the result, then return err if it is negative and 0 otherwise. For
        /// example, a server result of 3 returns 0 and -2 returns -2.
        /// </summary>
        public int GetPartAtt(string PartHandle, string AttName, out string AttrValue)
        {
            AttrValue = "";

            lock (mLockObject)
            {
                CheckLoaded();

                int err = mMc.getPartAtt(PartHandle, AttName, out AttrValue);

                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int getPartAtt ( '{0}', '{1}', out '{2}' )", PartHandle, AttName, AttrValue);

                CheckCOMResult(err);

                return err < 0 ? err : 0;
            }
        }

        public int SetPartAtt(string PartHandle, string AttName, string AttrValue)
        {
            lock (mLockObject)
            {
                CheckLoaded();

                int err = mMc.setPartAtt(PartHandle, AttName, AttrValue);

                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int setPartAtt ( '{0}', '{1}', '{2}' )", PartHandle, AttName, AttrValue);

                CheckCOMResult(err);

                return err < 0 ? err : 0;
            }
        }

        public int GetPartAttPoint(string PartHandle, string AttName, out double x, out double y, out double z)
        {
            x = 0;
            y = 0;
            z = 0;

            lock (mLockObject)
            {
                CheckLoaded();

                int err = mMc.getPartAttPoint(PartHandle, AttName, out x, out y, out z);

                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int getPartAttPoint ( '{0}', '{1}', out {2}, out {3}, out {4} )",
                        PartHandle, AttName, x, y, z);

                CheckCOMResult(err);

                return err < 0 ? err : 0;
            }
        }

        public int SetPartAttPoint(string PartHandle, string AttName, double x, double y, double z)
        {
            lock (mLockObject)
            {
                CheckLoaded();

                int err = mMc.setPartAttPoint(PartHandle, AttName, x, y, z);

                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int setPartAttPoint ( '{0}', '{1}', out {2}, out {3}, out {4} )",
                        PartHandle, AttName, x, y, z);

                CheckCOMResult(err);

                return err < 0 ? err : 0;
            }
        }

        public int GetPartAttDouble(string PartHandle, string AttName, out double AttrValue)
        {
            AttrValue = 0;

            lock (mLockObject)
            {
                CheckLoaded();

                int err = mMc.getPartAttDouble(PartHandle, AttName, out AttrValue);

                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int getPartAttDouble ( '{0}', '{1}', out '{2}' )", PartHandle, AttName, AttrValue);

                CheckCOMResult(err);

                return err < 0 ? err : 0;
            }
        }

        public int SetPartAttDouble(string PartHandle, string AttName, double AttrValue)
        {
            lock (mLockObject)
            {
                CheckLoaded();

                int err = mMc.setPartAttDouble(PartHandle, AttName, AttrValue);

                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int setPartAttDouble ( '{0}', '{1}', out '{2}' )", PartHandle, AttName, AttrValue);

                CheckCOMResult(err);

                return err < 0 ? err : 0;
            }
        }

        public int CreatePart(string XmlParams, out string PartHandle)
        {
            PartHandle = "";

            lock (mLockObject)
            {
                CheckLoaded();

                int err = mMc.createPart(XmlParams, out PartHandle);

                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int createPart ( '{0}', out '{1}' )", XmlParams, PartHandle);

                CheckCOMResult(err);

                return err < 0 ? err : 0;
            }
        }

        public int SelectPart(string XmlParams, out string HandleList)
        {
            HandleList = "";

            lock (mLockObject)
            {
                CheckLoaded();

                int err = mMc.selectPart(XmlParams, out HandleList);

                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int selectPart ( '{0}', out '{1}' )", XmlParams, HandleList);

                CheckCOMResult(err);

                return err < 0 ? err : 0;
            }
        }

        public int CreateConnectionStub(string XmlParams, out string PartHandle)
        {
            PartHandle = "";

            lock (mLockObject)
            {
                CheckLoaded();

                int err = mMc.createConnectionStub(XmlParams, out PartHandle);

                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int createConnectionStub ( '{0}', out '{1}' )", XmlParams, PartHandle);

                CheckCOMResult(err);

                return err < 0 ? err : 0;
            }
        }

        public int SetBinVariableSize(int IVar, int SizeInBytes)
        {
            lock (mLockObject)
            {
                CheckLoaded();

                int err = mMc.setBinVariableSize(IVar, SizeInBytes);

                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int setBinVariableSize ( {0}, {1} )", IVar, SizeInBytes);

                CheckCOMResult(err);

                return err < 0 ? err : 0;
            }
        }

        /// <summary>
        /// Only the first 32 characters of the hex data go into the call string, so a 100-character
        /// string shows as its first 32 followed by "..."; shorter strings appear whole, and null
        /// shows as empty.
        /// </summary>
        public int SetBinVariableData(int IVar, int OffsetInBytes, string HexData)
        {
            lock (mLockObject)
            {
                CheckLoaded();

                int err = mMc.setBinVariableData(IVar, OffsetInBytes, HexData);

                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int setBinVariableData ( {0}, {1}, '{2}...' )",
                                                              IVar, OffsetInBytes,
                                                              HexData != null && HexData.Length > 32 ? HexData.Substring(0, 32) : HexData);

                CheckCOMResult(err);

                return err < 0 ? err : 0;
            }
        }

        public int FreeBinVariable(int IVar)
        {
            lock (mLockObject)
            {
                CheckLoaded();

                int err = mMc.freeBinVariable(IVar);

                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int freeBinVariable ( {0} )",
                                                              IVar);

                CheckCOMResult(err);

                return err < 0 ? err : 0;
            }
        }

        public int ManageProductData(string XmlParams)
        {
            lock (mLockObject)
            {
                CheckLoaded();

                int err = mMc.manageProductData(XmlParams);

                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int manageProductData ( '{0}' )", XmlParams);

                CheckCOMResult(err);

                return err < 0 ? err : 0;
            }
        }

        public int ErasePart(string XmlParams)
        {
            lock (mLockObject)
            {
                CheckLoaded();

                int err = mMc.erasePart(XmlParams);

                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int erasePart ( '{0}' )", XmlParams);

                CheckCOMResult(err);

                return err < 0 ? err : 0;
            }
        }

        public int MovePart(string XmlParams)
        {
            lock (mLockObject)
            {
                CheckLoaded();

                int err = mMc.movePart(XmlParams);

                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int movePart ( '{0}' )", XmlParams);

                CheckCOMResult(err);

                return err < 0 ? err : 0;
            }
        }

        public int ManageCalculationDatabase(string XmlParams, out string XMLResults)
        {
            XMLResults = "";

            lock (mLockObject)
            {
                CheckLoaded();

                int err = mMc.manageCalculationDatabase(XmlParams, out XMLResults);

                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int manageCalculationDatabase ( '{0}', out '{1}' )", XmlParams, XMLResults);

                CheckCOMResult(err);

                return err < 0 ? err : 0;
            }
        }

         public int SelectProduct(string XmlParams)
         {
             lock (mLockObject)
             {
                 CheckLoaded();

                 int err = mMc.selectProduct(XmlParams);

                 if (mTrackCalls || mLogErrors || mLogEverything)
                     mCallTrackerStr = string.Format("int SelectProduct ( '{0}' )", XmlParams);

                 CheckCOMResult(err);

                 return err < 0 ? err : 0;
             }
         }

        public int Calculate(string XmlParams)
        {
            lock (mLockObject)
            {
                CheckLoaded();

                int err = mMc.calculate(XmlParams);

                if (mTrackCalls || mLogErrors || mLogEverything)
                    mCallTrackerStr = string.Format("int calculate ( '{0}' )", XmlParams);

                CheckCOMResult(err);

                return err < 0 ? err : 0;
            }
        }

        /// <summary>
        /// Runs after every server call under the caller's lock. It fetches the last-error text
        /// even on success, because the log line always ends with it: the call string, then "
        /// return -1. ", then that text.
        /// </summary>
        private void CheckCOMResult(int err)
        {
            string LastError = GetLastError();

            string LogString = mCallTrackerStr + " return " + err.ToString() + ". " + LastError;

            // Error-level logging needs LogErrors and a negative result; any other result is
            // logged at Info only when LogEverything is on, so with the defaults successes are not
            // logged.
            if (mLogErrors && err < 0)
                mLog.Error(LogString);
            else if (mLogEverything)
                mLog.Info(LogString);
            

            if (err < 0 && mLogErrors)
            {
                string strErrorMessage = string.Empty;

                // The last-error text is parsed as XML and the inner text of every ErrorMsg
                // element is joined with newlines; text that is not XML falls into the empty catch
                // and leaves the message empty.
                try
                {
                    //  Try to get the error msg from error xml
                    XmlDocument errorMessageXML = new XmlDocument();
                    errorMessageXML.LoadXml(LastError);

                    foreach (XmlNode msgNode in errorMessageXML.GetElementsByTagName("ErrorMsg"))
                    {
                        if (strErrorMessage.Length > 0)
                        {
                            strErrorMessage += "\n";
                        }
                        strErrorMessage += msgNode.InnerText;
                    }
                }
                catch
                {
                }

                // When no ErrorMsg text was found, the whole log line serves as the message.
                if (strErrorMessage == string.Empty)
                {
                    strErrorMessage = LogString;
                }

                new MagiCOMException(strErrorMessage, err, LastError, mCallTrackerStr);
            }
        }
        // General
        MagiComSrv.BelviLix mMc;

        /// <summary>
        /// Static, so a single lock is shared by every MagiCOM instance in the process.
        /// </summary>
        private static object mLockObject = new object();

        private bool mTrackCalls = false;

        private bool mLogEverything = false;

        private bool mLogErrors = true;

        /// <summary>
        /// Per-instance record of the last call; it opens every log line and becomes the call
        /// string passed into the exception.
        /// </summary>
        private string mCallTrackerStr = string.Empty;

        /// <summary>
        /// The logger is keyed by the declaring type, which is MagiCOM because this initializer
        /// runs during that type's static setup.
        /// </summary>
        protected static readonly log4net.ILog mLog =
            log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }

    /// <summary>
    /// Carries the numeric server result, the raw last-error text and the formatted call string
    /// next to the message; Source is fixed to "BelviLix COM".
    /// </summary>
    [Serializable]
    public class MagiCOMException : Exception
    {
        public int ErrorCode { get; private set; }

        public string CallString { get; private set; }

        public string LastError { get; private set; }

        public MagiCOMException(
                    string message, int error_code, string last_error, string call_string)
            : base(message)
        {
            this.Source = "BelviLix COM";
            this.ErrorCode = error_code;
            this.CallString = call_string;
            this.LastError = last_error;
        }
    }

    /// <summary>
    /// Title mirrors Name, so both give the same text.
    /// </summary>
    public class MagiProjPipeSerieSize
    {
        public string Name { get; protected set; }
        public string Title { get { return Name; } }

        public MagiProjPipeSerieSize(string _Name)
        {
            Name = _Name;
        }
    }

    /// <summary>
    /// Title joins the user code and the quoted name; for example, UserCode A1 and Name Steel give
    /// A1 "Steel".
    /// </summary>
    public class MagiProjPipeSerie
    {
        public string ID { get; protected set; }
        public string Name { get; protected set; }
        public List<MagiProjPipeSerieSize> Sizes = new List<MagiProjPipeSerieSize>();

        public string UserCode { get; protected set; }
        public string Title { get { return UserCode + " \"" + Name + "\""; } }

        public MagiProjPipeSerie(string _ID, string _Name, string _UserCode, List<MagiProjPipeSerieSize> _Sizes)
        {
            ID = _ID;
            Name = _Name;
            UserCode = _UserCode;
            // Stores the caller's list reference in place of the initializer's empty list, so
            // later changes made through either reference show in both, and a null argument leaves
            // Sizes null.
            Sizes = _Sizes;
        }
    }

    /// <summary>
    /// Adds no members over the pipe series; the separate type is the only difference.
    /// </summary>
    public class MagiProjDuctSerie : MagiProjPipeSerie
    {
        public MagiProjDuctSerie(string _ID, string _Name, string _UserCode, List<MagiProjPipeSerieSize> _Sizes)
            : base(_ID, _Name, _UserCode, _Sizes)
        {
        }
    }

}
