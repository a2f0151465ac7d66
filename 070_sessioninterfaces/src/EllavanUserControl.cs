/*
 * A base panel control that every host builds on: a full-size background panel holds a
 * license-warning banner and a hidden image. AddInnerControl lays host content over that panel.
 * Each time a control is added, the panel is sent to the back so the added content stays in front.
 * The banner's visibility follows the shared LicenseEnforcementUserControl.Enforce flag.
 * LicenseClickSender registers this host's own sender for banner clicks.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace sessioninterfaces
{
    public class EllavanUserControl : UserControl
    {
        private System.ComponentModel.IContainer components;
        protected Panel panel;
        protected LicenseEnforcementUserControl license;
        protected PictureBox EllavanEMC;

        [Browsable(true), EditorBrowsable(EditorBrowsableState.Always), DefaultValue(false), Category("Appearance"), Description("Show license control")]
        public bool ShowLicense
        {
            get { return license.Enabled; }
            // Whatever value is assigned, the license control's Enabled setter makes it visible
            // only when LicenseEnforcementUserControl.Enforce is true.
            set { license.Enabled = value; }
        }

        [Browsable(true), EditorBrowsable(EditorBrowsableState.Never), Category("Appearance"), Description("License click sender")]
        public object LicenseClickSender
        {
            get { return LicenseEnforcementUserControl.ClickSender; }
            set
            {
                // A null assignment changes nothing. A non-null value both registers this host in
                // SnapinForms and replaces the shared ClickSender.
                if (value != null)
                {
                    LicenseEnforcementUserControl.SnapinForms[this] = value;
                    LicenseEnforcementUserControl.ClickSender = value;
                }
            }
        }

        public EllavanUserControl()
        {
            InitializeComponent();

            // InitializeComponent sets Enabled false, so this call re-applies the current Enforce
            // state.
            license.Enabled = true;
        }

        public void AddInnerControl(Control control)
        {
            Controls.Add(control);
            control.Location = new System.Drawing.Point(6, 22);
            control.Dock = DockStyle.None;
            // Left and right anchoring with the host's width makes the inner control stretch
            // horizontally when the host is resized.
            control.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            control.Width = Width;
        }

        private void OnControlAdded(object sender, ControlEventArgs e)
        {
            panel.SendToBack();
        }

        protected override void Dispose(bool disposing)
        {
            if ((disposing && (components != null)))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.panel = new Panel();
            this.license = new LicenseEnforcementUserControl();
            this.EllavanEMC = new PictureBox();
            this.panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.EllavanEMC)).BeginInit();
            this.SuspendLayout();
            this.panel.BackColor = System.Drawing.Color.Transparent;
            this.panel.Controls.Add(this.license);
            this.panel.Controls.Add(this.EllavanEMC);
            this.panel.Dock = DockStyle.Fill;
            this.panel.Location = new System.Drawing.Point(0, 0);
            this.panel.Name = ResourceLoader.ResolveString(520481867);
            this.panel.Size = new System.Drawing.Size(818, 683);
            this.panel.TabIndex = 107;
            this.license.AutoSize = true;
            this.license.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.license.BackColor = System.Drawing.Color.White;
            this.license.Enabled = false;
            this.license.Location = new System.Drawing.Point(209, 0);
            this.license.Name = ResourceLoader.ResolveString(520481887);
            this.license.Size = new System.Drawing.Size(424, 21);
            this.license.TabIndex = 108;
            this.license.Visible = false;
            this.EllavanEMC.Image = ImageResources.mc();
            this.EllavanEMC.Location = new System.Drawing.Point(0, 0);
            this.EllavanEMC.Name = ResourceLoader.ResolveString(520482209);
            this.EllavanEMC.Size = new System.Drawing.Size(818, 40);
            this.EllavanEMC.SizeMode = PictureBoxSizeMode.AutoSize;
            this.EllavanEMC.TabIndex = 107;
            this.EllavanEMC.TabStop = false;
            this.EllavanEMC.Visible = false;
            base.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            base.Controls.Add(this.panel);
            base.Name = ResourceLoader.ResolveString(520482224);
            base.Size = new System.Drawing.Size(818, 683);
            this.ControlAdded += new ControlEventHandler(this.OnControlAdded);
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.EllavanEMC)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
