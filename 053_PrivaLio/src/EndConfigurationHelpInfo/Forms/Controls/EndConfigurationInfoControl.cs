/*
 * Base user control that grows or shrinks its own height when a picture inside it is shown or
 * hidden, and moves a given set of child controls down or up by the same amount.
 * ResizeByPictureStatus computes the offset once, applies it to its own height, then passes it to
 * ChangeHeightLocation for each listed control.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PrivaLio.EndConfigurationHelpInfo.Forms.Controls.HelpControls;

namespace PrivaLio.EndConfigurationHelpInfo.Forms.Controls
{
    public class EndConfigurationInfoControl : UserControl
    {
        private IContainer components;

        public EndConfigurationInfoControl()
        {
            InitializeComponent();
        }

        protected void ResizeByPictureStatus(Size pictureSize, PictureStatus status, List<Control> ControlsToChangeLocation)
        {
            // The offset includes a 5-pixel gap: a 100-pixel-tall picture gives +105 on Show and
            // -105 otherwise, so a hide reverses a prior show of the same picture exactly.
            int moveHeight = status == PictureStatus.Show ? pictureSize.Height + 5 : -1 * (pictureSize.Height + 5);
            Size = new Size(Size.Width, Size.Height + moveHeight);
            foreach (Control control in ControlsToChangeLocation)
            {
                ChangeHeightLocation(control, moveHeight);
            }
        }
        
        protected void ChangeHeightLocation(Control obj, int height)
        {
            Point oldLocation = obj.Location;
            obj.Location = new Point(oldLocation.X, oldLocation.Y + height);
        }
        
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
