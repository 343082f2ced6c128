using System.IO;
using System.Xml.Serialization;

namespace BelviLix.Plugins.AutoCAD.Utils
{
    /// <summary>
    /// Converts objects to and from XML text with the XmlSerializer.
    /// </summary>
    public static class XmlSerializeUtils
    {
        /// <summary>
        /// Writes an object as XML. The object's own type is written, so a derived object keeps its kind.
        /// </summary>
        /// <typeparam name="T">Declared type.</typeparam>
        /// <param name="obj">Object to write.</param>
        /// <returns>XML text.</returns>
        public static string SerializeObject<T>(T obj)
        {
            XmlSerializer serializer = new XmlSerializer(obj == null ? typeof(T) : obj.GetType());
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, obj);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Reads an object from XML.
        /// </summary>
        /// <typeparam name="T">Type to read.</typeparam>
        /// <param name="xml">XML text.</param>
        /// <returns>The object.</returns>
        public static T DeserializeObject<T>(string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
