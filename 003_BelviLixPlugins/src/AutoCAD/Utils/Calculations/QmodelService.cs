using Qmodel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media.Media3D;

namespace BelviLix.Plugins.AutoCAD.Utils.Calculations
{
    /// <summary>
    /// A connection port of a product model.
    /// </summary>
    public class ConnectionPort
    {
        /// <summary>
        /// Gets or sets the connection id of the model, e.g. 101-199 for supply connections.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the position in the model's coordinates.
        /// </summary>
        public Point3D Position { get; set; }

        /// <summary>
        /// Gets or sets the direction.
        /// </summary>
        public Vector3D Direction { get; set; }

        /// <summary>
        /// Gets or sets the normal.
        /// </summary>
        public Vector3D Normal { get; set; }
    }

    /// <summary>
    /// Reads the connection ports of a product's qmodel.
    /// </summary>
    public class QmodelService
    {
        private readonly List<QmodelConnection> mConnections;

        private readonly string mQmodelParams;

        /// <summary>
        /// Initializes a new instance of the <see cref="QmodelService"/> class.
        /// </summary>
        /// <param name="qmodelStream">Stream holding the qmodel.</param>
        /// <param name="qmodelParams">Model parameters from the product database, separated by spaces, commas or semicolons:
        /// name=value items (e.g. CollarLength=50), which are not about connections, and the 0-based indexes of the model
        /// connections the product uses. Without indexes all connections are used.</param>
        public QmodelService(ref MemoryStream qmodelStream, string qmodelParams)
        {
            this.mConnections = QmodelReader.ReadConnections(qmodelStream);
            this.mQmodelParams = qmodelParams;
        }

        /// <summary>
        /// Gets the connection ports the model parameters select, in their order.
        /// </summary>
        /// <returns>Connection ports.</returns>
        public IEnumerable<ConnectionPort> GetConnectionPorts()
        {
            string[] indexes = (this.mQmodelParams ?? string.Empty)
                .Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(item => !item.Contains('='))
                .ToArray();
            IEnumerable<QmodelConnection> connections = indexes.Length == 0
                ? this.mConnections
                : indexes.Select(index => this.mConnections[int.Parse(index, CultureInfo.InvariantCulture)]);

            return connections.Select(c => new ConnectionPort
            {
                ID = c.Id,
                Position = new Point3D(c.Position[0], c.Position[1], c.Position[2]),
                Direction = new Vector3D(c.Direction[0], c.Direction[1], c.Direction[2]),
                Normal = new Vector3D(c.Normal[0], c.Normal[1], c.Normal[2]),
            }).ToList();
        }
    }
}
