// Stands in for the product 3D model (qmodel) reader: reads the connections of a model.
// Model format (plain UTF-8 text, one statement a line, '#' starts a comment, statements other than CONN are skipped):
//   CONN <id> <px> <py> <pz> <dx> <dy> <dz> <nx> <ny> <nz>
// that is the connection id, its position, its direction and its normal; numbers use '.' as decimal separator.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Qmodel
{
    /// <summary>
    /// A connection of a product model.
    /// </summary>
    public class QmodelConnection
    {
        /// <summary>
        /// Gets the connection id.
        /// </summary>
        public int Id { get; internal set; }

        /// <summary>
        /// Gets the position as x, y, z.
        /// </summary>
        public double[] Position { get; internal set; }

        /// <summary>
        /// Gets the direction as x, y, z.
        /// </summary>
        public double[] Direction { get; internal set; }

        /// <summary>
        /// Gets the normal as x, y, z.
        /// </summary>
        public double[] Normal { get; internal set; }
    }

    /// <summary>
    /// Reads product models.
    /// </summary>
    public static class QmodelReader
    {
        /// <summary>
        /// Reads the connections of a model from the start of a stream, in the order the model lists them.
        /// The stream is left open.
        /// </summary>
        public static List<QmodelConnection> ReadConnections(Stream model)
        {
            List<QmodelConnection> connections = new List<QmodelConnection>();
            model.Position = 0;
            using (StreamReader reader = new StreamReader(model, Encoding.UTF8, true, 1024, true))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] items = line.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (items.Length == 11 && items[0] == "CONN")
                    {
                        double[] v = items.Skip(2).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                        connections.Add(new QmodelConnection
                        {
                            Id = int.Parse(items[1], CultureInfo.InvariantCulture),
                            Position = new[] { v[0], v[1], v[2] },
                            Direction = new[] { v[3], v[4], v[5] },
                            Normal = new[] { v[6], v[7], v[8] },
                        });
                    }
                }
            }

            return connections;
        }
    }
}
