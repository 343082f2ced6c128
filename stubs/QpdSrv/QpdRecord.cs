// Stands in for the QPD product-database server: one record of a database table, with string and binary columns.
using System;
using System.Linq;
using System.Xml.Linq;

namespace QpdSrv
{
    /// <summary>
    /// A record of a QPD database table. Columns are found by their short id.
    /// </summary>
    public class QpdRecord
    {
        private readonly XElement mElement;

        internal QpdRecord(XElement element)
        {
            this.mElement = element;
        }

        /// <summary>
        /// Gets the record id.
        /// </summary>
        public string Id => (string)this.mElement.Attribute("Id");

        /// <summary>
        /// Gets the product class name.
        /// </summary>
        public string ClassName => (string)this.mElement.Attribute("Class");

        /// <summary>
        /// Gets the product code.
        /// </summary>
        public string ProductCode => (string)this.mElement.Attribute("ProductCode");

        /// <summary>
        /// Gets whether the record is a variant (true) or a product family (false).
        /// </summary>
        public bool Variant => (string)this.mElement.Attribute("Variant") == "1";

        /// <summary>
        /// Gets the application the record belongs to, or null.
        /// </summary>
        public string Application => (string)this.mElement.Attribute("Application");

        /// <summary>
        /// Gets a string column.
        /// </summary>
        /// <returns>The value, or null if the record has no such column.</returns>
        public string GetString(short column)
        {
            return (string)this.Column("String", column);
        }

        /// <summary>
        /// Sets a string column.
        /// </summary>
        public void SetString(short column, string value)
        {
            this.Column("String", column)?.Remove();
            this.mElement.Add(new XElement("String", new XAttribute("Column", column), value));
        }

        /// <summary>
        /// Gets a binary column.
        /// </summary>
        /// <returns>The data, or null if the record has no such column.</returns>
        public byte[] GetBlob(short column)
        {
            XElement blob = this.Column("Blob", column);
            return blob == null ? null : Convert.FromBase64String(blob.Value);
        }

        private XElement Column(string kind, short column)
        {
            return this.mElement.Elements(kind).FirstOrDefault(c => (short)(int)c.Attribute("Column") == column);
        }
    }
}
