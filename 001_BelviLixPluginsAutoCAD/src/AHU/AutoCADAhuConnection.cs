using System.Runtime.Serialization;
using System.Windows.Media.Media3D;
using BelviLix.Plugins.AutoCAD.Utils;
using BelviLix.Plugins.Models.AHU;

namespace BelviLix.Plugins.AutoCAD.AHU
{
    /// <summary>
    /// An AHU connection placed in an AutoCAD drawing. It keeps the connection's position, direction
    /// and normal in the unit's model space and computes their WCS values from the unit's placement.
    /// </summary>
    [DataContract]
    public class AutoCADAhuConnection : AhuConnection
    {
        [DataMember]
        private Point3D? mModelPosition;

        [DataMember]
        private Vector3D? mModelDirection;

        [DataMember]
        private Vector3D? mModelNormal;

        /// <summary>
        /// ACAD handle of the connection stub created for this connection.
        /// This property is serialized.
        /// </summary>
        [DataMember]
        public string Handle { get; set; }

        /// <summary>
        /// AutoCADAhuConnection constructor.
        /// </summary>
        public AutoCADAhuConnection() : base()
        {
        }

        /// <summary>
        /// AutoCADAhuConnection constructor.
        /// </summary>
        /// <param name="id">Connection id</param>
        /// <param name="system_type">System type, e.g. "supply"</param>
        /// <param name="dim1">Width or diameter</param>
        /// <param name="dim2">Height, 0 for a circular connection</param>
        /// <param name="pos_mp">Position in the unit's model space</param>
        /// <param name="dir_mp">Direction in the unit's model space</param>
        /// <param name="nor_mp">Normal in the unit's model space</param>
        /// <param name="connection_type">"duct" or "pipe"</param>
        public AutoCADAhuConnection(string id, string system_type, double dim1, double dim2, Point3D pos_mp, Vector3D dir_mp, Vector3D nor_mp, string connection_type)
            : base(id, system_type, dim1, dim2, pos_mp, dir_mp, nor_mp, connection_type)
        {
            mModelPosition = pos_mp;
            mModelDirection = dir_mp;
            mModelNormal = nor_mp;
        }

        /// <summary>
        /// Sets Position, Direction and Normal to the WCS values of the connection for the unit
        /// placed by the given transformation. The model-space values are kept, so repeated calls
        /// do not accumulate.
        /// </summary>
        /// <param name="transform">The unit's transformation matrix (model space to WCS)</param>
        /// <param name="convertUCS">If true, the result is also converted by the current UCS</param>
        public void UpdateWCS(Matrix3D transform, bool convertUCS)
        {
            if (mModelPosition == null)
            {
                mModelPosition = Position;
                mModelDirection = Direction;
                mModelNormal = Normal;
            }

            Point3D position = transform.Transform(mModelPosition.Value);
            Vector3D direction = transform.Transform(mModelDirection.Value);
            Vector3D normal = transform.Transform(mModelNormal.Value);

            if (convertUCS)
            {
                position = ACADUtils.TransformByUCSNoInverse(position);
                direction = ACADUtils.TransformByUCS(direction);
                normal = ACADUtils.TransformByUCS(normal);
            }

            Position = position;
            Direction = direction;
            Normal = normal;
        }
    }
}
