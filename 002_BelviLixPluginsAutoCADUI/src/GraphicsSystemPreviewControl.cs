/*
 * Windows Forms surface that forwards paint, resize, mouse and wheel events to an attached
 * GraphicsSystemPreview, which renders into this control's window handle. Each handler calls the
 * base implementation first and then does nothing more until SetGSPreview has supplied a preview,
 * or while running in the designer. The mouse buttons are reduced to three booleans plus the
 * position, and move events also pass the client size. Disposing the control also disposes the
 * attached preview.
 */
using System;
using System.Windows.Forms;

namespace BelviLix.Plugins.AutoCAD.UI
{
    using BelviLix.Plugins.AutoCAD.Utils;

    public class GraphicsSystemPreviewControl : Control
    {
        /// <summary>
        /// Stays null until SetGSPreview is called, and every handler checks for that.
        /// </summary>
        private GraphicsSystemPreview graphicsPreview;

        public GraphicsSystemPreviewControl()
        {

        }

        /// <summary>
        /// Sets a GraphicsSystemPreview class used for Graphics rendering in the wpf-container
        /// </summary>
        /// <param name="graphicsPreview"></param>
        public void SetGSPreview(GraphicsSystemPreview graphicsPreview)
        {
            this.graphicsPreview = graphicsPreview;
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);

            // Validate that we're not within the design environment.
            // Keeps the designer happy in Visual Studio & Expression Blend
            if (!DesignModeUtils.IsDesignMode && graphicsPreview != null)
            {
                // Each Windows Forms repaint asks the preview to redraw.
                graphicsPreview.RefreshView();
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (!DesignModeUtils.IsDesignMode && graphicsPreview != null)
            {
                // Passes the outer Size, whereas mouse moves pass the client size.
                graphicsPreview.OnSizeChanged(this.Size);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (!DesignModeUtils.IsDesignMode && graphicsPreview != null)
            {
                // A single-button press sets exactly one flag; extra (X) buttons leave all three
                // false.
                bool left = e.Button == MouseButtons.Left;
                bool right = e.Button == MouseButtons.Right;
                bool middle = e.Button == MouseButtons.Middle;

                graphicsPreview.OnMouseDown(left, right, middle, e.Location);
                // Takes focus on click so that focus-routed input is sent to this control.
                this.Focus();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!DesignModeUtils.IsDesignMode && graphicsPreview != null)
            {
                bool left = e.Button == MouseButtons.Left;
                bool right = e.Button == MouseButtons.Right;
                bool middle = e.Button == MouseButtons.Middle;
                graphicsPreview.OnMouseUp(left, right, middle, e.Location);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!DesignModeUtils.IsDesignMode && graphicsPreview != null)
            {
                // During a drag, e.Button is the button being held; on a plain hover it is None,
                // so all three flags are false.
                bool left = e.Button == MouseButtons.Left;
                bool right = e.Button == MouseButtons.Right;
                bool middle = e.Button == MouseButtons.Middle;

                graphicsPreview.OnMouseMove(left, right, middle, e.Location, this.ClientRectangle.Size);
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!DesignModeUtils.IsDesignMode && graphicsPreview != null)
            {
                // e.Location is in client coordinates, so a wheel turn only zooms while the
                // pointer is over the control. e.Delta is signed, typically ±120 per notch.
                if (this.ClientRectangle.Contains(e.Location))
                {
                    graphicsPreview.OnMouseWheel(e.Delta);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the attached preview only on an explicit Dispose, not from the finalizer,
            // before the base control releases its handle.
            if (disposing && graphicsPreview != null)
            {
                graphicsPreview.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
