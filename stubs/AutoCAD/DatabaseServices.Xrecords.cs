// Stand-in for the AutoCAD API's dictionaries and Xrecords used by this plug-in: named dictionaries of database
// objects and records of typed values, kept in memory in the drawing database.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// DXF group codes of typed values.
    /// </summary>
    public enum DxfCode
    {
        Text = 1,
    }

    /// <summary>
    /// A value with its DXF group code.
    /// </summary>
    public struct TypedValue
    {
        public TypedValue(int typeCode, object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    /// <summary>
    /// A list of typed values.
    /// </summary>
    public class ResultBuffer : IDisposable
    {
        private readonly List<TypedValue> mValues;

        public ResultBuffer(params TypedValue[] values)
        {
            mValues = values.ToList();
        }

        public void Add(TypedValue value)
        {
            mValues.Add(value);
        }

        public TypedValue[] AsArray()
        {
            return mValues.ToArray();
        }

        /// <summary>
        /// Frees the buffer. Values live in memory, so nothing has to be freed.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A record of typed values, usually kept in a dictionary.
    /// </summary>
    public class Xrecord : DBObject
    {
        private TypedValue[] mData;

        /// <summary>
        /// Gets a copy of the values, or sets them from a copy of the buffer.
        /// </summary>
        public ResultBuffer Data
        {
            get => mData == null ? null : new ResultBuffer(mData);
            set => mData = value?.AsArray();
        }
    }

    /// <summary>
    /// Objects filed under names, ignoring case. The dictionary owns its entries.
    /// </summary>
    public class DBDictionary : DBObject
    {
        private readonly Dictionary<string, DBObject> mEntries = new Dictionary<string, DBObject>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// True when an entry of that name exists and is not erased.
        /// </summary>
        public bool Contains(string entryName)
        {
            return mEntries.TryGetValue(entryName, out DBObject entry) && !entry.IsErased;
        }

        public ObjectId GetAt(string entryName)
        {
            if (!Contains(entryName))
            {
                throw new KeyNotFoundException("No entry named '" + entryName + "'.");
            }

            return mEntries[entryName].ObjectId;
        }

        /// <summary>
        /// Files the object under the name and adds it to the dictionary's database. An earlier entry of that name is
        /// erased; aborting the transaction brings it back.
        /// </summary>
        public ObjectId SetAt(string searchKey, DBObject newValue)
        {
            if (mEntries.TryGetValue(searchKey, out DBObject old))
            {
                old.Erase();
                Database.TransactionManager.RecordUndo(() => mEntries[searchKey] = old);
            }

            mEntries[searchKey] = newValue;
            return Database.AddObject(newValue, this);
        }

        internal override void Detach(DBObject child)
        {
            base.Detach(child);
            foreach (string key in mEntries.Where(e => e.Value == child).Select(e => e.Key).ToList())
            {
                mEntries.Remove(key);
            }
        }
    }
}
