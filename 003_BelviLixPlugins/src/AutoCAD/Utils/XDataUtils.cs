using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Linq;

namespace BelviLix.Plugins.AutoCAD.Utils
{
    /// <summary>
    /// Keeps text data on drawing objects. The text sits in the object's extension dictionary, in a dictionary named after
    /// the application, as an Xrecord named after the variable, split into text values of at most 255 characters.
    /// </summary>
    public static class XDataUtils
    {
        private const int TextLength = 255;

        /// <summary>
        /// Reads the text of an Xrecord.
        /// </summary>
        /// <param name="handle">Hexadecimal handle of the object.</param>
        /// <param name="appName">Application name.</param>
        /// <param name="varName">Variable name.</param>
        /// <returns>The text, or an empty string if there is none or the object is unknown or erased.</returns>
        public static string GetXrecord(string handle, string appName, string varName)
        {
            Database db = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;
            if (!db.TryGetObjectId(new Handle(Convert.ToInt64(handle, 16)), out ObjectId id) || id.IsErased)
            {
                return string.Empty;
            }

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBObject obj = tr.GetObject(id, OpenMode.ForRead);
                if (obj.ExtensionDictionary.IsNull)
                {
                    return string.Empty;
                }

                DBDictionary extDict = (DBDictionary)tr.GetObject(obj.ExtensionDictionary, OpenMode.ForRead);
                if (!extDict.Contains(appName))
                {
                    return string.Empty;
                }

                DBDictionary appDict = (DBDictionary)tr.GetObject(extDict.GetAt(appName), OpenMode.ForRead);
                if (!appDict.Contains(varName))
                {
                    return string.Empty;
                }

                Xrecord xrecord = (Xrecord)tr.GetObject(appDict.GetAt(varName), OpenMode.ForRead);
                return xrecord.Data == null ? string.Empty : string.Concat(xrecord.Data.AsArray().Select(value => (string)value.Value));
            }
        }

        /// <summary>
        /// Writes the text of an Xrecord, replacing any earlier text.
        /// </summary>
        /// <param name="handle">Hexadecimal handle of the object.</param>
        /// <param name="appName">Application name.</param>
        /// <param name="varName">Variable name.</param>
        /// <param name="data">Text to write.</param>
        public static void SetXrecord(string handle, string appName, string varName, string data)
        {
            Database db = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBObject obj = tr.GetObject(db.GetObjectId(false, new Handle(Convert.ToInt64(handle, 16)), 0), OpenMode.ForWrite);
                if (obj.ExtensionDictionary.IsNull)
                {
                    obj.CreateExtensionDictionary();
                }

                DBDictionary extDict = (DBDictionary)tr.GetObject(obj.ExtensionDictionary, OpenMode.ForWrite);
                DBDictionary appDict;
                if (extDict.Contains(appName))
                {
                    appDict = (DBDictionary)tr.GetObject(extDict.GetAt(appName), OpenMode.ForWrite);
                }
                else
                {
                    appDict = new DBDictionary();
                    extDict.SetAt(appName, appDict);
                    tr.AddNewlyCreatedDBObject(appDict, true);
                }

                Xrecord xrecord = new Xrecord();
                using (ResultBuffer buffer = new ResultBuffer())
                {
                    for (int start = 0; start < data.Length; start += TextLength)
                    {
                        buffer.Add(new TypedValue((int)DxfCode.Text, data.Substring(start, Math.Min(TextLength, data.Length - start))));
                    }

                    xrecord.Data = buffer;
                }

                appDict.SetAt(varName, xrecord);
                tr.AddNewlyCreatedDBObject(xrecord, true);
                tr.Commit();
            }
        }
    }
}
