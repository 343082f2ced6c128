/*
 * Runs LineJigger through the editor's drag loop with queued sampled points. The line's end point
 * follows the samples, and a Cancel response ends the drag with status Cancel.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using BelviLix.Plugins.AutoCAD.Utils;
using Xunit;

namespace BelviLix.Plugins.Tests
{
    public class LineJiggerTests : AcadDocumentFixture
    {
        [Fact]
        public void TheLineEndFollowsTheSampledPoints()
        {
            var jigger = new LineJigger(new Line(new Point3d(1, 1, 0), new Point3d(1, 1, 0)));
            // The end point is expected to follow the first sample (4, 1, 0) and then the second
            // (4, 5, 0), and the drag is expected to return OK.
            Document.Editor.Responses.Enqueue(new object[] { new Point3d(4, 1, 0), new Point3d(4, 5, 0) });

            PromptResult result = Document.Editor.Drag(jigger);

            Assert.Equal(PromptStatus.OK, result.Status);
            Assert.Equal(new Point3d(4, 5, 0), jigger.LineEntity.EndPoint);
        }

        [Fact]
        public void AnUnchangedPointLeavesTheLineAndCancelEndsTheDrag()
        {
            var jigger = new LineJigger(new Line(new Point3d(1, 1, 0), new Point3d(7, 7, 0)));
            // Point3d.Origin is sampled first, and the end point must still be (7, 7, 0) when
            // Cancel follows.
            Document.Editor.Responses.Enqueue(new object[] { Point3d.Origin, PromptStatus.Cancel });

            PromptResult result = Document.Editor.Drag(jigger);

            Assert.Equal(PromptStatus.Cancel, result.Status);
            Assert.Equal(new Point3d(7, 7, 0), jigger.LineEntity.EndPoint);
        }
    }
}
