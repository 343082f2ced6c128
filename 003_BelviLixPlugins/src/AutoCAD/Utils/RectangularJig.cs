using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;

namespace BelviLix.Plugins.AutoCAD.Utils
{
    /// <summary>
    /// Drags a rectangle in the current UCS from a fixed corner to the cursor.
    /// </summary>
    public class RectangularJig : DrawJig
    {
        private readonly Point3d basePoint;
        private readonly string prompt;
        private Point3d otherCorner;

        /// <summary>
        /// Creates the jig.
        /// </summary>
        /// <param name="basePoint">The first corner, in UCS.</param>
        /// <param name="prompt">The prompt for the other corner.</param>
        public RectangularJig(Point3d basePoint, string prompt)
        {
            this.basePoint = basePoint;
            this.otherCorner = basePoint;
            this.prompt = prompt;
            this.UCS = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem;
            this.Corners = new List<Point3d>();
        }

        /// <summary>
        /// Gets the four corners of the rectangle, in UCS.
        /// </summary>
        public List<Point3d> Corners { get; }

        /// <summary>
        /// Gets the UCS the rectangle lies in.
        /// </summary>
        public Matrix3d UCS { get; }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions options = new JigPromptPointOptions(this.prompt);
            options.BasePoint = this.basePoint.TransformBy(this.UCS);
            options.UseBasePoint = true;
            PromptPointResult result = prompts.AcquirePoint(options);
            if (result.Status != PromptStatus.OK)
            {
                return SamplerStatus.Cancel;
            }

            Point3d corner = result.Value.TransformBy(this.UCS.Inverse());
            if (corner.IsEqualTo(this.otherCorner))
            {
                return SamplerStatus.NoChange;
            }

            this.otherCorner = corner;
            this.Corners.Clear();
            this.Corners.Add(this.basePoint);
            this.Corners.Add(new Point3d(corner.X, this.basePoint.Y, this.basePoint.Z));
            this.Corners.Add(new Point3d(corner.X, corner.Y, this.basePoint.Z));
            this.Corners.Add(new Point3d(this.basePoint.X, corner.Y, this.basePoint.Z));
            return SamplerStatus.OK;
        }

        protected override bool WorldDraw(WorldDraw draw)
        {
            Polyline rectangle = new Polyline();
            for (int i = 0; i < this.Corners.Count; i++)
            {
                rectangle.AddVertexAt(i, new Point2d(this.Corners[i].X, this.Corners[i].Y), 0.0, 0.0, 0.0);
            }

            rectangle.Closed = true;
            rectangle.TransformBy(this.UCS);
            draw.Geometry.Draw(rectangle);
            return true;
        }
    }
}
