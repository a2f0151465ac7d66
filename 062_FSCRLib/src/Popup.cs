/*
 * Shows any control as a drop-down popup. The control is wrapped in a ToolStripControlHost with no
 * padding or margin and fixed at its current size. The popup opens below a given area of an anchor
 * control and is shifted or flipped to stay inside that screen's working area. Disposing the
 * hosted control also disposes the popup.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing;

namespace FSCRLib
{
    [ToolboxItem(false)]
    public class Popup : ToolStripDropDown
    {
        private ToolStripControlHost host;
        private Control content;
        private IContainer components;

        public Popup(Control content)
        {
            if (content == null)
                throw new ArgumentNullException("content");
            this.content = content;
            InitializeComponent();

            this.host = new ToolStripControlHost(content);

            host.Padding = host.Margin = Padding.Empty;
            this.Margin = this.Padding = Padding.Empty;

            // The popup takes over the content's own minimum and maximum sizes. The content is
            // then pinned to its current size so the host cannot stretch or shrink it.
            this.MinimumSize = content.MinimumSize;
            content.MinimumSize = content.Size;
            this.MaximumSize = content.MaximumSize;
            content.MaximumSize = content.Size;

            this.Items.Add(host);

            // Content is cleared before the popup disposes itself, so the field no longer refers
            // to a disposed control.
            content.Disposed += delegate { content = null; this.Dispose(true); };
        }
        public Control Content
        {
            get { return content; }
        }
        public void Show(Control control)
        {
            if (control == null)
                throw new ArgumentNullException("control");
            Show(control, control.ClientRectangle);
        }
        public void Show(Control control, Rectangle area)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            // Starts at the bottom-left corner of the area, in screen coordinates, so the popup
            // opens just below it.
            Point location = control.PointToScreen(new Point(area.Left, area.Top + area.Height));

            Rectangle screen = Screen.FromControl(control).WorkingArea;

            // Example: on a screen starting at 0 and 1920 wide, a popup 300 wide at X 1800 is
            // moved to 1620 so its right edge fits.
            if (location.X + this.Size.Width > screen.Left + screen.Width)
                location.X = screen.Left + screen.Width - this.Size.Width;
            // If the popup would run past the bottom, it moves up by its own height plus the area
            // height and opens above the area.
            if (location.Y + this.Size.Height > screen.Top + screen.Height)
                location.Y -= this.Size.Height + area.Height;

            // base.Show expects a point relative to the control, so the adjusted screen point is
            // converted back.
            location = control.PointToClient(location);

            base.Show(control, location, ToolStripDropDownDirection.BelowRight);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new global::System.ComponentModel.Container();
        }
        #endregion
    }
}
