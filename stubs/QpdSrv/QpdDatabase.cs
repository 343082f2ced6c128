// Stands in for the QPD product-database server: opens, creates, searches, copies and deletes product database files.
// File format (plain XML):
//   <QpdDatabase>
//     <Table Id="5724224">
//       <Record Id="..." Class="dSupplyType" ProductCode="..." Variant="0|1" Application="...">
//         <String Column="1507">text</String>
//         <Blob Column="1500">base64</Blob>
//       </Record>
//     </Table>
//   </QpdDatabase>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace QpdSrv
{
    /// <summary>
    /// An open QPD product database file: tables of records found by their string id.
    /// </summary>
    public class QpdDatabase
    {
        private static readonly string[] ClassNames =
        {
            "dSupplyType", "dExtractType", "dExhaustType", "dOutdoorType", "dOtherComponentType", "CoolingBeamType", "dFlowDamperType", "dFireDamperType",
        };

        private readonly XDocument mDocument;

        private bool mChanged;

        private QpdDatabase(string fileName, XDocument document)
        {
            this.FileName = fileName;
            this.mDocument = document;
        }

        /// <summary>
        /// Gets the database file name.
        /// </summary>
        public string FileName { get; }

        /// <summary>
        /// Opens an existing database file.
        /// </summary>
        public static QpdDatabase Open(string fileName)
        {
            return new QpdDatabase(fileName, XDocument.Load(fileName));
        }

        /// <summary>
        /// Creates an empty database file, replacing any file of that name.
        /// </summary>
        public static QpdDatabase Create(string fileName)
        {
            QpdDatabase database = new QpdDatabase(fileName, new XDocument(new XElement("QpdDatabase")));
            database.Commit();
            return database;
        }

        /// <summary>
        /// Deletes a database file.
        /// </summary>
        public static void Delete(string fileName)
        {
            File.Delete(fileName);
        }

        /// <summary>
        /// Gets the server's id of a product class, or -1 for an unknown class. Names are compared without case.
        /// </summary>
        public static int GetClassId(string className)
        {
            int index = Array.FindIndex(ClassNames, name => string.Equals(name, className, StringComparison.OrdinalIgnoreCase));
            return index < 0 ? -1 : index + 1;
        }

        /// <summary>
        /// Writes the changes to the file.
        /// </summary>
        public void Commit()
        {
            this.mDocument.Save(this.FileName);
            this.mChanged = false;
        }

        /// <summary>
        /// Closes the database, writing changes not yet written.
        /// </summary>
        public void Close()
        {
            if (this.mChanged)
            {
                this.Commit();
            }
        }

        /// <summary>
        /// Fetches a record of a table.
        /// </summary>
        /// <returns>The record, or null if there is none with that id.</returns>
        public QpdRecord Fetch(uint table, string id)
        {
            XElement record = this.Records().FirstOrDefault(r => (uint)r.Parent.Attribute("Id") == table && (string)r.Attribute("Id") == id);
            return record == null ? null : new QpdRecord(record);
        }

        /// <summary>
        /// Finds the first record of a class with a product code.
        /// </summary>
        /// <param name="className">Product class; compared without case.</param>
        /// <param name="productCode">Product code.</param>
        /// <param name="variant">True to look for a variant record, false for a product family record.</param>
        /// <param name="excludeApplication">Records of this application are skipped; empty skips none.</param>
        /// <returns>The record id, or null if not found.</returns>
        public string Find(string className, string productCode, bool variant, string excludeApplication)
        {
            return this.Records()
                .Select(r => new QpdRecord(r))
                .FirstOrDefault(r => string.Equals(r.ClassName, className, StringComparison.OrdinalIgnoreCase)
                    && r.ProductCode == productCode
                    && r.Variant == variant
                    && (string.IsNullOrEmpty(excludeApplication) || r.Application != excludeApplication))?.Id;
        }

        /// <summary>
        /// Adds a record to a table.
        /// </summary>
        public QpdRecord Add(uint table, string id, string className, string productCode, bool variant)
        {
            XElement record = new XElement(
                "Record",
                new XAttribute("Id", id),
                new XAttribute("Class", className ?? string.Empty),
                new XAttribute("ProductCode", productCode ?? string.Empty),
                new XAttribute("Variant", variant ? "1" : "0"));
            this.Table(table).Add(record);
            this.mChanged = true;
            return new QpdRecord(record);
        }

        /// <summary>
        /// Copies the records with the given ids, from every table of another database, replacing records with the same id.
        /// </summary>
        public void CopyRecords(QpdDatabase source, ICollection<string> ids)
        {
            foreach (XElement record in source.Records().Where(r => ids.Contains((string)r.Attribute("Id"))))
            {
                uint table = (uint)record.Parent.Attribute("Id");
                this.Records().Where(r => (uint)r.Parent.Attribute("Id") == table && (string)r.Attribute("Id") == (string)record.Attribute("Id")).Remove();
                this.Table(table).Add(new XElement(record));
            }

            this.mChanged = true;
        }

        private IEnumerable<XElement> Records()
        {
            return this.mDocument.Root.Elements("Table").Elements("Record");
        }

        private XElement Table(uint table)
        {
            XElement element = this.mDocument.Root.Elements("Table").FirstOrDefault(t => (uint)t.Attribute("Id") == table);
            if (element == null)
            {
                element = new XElement("Table", new XAttribute("Id", table));
                this.mDocument.Root.Add(element);
            }

            return element;
        }
    }
}
