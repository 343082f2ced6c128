/*
 * Drives GraphicsSystemPreviewControl through a subclass that exposes its protected mouse
 * handlers, then checks what reaches the preview's view. Resizing sets the device translation, and
 * the wheel zooms only inside the control's bounds. Dragging with the left or middle button pans
 * until the button is released. Disposing through the finalizer path leaves the view alive. The
 * constructor links the preview to the control's window handle before setting the size, so the
 * resize has a preview to pass on.
 */
using System.Drawing;
using System.Windows.Forms;
using Autodesk.AutoCAD.Geometry;
using BelviLix.Plugins.AutoCAD.UI;
using BelviLix.Plugins.AutoCAD.Utils;
using Xunit;

namespace BelviLix.Plugins.Tests
{
    public class GraphicsSystemPreviewControlTests : AcadDocumentFixture
    {
        private readonly PreviewControl control = new PreviewControl();
        private readonly GraphicsSystemPreview preview = new GraphicsSystemPreview();

        public GraphicsSystemPreviewControlTests()
        {
            // Init takes the control's native window handle, and SetGSPreview comes before the
            // Size change so that the resize reaches the preview.
            preview.Init(Document, control.Handle);
            control.SetGSPreview(preview);
            control.Size = new Size(400, 300);
        }

        [Fact]
        public void TheSizeReachesThePreviewsDevice()
        {
            Matrix3d toDevice = preview.mpView.WorldToDeviceMatrix;

            // The translation column of the world-to-device matrix is half the control size: 400 /
            // 2 = 200 and 300 / 2 = 150, compared to six decimals.
            Assert.Equal(200, toDevice[0, 3], 6);
            Assert.Equal(150, toDevice[1, 3], 6);
        }

        [Fact]
        public void TheWheelZoomsOnlyOverTheControl()
        {
            double scale = preview.mpView.WorldToDeviceMatrix[0, 0];

            // Point (500, 10) lies outside the 400-wide control, so this wheel step must leave the
            // scale unchanged.
            control.Raise(MouseButtons.None, new Point(500, 10), 120, (c, e) => c.Wheel(e));
            Assert.Equal(scale, preview.mpView.WorldToDeviceMatrix[0, 0], 6);

            control.Raise(MouseButtons.None, new Point(10, 10), 120, (c, e) => c.Wheel(e));
            // One notch up (delta 120) inside the control multiplies the scale by 1.5. One notch
            // down then halves it, so the result is 1.5 × 0.5 = 0.75 of the start.
            Assert.Equal(scale * 1.5, preview.mpView.WorldToDeviceMatrix[0, 0], 6);

            control.Raise(MouseButtons.None, new Point(10, 10), -120, (c, e) => c.Wheel(e));
            Assert.Equal(scale * 0.75, preview.mpView.WorldToDeviceMatrix[0, 0], 6);
        }

        [Theory]
        [InlineData(MouseButtons.Left)]
        [InlineData(MouseButtons.Middle)]
        public void DraggingMovesTheViewUntilTheButtonIsReleased(MouseButtons button)
        {
            Matrix3d before = preview.mpView.ViewingMatrix;

            // Moving from (200, 150) to (260, 170) with the button held pans the view. After the
            // button is released, a further move must leave the viewing matrix as it was when the
            // drag ended.
            control.Raise(button, new Point(200, 150), 0, (c, e) => c.Down(e));
            control.Raise(button, new Point(260, 170), 0, (c, e) => c.Move(e));
            Matrix3d dragged = preview.mpView.ViewingMatrix;
            control.Raise(button, new Point(260, 170), 0, (c, e) => c.Up(e));
            control.Raise(MouseButtons.None, new Point(100, 20), 0, (c, e) => c.Move(e));

            Assert.NotEqual(before.ToArray(), dragged.ToArray());
            Assert.Equal(dragged.ToArray(), preview.mpView.ViewingMatrix.ToArray());
        }

        [Fact]
        public void TheFinalizerLeavesThePreviewToItsOwner()
        {
            // Dispose(false) is the finalizer's path, and the preview's view must still exist
            // afterwards because the test still owns the preview.
            control.Finalizing();

            Assert.NotNull(preview.mpView);
        }

        /// <summary>
        /// Lets the tests raise the control's mouse events.
        /// </summary>
        private class PreviewControl : GraphicsSystemPreviewControl
        {
            public void Raise(MouseButtons button, Point location, int delta, System.Action<PreviewControl, MouseEventArgs> handler)
            {
                handler(this, new MouseEventArgs(button, 1, location.X, location.Y, delta));
            }

            public void Down(MouseEventArgs e) => OnMouseDown(e);

            public void Up(MouseEventArgs e) => OnMouseUp(e);

            public void Move(MouseEventArgs e) => OnMouseMove(e);

            public void Wheel(MouseEventArgs e) => OnMouseWheel(e);

            /// <summary>
            /// What the control's finalizer calls.
            /// </summary>
            public void Finalizing() => Dispose(false);
        }
    }
}
