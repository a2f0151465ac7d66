/*
 * User control that paints a vertical gradient from white to its background color, draws a gray
 * one-pixel border, and is filled by a link label whose text comes from the control's resources.
 * Clicking the link starts a process whose target is read from a resource string.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using FSCRLib.Properties;
using Ellavan.Utils;
using FSCRLib;

namespace FSCRLib
{
    [ToolboxItem(false)]
    public class CustomToolTip : UserControl
	{
        public CustomToolTip()
		{
			InitializeComponent();
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			Rectangle rect;
            using (Brush brush = new System.Drawing.Drawing2D.LinearGradientBrush(ClientRectangle, Color.White, BackColor, System.Drawing.Drawing2D.LinearGradientMode.Vertical))
            {		    
                e.Graphics.FillRectangle(brush, ClientRectangle);		    
            }		    
            using (Pen pen = new Pen(Color.FromArgb(58 + 60, 58 + 60, 58 + 60)))
            {		    
                rect = ClientRectangle;		    
                // DrawRectangle covers Width+1 by Height+1 pixels, so shrinking the rectangle by
                // one keeps the right and bottom edges of the border inside the control.
                rect.Width -= 1;		    
                rect.Height -= 1;		    
                e.Graphics.DrawRectangle(pen, rect);		    
            }
		}
        void linkLabel1_LinkClicked(object l, LinkLabelLinkClickedEventArgs e)
        {
            // Any exception from Process.Start is discarded, so a click that fails to launch
            // leaves the control unchanged.
            try
            {
                Process.Start(TechnicalResources.HttpWwwEllavanComGo648297);
            }
            catch
            {
            }
        }
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();

			}
			base.Dispose(disposing);
		}
		void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(CustomToolTip));
			this.linkLabel1 = new LinkLabel();
			this.SuspendLayout();
			
			this.linkLabel1.BackColor = Color.Transparent;
			this.linkLabel1.Dock = DockStyle.Fill;
			this.linkLabel1.Font = new Font("Xireg", 8F);
			this.linkLabel1.LinkArea = new LinkArea(328, 32);
			this.linkLabel1.Location = new Point(0, 0);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new Size(430, 71);
			this.linkLabel1.TabIndex = 2;
			this.linkLabel1.TabStop = true;
			this.linkLabel1.Text = resources.GetString("linkLabel1.Text");
			this.linkLabel1.UseCompatibleTextRendering = true;
			this.linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabel1_LinkClicked);

			this.AutoScaleDimensions = new SizeF(7F, 14F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = Color.FromArgb(210, 217, 239);
			this.Controls.Add(this.linkLabel1);
			this.Font = new Font("Xireg", 9F);
			this.ForeColor = Color.FromArgb(58 + 18, 58 + 18, 58 + 18);
			this.Name = "CustomToolTip";
			this.Size = new Size(430, 71);
			this.ResumeLayout(false);
		}
		
		LinkLabel linkLabel1;
		System.ComponentModel.IContainer components;
	}
}
