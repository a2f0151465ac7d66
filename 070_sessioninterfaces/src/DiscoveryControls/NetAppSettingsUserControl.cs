/*
 * A WinForms panel that edits a NetAppFileServerSource in place: its connection type, its audit
 * log share path, and whether it uses the default or a custom service account. The constructor
 * fills the connection-type combo box. Callers then call Initialize, which stores the default
 * account credentials before applying the source, because the Source setter and the radio handlers
 * copy those credentials into it. Every text, combo and radio handler writes straight into the
 * held ssource object, so Source returns the same object the user has been editing. ValidateSource
 * checks the share path against the server name, and the test button opens a verification dialog
 * for the current source.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using sessioninterfaces.ComputerCollectionTypes;
using sessioninterfaces.Properties;

namespace sessioninterfaces.DiscoveryControls
{
    public class NetAppSettingsUserControl : UserControl, ISharedObjectSourceUserControl
    {
        private string serviceAccountName;
        private string servicePassword;
        private string errorMessageCaption;
        private INetAppVerifier verifier;
        private IContainer components;
        private Label tlblConnectionTestHint;
        private Label tlblCurrentSvcAcc;
        private Button btnConnectionTest;
        private TextBox txtboxFileSharePath;
        private Label tlblCustomSvcPassword;
        private TextBox txtboxSvcAccPassword;
        private Label tlblSvcAccount;
        private Label tlblAuditSettings;
        private TextBox txtboxSvcAccLogon;
        private Label tlblConType;
        private ComboBox cmblConType;
        private Label tlblConnectionSettings;
        private Panel pnlAuditSettings;
        private RadioButton rbManualAuditSettings;
        private RadioButton rbAutorizeAuditSettings;
        private Panel pnlServiceAccount;
        private Label tlblDefaultSvcAccHint;
        private RadioButton rbCustomSvcAcc;
        private RadioButton rbDefaultSvcAcc;
        /// <summary>
        /// Starts as a fresh source because handlers can write into it before any Source is
        /// assigned. For example, binding the combo box in the constructor raises
        /// SelectedIndexChanged, which sets ConType.
        /// </summary>
        private NetAppFileServerSource ssource = new NetAppFileServerSource();

        /// <summary>
        /// Constructor.
        /// </summary>
        public NetAppSettingsUserControl() : base()
        {           
            InitializeComponent();
            ErrorMessageCaption = ImageResources.Error;

            // DisplayMember and ValueMember are set before DataSource. When binding selects the
            // first item, SelectedValue then already yields that item's value, which
            // cmblConType_SelectedIndexChanged casts to ConnectionType.
            cmblConType.DisplayMember = CBK.ValueLabel;
            cmblConType.ValueMember = CBK.Value;
            cmblConType.DataSource = new List<ConnectionItem>() {
                    new ConnectionItem(NetAppFileServerSource.ConnectionType.Auto, sessioninterfaces.Properties.DiscoveryRes.NetAppAutoMode),
                    new ConnectionItem(NetAppFileServerSource.ConnectionType.Https, sessioninterfaces.Properties.DiscoveryRes.NetAppHttpsMode),
                    new ConnectionItem(NetAppFileServerSource.ConnectionType.Http, sessioninterfaces.Properties.DiscoveryRes.NetAppHttpMode)
            };
        }

        public string ErrorMessageCaption { get => this.errorMessageCaption; set => this.errorMessageCaption = value; }

        /// <summary>
        /// Initialize each component.
        /// </summary>
        public void Initialize(NetAppFileServerSource src, INetAppVerifier inav,
                               string userName, string password)
        {
            // Stores the verifier and delegates. The three-argument overload leaves verifier as it
            // was, and that value is what the connection test passes to VerifyNetAppForm.
            verifier = inav;
            Initialize(src, userName, password);
        }

        /// <summary>
        /// Initialize each component 
        /// </summary>
        public void Initialize(NetAppFileServerSource src, string userName, string password)
        {
            // These must be stored before Source is set. ChangeServiceAccountControlsState copies
            // them into the source whenever the default account is selected.
            serviceAccountName = userName;
            servicePassword = password;
            InitializeRadioButtons();                        

            if (src != null)
            {
                // Selected before Source is assigned, and the setter selects it again. With a null
                // src the current ssource is kept, and selecting Auto writes Auto into its ConType
                // through the combo handler.
                cmblConType.SelectedValue = src.ConType;
                Source = src;
            }
            else
            {
                cmblConType.SelectedValue = NetAppFileServerSource.ConnectionType.Auto;
            }
        }

        /// <summary>
        /// Source information of the NetApp.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SharedObjectSource Source
        {
            get => ssource;
            set
            {
                if (value is NetAppFileServerSource)
                {
                    ssource = (NetAppFileServerSource)value;

                    // An empty ShareLogPath means the automatic audit setting. In that case the
                    // text box shows DefaultSharedAuditPath formatted with the server name instead
                    // of a stored path.
                    bool rbAutorizeTemp = string.IsNullOrEmpty(ssource.ShareLogPath);

                    txtboxFileSharePath.Text = rbAutorizeTemp ?
                        string.Format(sessioninterfaces.Properties.DiscoveryRes.DefaultSharedAuditPath, ssource.ServerName) :
                        ssource.ShareLogPath;

                    // Setting the text box above raises TextChanged, which copied the displayed
                    // default path into ShareLogPath. The explicit FileSharePathClick call resets
                    // it to empty in automatic mode, because CheckedChanged fires only when the
                    // radio state actually changes.
                    if (rbAutorizeTemp)
                        rbAutorizeAuditSettings.Checked = true;
                    else
                        rbManualAuditSettings.Checked = true;

                    FileSharePathClick(rbAutorizeTemp);
                    cmblConType.SelectedValue = ssource.ConType;

                    if (ssource.UseCustomCredentials)
                    {
                        // An empty stored password leaves the password box as it was. The box
                        // keeps whatever text it already held.
                        txtboxSvcAccLogon.Text = ssource.Login;
                        if (!string.IsNullOrEmpty(ssource.Password))
                            txtboxSvcAccPassword.Text = ssource.Password;
                        rbCustomSvcAcc.Checked = true;
                    }
                    else
                    {
                        rbDefaultSvcAcc.Checked = true;
                    }

                    // Called explicitly for the same reason as FileSharePathClick: if the radio
                    // choice did not change, no CheckedChanged event syncs the controls and
                    // credentials.
                    ChangeServiceAccountControlsState(!ssource.UseCustomCredentials);
                }
                else if (value != null)
                {
                    // Only a non-null value of another source type is rejected. Null is ignored
                    // and the current source is kept.
                    throw new ArgumentException(sessioninterfaces.Properties.DiscoveryRes.ErrorNAF);
                }
            }
        }

        /// <summary>
        /// Validates the audit log share path.
        /// </summary>
        public bool ValidateSource()
        {
            // A non-empty path must begin with \\ServerName\, compared case-insensitively. With
            // server "fs01", the path "\\FS01\audit" passes, "\\other\audit" shows the stop
            // message and returns false, and an empty path passes as the automatic setting.
            if (!ssource.ShareLogPath.Equals(string.Empty) &&
                !ssource.ShareLogPath.StartsWith(string.Format(@"\\{0}\", ssource.ServerName), StringComparison.CurrentCultureIgnoreCase))
            {
                MessageBox.Show(
                this, sessioninterfaces.Properties.DiscoveryRes.InvalidUncPath,
                ErrorMessageCaption, MessageBoxButtons.OK, MessageBoxIcon.Stop);

                return false;
            }

            return true;
        }

        private void InitializeRadioButtons()
        {
            // The default-account radio label shows the account name stored by Initialize, so it
            // is correct only after Initialize has run.
            rbDefaultSvcAcc.Text = string.Format(sessioninterfaces.Properties.DiscoveryRes.DefaultAccount, serviceAccountName);
        }

        private void rbAutorizeAuditSettings_CheckedChanged(object sender, EventArgs e)
        {
            FileSharePathClick(rbAutorizeAuditSettings.Checked);
        }

        private void FileSharePathClick(bool flag)
        {
            // true means automatic: the box is disabled and the path cleared. false means manual:
            // the box is enabled and its current text becomes the path.
            txtboxFileSharePath.Enabled = !flag;

            if (flag)
            {
                ssource.ShareLogPath = string.Empty;
            }
            else
            {
                ssource.ShareLogPath = txtboxFileSharePath.Text;
            }
        }

        private void txtboxFileSharePath_TextChanged(object sender, EventArgs e)
        {
            ssource.ShareLogPath = txtboxFileSharePath.Text;
        }

        /// <summary>
        /// opens NetApp verification window
        /// </summary>
        private void btnConnectionTest_Click(object sender, EventArgs e)
        {            
            // The dialog receives the live source plus the default account credentials, even when
            // custom credentials are selected.
            VerifyNetAppForm frm = new VerifyNetAppForm(
                ssource,
                verifier,
                new NetAppDataProcessingAccount { UserName = serviceAccountName, Password =servicePassword});
            frm.ShowDialog(this);
        }

        private void txtboxSvcAccLogon_TextChanged(object sender, EventArgs e)
        {
            ssource.Login = txtboxSvcAccLogon.Text;
        }

        private void txtboxSvcAccPassword_TextChanged(object sender, EventArgs e)
        {
            ssource.Password = txtboxSvcAccPassword.Text;
        }

        private void cmblConType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Also fires while DataSource binds in the constructor. This relies on ValueMember
            // being set first so that SelectedValue is a ConnectionType.
            ssource.ConType = (NetAppFileServerSource.ConnectionType) cmblConType.SelectedValue;
        }

        private void rbDefaultSvcAcc_CheckedChanged(object sender, EventArgs e)
        {
            ChangeServiceAccountControlsState(rbDefaultSvcAcc.Checked);
        }

        /// <summary>
        /// Disables or enables the controls responsible for service account settings
        /// </summary>
        /// <param name="state">
        /// The boolean indicating whether the pre-specified account is used (true)
        /// or custom settings are chosen (false)
        /// </param>
        private void ChangeServiceAccountControlsState(bool state)
        {
            // The login and password controls are usable only when the custom account is chosen.
            tlblCurrentSvcAcc.Enabled = !state;
            txtboxSvcAccLogon.Enabled = !state;
            tlblCustomSvcPassword.Enabled = !state;
            txtboxSvcAccPassword.Enabled = !state;

            // Default mode overwrites Login and Password with the stored account. Custom mode
            // takes the current text box contents, so switching back to custom restores whatever
            // the boxes still hold.
            if (state)
            {
                ssource.UseCustomCredentials = false;
                ssource.Login = serviceAccountName;
                ssource.Password = servicePassword;
            }
            else
            {
                ssource.UseCustomCredentials = true;
                ssource.Login = txtboxSvcAccLogon.Text;
                ssource.Password = txtboxSvcAccPassword.Text;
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

        /// <summary>
        /// Builds the layout; control names and texts come from ResourceLoader.ResolveString. Both
        /// radios get Checked = true before their CheckedChanged handlers are attached, so no
        /// handler fires while the layout is being built.
        /// </summary>
        private void InitializeComponent()
        {
            this.tlblConnectionTestHint = new System.Windows.Forms.Label();
            this.tlblCurrentSvcAcc = new System.Windows.Forms.Label();
            this.btnConnectionTest = new System.Windows.Forms.Button();
            this.txtboxFileSharePath = new System.Windows.Forms.TextBox();
            this.tlblCustomSvcPassword = new System.Windows.Forms.Label();
            this.txtboxSvcAccPassword = new System.Windows.Forms.TextBox();
            this.tlblSvcAccount = new System.Windows.Forms.Label();
            this.tlblAuditSettings = new System.Windows.Forms.Label();
            this.txtboxSvcAccLogon = new System.Windows.Forms.TextBox();
            this.tlblConType = new System.Windows.Forms.Label();
            this.cmblConType = new System.Windows.Forms.ComboBox();
            this.tlblConnectionSettings = new System.Windows.Forms.Label();
            this.pnlAuditSettings = new System.Windows.Forms.Panel();
            this.rbManualAuditSettings = new System.Windows.Forms.RadioButton();
            this.rbAutorizeAuditSettings = new System.Windows.Forms.RadioButton();
            this.pnlServiceAccount = new System.Windows.Forms.Panel();
            this.tlblDefaultSvcAccHint = new System.Windows.Forms.Label();
            this.rbCustomSvcAcc = new System.Windows.Forms.RadioButton();
            this.rbDefaultSvcAcc = new System.Windows.Forms.RadioButton();
            this.pnlAuditSettings.SuspendLayout();
            this.pnlServiceAccount.SuspendLayout();
            this.SuspendLayout();
            // 
            // tlblConnectionTestHint
            // 
            this.tlblConnectionTestHint.AutoSize = true;
            this.tlblConnectionTestHint.Location = new System.Drawing.Point(0, 325);
            this.tlblConnectionTestHint.Name = ResourceLoader.ResolveString(520478455);
            this.tlblConnectionTestHint.Size = new System.Drawing.Size(227, 13);
            this.tlblConnectionTestHint.TabIndex = 13;
            this.tlblConnectionTestHint.Text = ResourceLoader.ResolveString(520478260);
            // 
            // tlblCurrentSvcAcc
            // 
            this.tlblCurrentSvcAcc.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.tlblCurrentSvcAcc.AutoSize = true;
            this.tlblCurrentSvcAcc.Location = new System.Drawing.Point(19, 84);
            this.tlblCurrentSvcAcc.Name = ResourceLoader.ResolveString(520478317);
            this.tlblCurrentSvcAcc.Size = new System.Drawing.Size(61, 13);
            this.tlblCurrentSvcAcc.TabIndex = 3;
            this.tlblCurrentSvcAcc.Text = ResourceLoader.ResolveString(520478329);
            // 
            // btnConnectionTest
            // 
            this.btnConnectionTest.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnConnectionTest.Location = new System.Drawing.Point(362, 318);
            this.btnConnectionTest.Name = ResourceLoader.ResolveString(520478362);
            this.btnConnectionTest.Size = new System.Drawing.Size(75, 23);
            this.btnConnectionTest.TabIndex = 40;
            this.btnConnectionTest.Text = ResourceLoader.ResolveString(520478295);
            this.btnConnectionTest.UseVisualStyleBackColor = true;
            this.btnConnectionTest.Click += new System.EventHandler(this.btnConnectionTest_Click);
            // 
            // txtboxFileSharePath
            // 
            this.txtboxFileSharePath.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.txtboxFileSharePath.Location = new System.Drawing.Point(110, 25);
            this.txtboxFileSharePath.Name = ResourceLoader.ResolveString(520478298);
            this.txtboxFileSharePath.Size = new System.Drawing.Size(309, 20);
            this.txtboxFileSharePath.TabIndex = 31;
            this.txtboxFileSharePath.TextChanged += new System.EventHandler(this.txtboxFileSharePath_TextChanged);
            // 
            // tlblCustomSvcPassword
            // 
            this.tlblCustomSvcPassword.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.tlblCustomSvcPassword.AutoSize = true;
            this.tlblCustomSvcPassword.Location = new System.Drawing.Point(19, 108);
            this.tlblCustomSvcPassword.Name = ResourceLoader.ResolveString(520478645);
            this.tlblCustomSvcPassword.Size = new System.Drawing.Size(56, 13);
            this.tlblCustomSvcPassword.TabIndex = 5;
            this.tlblCustomSvcPassword.Text = ResourceLoader.ResolveString(520478593);
            // 
            // txtboxSvcAccPassword
            // 
            this.txtboxSvcAccPassword.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.txtboxSvcAccPassword.Location = new System.Drawing.Point(94, 105);
            this.txtboxSvcAccPassword.Name = ResourceLoader.ResolveString(520478608);
            this.txtboxSvcAccPassword.PasswordChar = '*';
            this.txtboxSvcAccPassword.Size = new System.Drawing.Size(159, 20);
            this.txtboxSvcAccPassword.TabIndex = 11;
            this.txtboxSvcAccPassword.UseSystemPasswordChar = true;
            this.txtboxSvcAccPassword.TextChanged += new System.EventHandler(this.txtboxSvcAccPassword_TextChanged);
            // 
            // tlblSvcAccount
            // 
            this.tlblSvcAccount.AutoSize = true;
            this.tlblSvcAccount.Location = new System.Drawing.Point(15, 54);
            this.tlblSvcAccount.Name = ResourceLoader.ResolveString(520478698);
            this.tlblSvcAccount.Size = new System.Drawing.Size(87, 13);
            this.tlblSvcAccount.TabIndex = 2;
            this.tlblSvcAccount.Text = ResourceLoader.ResolveString(520478663);
            // 
            // tlblAuditSettings
            // 
            this.tlblAuditSettings.AutoSize = true;
            this.tlblAuditSettings.Location = new System.Drawing.Point(-1, 225);
            this.tlblAuditSettings.Name = ResourceLoader.ResolveString(520478672);
            this.tlblAuditSettings.Size = new System.Drawing.Size(210, 13);
            this.tlblAuditSettings.TabIndex = 8;
            this.tlblAuditSettings.Text = ResourceLoader.ResolveString(520478508);
            // 
            // txtboxSvcAccLogon
            // 
            this.txtboxSvcAccLogon.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.txtboxSvcAccLogon.Location = new System.Drawing.Point(94, 81);
            this.txtboxSvcAccLogon.Name = ResourceLoader.ResolveString(520478489);
            this.txtboxSvcAccLogon.Size = new System.Drawing.Size(159, 20);
            this.txtboxSvcAccLogon.TabIndex = 10;
            this.txtboxSvcAccLogon.TextChanged += new System.EventHandler(this.txtboxSvcAccLogon_TextChanged);
            // 
            // tlblConType
            // 
            this.tlblConType.AutoSize = true;
            this.tlblConType.Location = new System.Drawing.Point(15, 29);
            this.tlblConType.Name = ResourceLoader.ResolveString(520478579);
            this.tlblConType.Size = new System.Drawing.Size(70, 13);
            this.tlblConType.TabIndex = 17;
            this.tlblConType.Text = ResourceLoader.ResolveString(520478543);
            // 
            // cmblConType
            // 
            this.cmblConType.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.cmblConType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmblConType.FormattingEnabled = true;
            this.cmblConType.Location = new System.Drawing.Point(125, 26);
            this.cmblConType.Name = ResourceLoader.ResolveString(520478555);
            this.cmblConType.Size = new System.Drawing.Size(161, 21);
            this.cmblConType.TabIndex = 20;
            this.cmblConType.SelectedIndexChanged += new System.EventHandler(this.cmblConType_SelectedIndexChanged);
            // 
            // tlblConnectionSettings
            // 
            this.tlblConnectionSettings.AutoSize = true;
            this.tlblConnectionSettings.Location = new System.Drawing.Point(0, 4);
            this.tlblConnectionSettings.Name = ResourceLoader.ResolveString(520478900);
            this.tlblConnectionSettings.Size = new System.Drawing.Size(266, 13);
            this.tlblConnectionSettings.TabIndex = 51;
            this.tlblConnectionSettings.Text = ResourceLoader.ResolveString(520478851);
            // 
            // pnlAuditSettings
            // 
            this.pnlAuditSettings.Controls.Add(this.rbManualAuditSettings);
            this.pnlAuditSettings.Controls.Add(this.rbAutorizeAuditSettings);
            this.pnlAuditSettings.Controls.Add(this.txtboxFileSharePath);
            this.pnlAuditSettings.Location = new System.Drawing.Point(15, 242);
            this.pnlAuditSettings.Name = ResourceLoader.ResolveString(520478919);
            this.pnlAuditSettings.Size = new System.Drawing.Size(421, 47);
            this.pnlAuditSettings.TabIndex = 52;
            // 
            // rbManualAuditSettings
            // 
            this.rbManualAuditSettings.AutoSize = true;
            this.rbManualAuditSettings.Location = new System.Drawing.Point(3, 27);
            this.rbManualAuditSettings.Name = ResourceLoader.ResolveString(520478922);
            this.rbManualAuditSettings.Size = new System.Drawing.Size(75, 17);
            this.rbManualAuditSettings.TabIndex = 33;
            this.rbManualAuditSettings.Text = ResourceLoader.ResolveString(520478753);
            this.rbManualAuditSettings.UseVisualStyleBackColor = true;
            // 
            // rbAutorizeAuditSettings
            // 
            this.rbAutorizeAuditSettings.AutoSize = true;
            this.rbAutorizeAuditSettings.Checked = true;
            this.rbAutorizeAuditSettings.Location = new System.Drawing.Point(3, 3);
            this.rbAutorizeAuditSettings.Name = ResourceLoader.ResolveString(520478769);
            this.rbAutorizeAuditSettings.Size = new System.Drawing.Size(121, 17);
            this.rbAutorizeAuditSettings.TabIndex = 32;
            this.rbAutorizeAuditSettings.TabStop = true;
            this.rbAutorizeAuditSettings.Text = ResourceLoader.ResolveString(520478748);
            this.rbAutorizeAuditSettings.UseVisualStyleBackColor = true;
            this.rbAutorizeAuditSettings.CheckedChanged += new System.EventHandler(this.rbAutorizeAuditSettings_CheckedChanged);
            // 
            // pnlServiceAccount
            // 
            this.pnlServiceAccount.Controls.Add(this.tlblDefaultSvcAccHint);
            this.pnlServiceAccount.Controls.Add(this.rbCustomSvcAcc);
            this.pnlServiceAccount.Controls.Add(this.rbDefaultSvcAcc);
            this.pnlServiceAccount.Controls.Add(this.txtboxSvcAccLogon);
            this.pnlServiceAccount.Controls.Add(this.txtboxSvcAccPassword);
            this.pnlServiceAccount.Controls.Add(this.tlblCustomSvcPassword);
            this.pnlServiceAccount.Controls.Add(this.tlblCurrentSvcAcc);
            this.pnlServiceAccount.Location = new System.Drawing.Point(31, 76);
            this.pnlServiceAccount.Name = ResourceLoader.ResolveString(520478833);
            this.pnlServiceAccount.Size = new System.Drawing.Size(385, 130);
            this.pnlServiceAccount.TabIndex = 53;
            // 
            // tlblDefaultSvcAccHint
            // 
            this.tlblDefaultSvcAccHint.Location = new System.Drawing.Point(19, 27);
            this.tlblDefaultSvcAccHint.Name = ResourceLoader.ResolveString(520478788);
            this.tlblDefaultSvcAccHint.Size = new System.Drawing.Size(363, 26);
            this.tlblDefaultSvcAccHint.TabIndex = 14;
            this.tlblDefaultSvcAccHint.Text = ResourceLoader.ResolveString(520478804);
            // 
            // rbCustomSvcAcc
            // 
            this.rbCustomSvcAcc.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.rbCustomSvcAcc.AutoSize = true;
            this.rbCustomSvcAcc.Location = new System.Drawing.Point(3, 60);
            this.rbCustomSvcAcc.Name = ResourceLoader.ResolveString(520479208);
            this.rbCustomSvcAcc.Size = new System.Drawing.Size(60, 17);
            this.rbCustomSvcAcc.TabIndex = 13;
            this.rbCustomSvcAcc.Text = ResourceLoader.ResolveString(520479189);
            this.rbCustomSvcAcc.UseVisualStyleBackColor = true;
            // 
            // rbDefaultSvcAcc
            // 
            this.rbDefaultSvcAcc.AutoSize = true;
            this.rbDefaultSvcAcc.Checked = true;
            this.rbDefaultSvcAcc.Location = new System.Drawing.Point(3, 3);
            this.rbDefaultSvcAcc.Name = ResourceLoader.ResolveString(520479192);
            this.rbDefaultSvcAcc.Size = new System.Drawing.Size(149, 17);
            this.rbDefaultSvcAcc.TabIndex = 12;
            this.rbDefaultSvcAcc.TabStop = true;
            this.rbDefaultSvcAcc.Text = ResourceLoader.ResolveString(520478980);
            this.rbDefaultSvcAcc.UseVisualStyleBackColor = true;
            this.rbDefaultSvcAcc.CheckedChanged += new System.EventHandler(this.rbDefaultSvcAcc_CheckedChanged);
            // 
            // NetAppSettingsUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlServiceAccount);
            this.Controls.Add(this.pnlAuditSettings);
            this.Controls.Add(this.tlblConnectionSettings);
            this.Controls.Add(this.tlblConType);
            this.Controls.Add(this.cmblConType);
            this.Controls.Add(this.tlblSvcAccount);
            this.Controls.Add(this.tlblAuditSettings);
            this.Controls.Add(this.tlblConnectionTestHint);
            this.Controls.Add(this.btnConnectionTest);
            this.Name = ResourceLoader.ResolveString(520479077);
            this.Size = new System.Drawing.Size(437, 354);
            this.pnlAuditSettings.ResumeLayout(false);
            this.pnlAuditSettings.PerformLayout();
            this.pnlServiceAccount.ResumeLayout(false);
            this.pnlServiceAccount.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
