/*
 * Keeps an ordered list of AutoCAD handle strings, read from and written back to a space-separated
 * string. Insertions through Add reject duplicates and any value that IsRealAcadHandle refuses.
 * The constructor, the list merge and the string output all use that same rule. The indexer setter
 * and GetHandlesList write to the backing list directly and skip it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BelviLix.Plugins.AutoCAD.Utils
{
    public class AcadHandlesList : IEnumerable<string>
    {
        List<string> mHandles = new List<string>();

        /// <summary>
        /// Returns the backing list itself rather than a copy, so changes made through it skip
        /// Add's checks.
        /// </summary>
        public IList<string> GetHandlesList()
        {
            return mHandles;
        }
        public AcadHandlesList()
        {
        }
        /// <summary>
        /// Splitting on single spaces turns runs of spaces into empty entries, which Add drops: "1A
        /// 2B 0" keeps only 1A and 2B.
        /// </summary>
        public AcadHandlesList(string partHandles)
        {
            List<string> handles_list = new List<string>();
            handles_list.AddRange(partHandles.Split(' ').ToList());
            foreach (string handle in handles_list)
            {
                if (IsRealAcadHandle(handle))
                {
                    Add(handle);
                }
            }
        }
        /// <summary>
        /// Filters again because the indexer setter can store values that Add would reject; the
        /// example above comes back as "1A 2B".
        /// </summary>
        public string GetAcadHandlesString()
        {
            StringBuilder builder = new StringBuilder();
            foreach (string handle in mHandles)
            {
                if (IsRealAcadHandle(handle))
                {
                    if (builder.Length > 0)
                        builder.Append(' ');
                    builder.Append(handle);
                }
            }
            return builder.ToString();
        }
        public int Count
        {
            get
            {
                return mHandles.Count;
            }
        }
        public string this[int index]
        {
            get
            {
                return mHandles[index];
            }
            set
            {
                mHandles[index] = value;
            }
        }
        public bool Contains(string handle_str)
        {
            return mHandles.Exists(h => h == handle_str);
        }
        public bool Add(string handle_str)
        {
            if (IsRealAcadHandle(handle_str) && !Contains(handle_str))
            {
                mHandles.Add(handle_str);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns true when at least one handle from the other list was new, found by comparing
        /// the count before and after.
        /// </summary>
        public bool Add(AcadHandlesList handles_list)
        {
            int handles_count = Count;
            foreach (string handle in handles_list.mHandles)
            {
                Add(handle);
            }
            return Count > handles_count;
        }
        public bool Remove(string handle)
        {
            return mHandles.Remove(handle);
        }
        /// <summary>
        /// A handle is rejected when it is null, empty, "0" or a single space; other whitespace
        /// strings pass.
        /// </summary>
        public static bool IsRealAcadHandle(string handle_str)
        {
            return !String.IsNullOrEmpty(handle_str) && handle_str != "0" && handle_str != " ";
        }

        public IEnumerator<string> GetEnumerator()
        {
            return mHandles.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
