// Stand-in for the AutoCAD host's Autodesk.AutoCAD.ApplicationServices and
// Autodesk.AutoCAD.ApplicationServices.Core API as this plug-in uses it: in-memory documents, one
// of which is active from the start.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public enum DocumentLockMode
    {
        ExclusiveWrite,
        ProtectedAutoWrite
    }

    /// <summary>
    /// Code run by DocumentCollection.ExecuteInApplicationContext.
    /// </summary>
    public delegate void ExecuteInApplicationContextCallback(object userData);

    public static class Application
    {
        /// <summary>
        /// The open documents; the same collection as Core.Application.DocumentManager.
        /// </summary>
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;

        /// <summary>
        /// The host version, 24.1 (AutoCAD 2022).
        /// </summary>
        public static Version Version => Core.Application.Version;
    }

    /// <summary>
    /// A lock on a document, released by Dispose. Documents live in one thread here, so the lock
    /// guards nothing.
    /// </summary>
    public class DocumentLock : IDisposable
    {
        internal DocumentLock()
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// An open drawing with its database and editor.
    /// </summary>
    public class Document
    {
        private GraphicsSystem.Manager mGraphicsManager;

        /// <summary>
        /// Creates a document named name over a new default database.
        /// </summary>
        public Document(string name)
        {
            Name = name;
            Database = new Database(true, false);
            Editor = new Editor(this);
        }

        public string Name { get; }

        public Database Database { get; }

        public Editor Editor { get; }

        public TransactionManager TransactionManager => Database.TransactionManager;

        /// <summary>
        /// Every string given to SendStringToExecute, in order.
        /// </summary>
        public List<string> SentStrings { get; } = new List<string>();

        public GraphicsSystem.Manager GraphicsManager => mGraphicsManager ?? (mGraphicsManager = new GraphicsSystem.Manager());

        public DocumentLock LockDocument(DocumentLockMode lockMode = DocumentLockMode.ExclusiveWrite, string globalCommandName = null, string localCommandName = null, bool promptIfFails = true)
        {
            return new DocumentLock();
        }

        /// <summary>
        /// Queues the string for the command line; it is kept in SentStrings.
        /// </summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            SentStrings.Add(command);
        }

        public void CloseAndDiscard()
        {
            Core.Application.DocumentManager.Remove(this);
        }
    }

    /// <summary>
    /// The open documents. A document named "Drawing1.dwg" is open and active from the start.
    /// </summary>
    public class DocumentCollection : IEnumerable
    {
        private readonly List<Document> mDocuments = new List<Document>();
        private Document mMdiActive;
        private Document mCurrent;

        internal DocumentCollection()
        {
            MdiActiveDocument = new Document("Drawing1.dwg");
        }

        /// <summary>
        /// The active document. Setting it also makes it current, and adds it to the collection
        /// if it is not there yet.
        /// </summary>
        public Document MdiActiveDocument
        {
            get => mMdiActive;
            set
            {
                CurrentDocument = value;
                mMdiActive = value;
            }
        }

        /// <summary>
        /// The document commands work on.
        /// </summary>
        public Document CurrentDocument
        {
            get => mCurrent;
            set
            {
                if (value != null && !mDocuments.Contains(value))
                {
                    mDocuments.Add(value);
                }

                mCurrent = value;
            }
        }

        /// <summary>
        /// Runs the callback at once with data.
        /// </summary>
        public void ExecuteInApplicationContext(ExecuteInApplicationContextCallback callback, object data)
        {
            callback(data);
        }

        /// <summary>
        /// Opens the drawing file as a new active document. A DXF file's entities are read into
        /// it; other files give an empty drawing.
        /// </summary>
        public Document AppContextOpenDocument(string fileName)
        {
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("Cannot open the drawing.", fileName);
            }

            Document doc = new Document(fileName);
            doc.Database.Filename = fileName;
            if (string.Equals(Path.GetExtension(fileName), ".dxf", StringComparison.OrdinalIgnoreCase))
            {
                doc.Database.DxfIn(fileName, null);
            }

            MdiActiveDocument = doc;
            return doc;
        }

        public IEnumerator GetEnumerator()
        {
            return mDocuments.GetEnumerator();
        }

        /// <summary>
        /// Takes the document out; if it was active or current, the last remaining document takes
        /// its place.
        /// </summary>
        internal void Remove(Document doc)
        {
            mDocuments.Remove(doc);
            Document next = mDocuments.Count > 0 ? mDocuments[mDocuments.Count - 1] : null;
            if (mMdiActive == doc)
            {
                mMdiActive = next;
            }

            if (mCurrent == doc)
            {
                mCurrent = next;
            }
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        /// <summary>
        /// The host version, 24.1 (AutoCAD 2022).
        /// </summary>
        public static Version Version => new Version(24, 1);

        /// <summary>
        /// The system variables TryGetSystemVariable reads, by upper-case name.
        /// </summary>
        public static Dictionary<string, object> SystemVariables { get; } = new Dictionary<string, object>
        {
            { "ORTHOMODE", (short)0 }
        };

        /// <summary>
        /// Every message shown by ShowAlertDialog, in order.
        /// </summary>
        public static List<string> Alerts { get; } = new List<string>();

        /// <summary>
        /// Returns the value of the system variable, or null when there is none of that name.
        /// </summary>
        public static object TryGetSystemVariable(string name)
        {
            return SystemVariables.TryGetValue(name.ToUpperInvariant(), out object value) ? value : null;
        }

        /// <summary>
        /// Shows the message to the user; it is kept in Alerts.
        /// </summary>
        public static void ShowAlertDialog(string message)
        {
            Alerts.Add(message);
        }
    }
}
