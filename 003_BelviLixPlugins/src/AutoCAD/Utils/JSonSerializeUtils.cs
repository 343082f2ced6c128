using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace BelviLix.Plugins.AutoCAD.Utils
{
    /// <summary>
    /// Converts data contract objects to and from JSON text.
    /// </summary>
    public static class JSonSerializeUtils
    {
        /// <summary>
        /// Writes an object as JSON.
        /// </summary>
        /// <typeparam name="T">Data contract type.</typeparam>
        /// <param name="obj">Object to write.</param>
        /// <returns>JSON text.</returns>
        public static string SerializeObject<T>(T obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(stream, obj);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Reads an object from JSON.
        /// </summary>
        /// <typeparam name="T">Data contract type.</typeparam>
        /// <param name="json">JSON text.</param>
        /// <returns>The object.</returns>
        public static T DeserializeObject<T>(string json)
        {
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }
    }
}
