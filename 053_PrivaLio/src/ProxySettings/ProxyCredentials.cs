/*
 * A dialog that lets the user edit proxy settings through an embedded ProxySettingsControl, with
 * an optional never-remind check box and a replaceable top text. A static _BLOCKED flag lets only
 * one instance built with settings be active at a time: the constructor that takes settings claims
 * the flag, and OK or Cancel releases it. The Settings property reads and writes the control's
 * settings directly, so the caller gets the edited values back after the dialog closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using PrivaLio.ProxySettings;
using PrivaLio;

namespace PrivaLio.ProxySettings {
    /// <summary>
    /// Summary description for PromptForProxyCredentials.
    /// </summary>

    public class ProxyCredentials : System.Windows.Forms.Form {

        /// <summary>
        /// Shared by all instances; it stays set while a dialog built with settings is open.
        /// </summary>
        static bool _BLOCKED = false;

        private System.ComponentModel.IContainer components = null;
        private ProxySettingsControl psc;
        private Button btnCancel;
        private Button btnOk;
        private Label Label_TopTextLabel;
        public CheckBox cbNeverRemind;

        #region STUFF - Set Reset
        public ProxyCredentials(ProxySettings settings) {
            InitializeComponent();


            if (!_BLOCKED) {
                _BLOCKED = true;
                Settings = settings;
            } else {
                // A second request made while one dialog is open gets Cancel and is closed without
                // taking the settings.
                DialogResult = DialogResult.Cancel;
                Close();
            }
        }

        /// <summary>
        /// This constructor neither checks nor claims the flag.
        /// </summary>
        public ProxyCredentials() {
            InitializeComponent();
        }

        private void btnOk_Click(Object s, System.EventArgs e) {

            // Releasing the flag lets the next settings constructor go ahead.
            _BLOCKED = false;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(Object s, System.EventArgs e) {
            _BLOCKED = false;
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void PromptForProxyCredentials_Load(Object s, System.EventArgs ev) {

        }

        #endregion

        public ProxySettings Settings {
            get {
                // Reads straight from the embedded control, so the values reflect the user's
                // edits.
                return psc.Settings;
            }
            set {
                psc.Settings = value;
            }
        }

        public bool IsShowRemind {
            set {
                cbNeverRemind.Visible = value;
            }
        }

        public bool IsCheckedRemind {
            get {
                return cbNeverRemind.Checked;
            }
            set {
                cbNeverRemind.Checked = value;
            }
        }

        public string TopTextLabel {
            set {
                Label_TopTextLabel.Text = value;
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        
        private void InitializeComponent() {
            PrivaLio.ProxySettings.ProxySettings proxySettings1 = new PrivaLio.ProxySettings.ProxySettings();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.Label_TopTextLabel = new System.Windows.Forms.Label();
            this.cbNeverRemind = new System.Windows.Forms.CheckBox();
            this.psc = new PrivaLio.ProxySettings.ProxySettingsControl();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(223, 175);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(142, 175);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 3;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // Label_TopTextLabel
            // 
            this.Label_TopTextLabel.Location = new System.Drawing.Point(9, 9);
            this.Label_TopTextLabel.Name = "Label_TopTextLabel";
            this.Label_TopTextLabel.Size = new System.Drawing.Size(286, 29);
            this.Label_TopTextLabel.TabIndex = 0;
            this.Label_TopTextLabel.Text = "Ellavan application requires “Login” and “Password” for access to the Internet vi" +
                "a special port (Proxy Server).";
            // 
            // cbNeverRemind
            // 
            this.cbNeverRemind.AutoSize = true;
            this.cbNeverRemind.Location = new System.Drawing.Point(12, 152);
            this.cbNeverRemind.Name = "cbNeverRemind";
            this.cbNeverRemind.Size = new System.Drawing.Size(132, 17);
            this.cbNeverRemind.TabIndex = 2;
            this.cbNeverRemind.Text = "Never remind me again";
            this.cbNeverRemind.UseVisualStyleBackColor = true;
            // 
            // psc
            // 
            this.psc.Location = new System.Drawing.Point(12, 41);
            this.psc.Name = "psc";
            proxySettings1.PrxyAddress = "";
            proxySettings1.PrxyPort = 80;
            proxySettings1.PrxyUseAuthorization = false;
            proxySettings1.PrxyUserCryptedPassword = "";
            proxySettings1.PrxyUserLogin = "";
            proxySettings1.PrxyUserPassword = "";
            this.psc.Settings = proxySettings1;
            this.psc.Size = new System.Drawing.Size(286, 101);
            this.psc.TabIndex = 1;
            // 
            // ProxyCredentials
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(310, 210);
            this.Controls.Add(this.cbNeverRemind);
            this.Controls.Add(this.Label_TopTextLabel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.psc);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProxyCredentials";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Please Enter Proxy Authorization Credentials";
            this.Load += new System.EventHandler(this.PromptForProxyCredentials_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

    }
}
