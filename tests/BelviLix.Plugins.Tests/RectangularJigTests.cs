/*
 * Checks RectangularJig. With first corner (1, 1, 0), the sampled point (4, 3, 0) becomes the
 * opposite corner at index 2, and a None response, as Enter gives, ends the drag with status
 * Cancel.
 */
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using BelviLix.Plugins.AutoCAD.Utils;
using Xunit;

namespace BelviLix.Plugins.Tests
{
    public class RectangularJigTests : AcadDocumentFixture
    {
        [Fact]
        public void TheRectangleFollowsThePickAndEnterCancelsTheJig()
        {
            var jig = new RectangularJig(new Point3d(1, 1, 0), "Corner:");
            Document.Editor.Responses.Enqueue(new object[] { new Point3d(4, 3, 0), PromptStatus.None });

            PromptResult result = Document.Editor.Drag(jig);

            Assert.Equal(PromptStatus.Cancel, result.Status);
            Assert.Equal(new Point3d(4, 3, 0), jig.Corners[2]);
        }
    }
}
