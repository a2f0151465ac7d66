namespace EventManager
{
    public class Advanced : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private PrivaLio.Controls.HLine hLine1;
        private System.Windows.Forms.DateTimePicker dtpDailyTime;
        private System.Windows.Forms.Label lblDailyDeliveryTime;
        private System.Windows.Forms.Label lblSendHTML;
        private System.Windows.Forms.Label lblMailerReportOptions;
        private PrivaLio.Controls.HLine h_line_mailer;
        private System.Windows.Forms.MaskedTextBox txtPassword;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.MaskedTextBox txtUser;
        private System.Windows.Forms.Label lblUserName;
        private System.Windows.Forms.CheckBox chkUseAuth;
        private System.Windows.Forms.Panel pnlAuthentication;
        private System.Windows.Forms.CheckBox chkSSLEnabled;
        private System.Windows.Forms.CheckBox chkSSLImplicit;
        private PrivaLio.Controls.HelpIcon helpIcon1;
        private PrivaLio.Controls.HelpIcon helpIcon2;
        private System.Windows.Forms.CheckBox chkUseAgents;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public Advanced()
        {
            this.InitializeComponent();
            
            helpIcon2.ToolTipText = ResourceStrings.GetString14();
        }

        public ELMLib.SmtpSettings SmtpSettings
        {
            get
            {
                ELMLib.SmtpSettings _smtpSetting = new ELMLib.SmtpSettings();
                _smtpSetting.Login = this.txtUser.Text;
                _smtpSetting.Password = this.txtPassword.Text;
                _smtpSetting.UseAuthentication = this.chkUseAuth.Checked;
                _smtpSetting.UseSSL = this.chkSSLEnabled.Checked;
                _smtpSetting.UseSSLImplicit = this.chkSSLImplicit.Checked;

                return _smtpSetting;
            }
            set
            {
                this.txtUser.Text = value.Login;
                this.txtPassword.Text = value.Password;
                this.chkUseAuth.Checked = value.UseAuthentication;
                this.chkSSLEnabled.Checked = value.UseSSL;
                this.chkSSLImplicit.Checked = value.UseSSLImplicit;
                this.chkSSLImplicit.Enabled = value.UseSSL;
                this.pnlAuthentication.Enabled = this.chkUseAuth.Checked;
            }
        }

        public System.TimeSpan DailyReportTime
        {
            get
            {
                System.DateTime _datetime = this.dtpDailyTime.Value;
                return _datetime.TimeOfDay;
            }
            set
            {
                System.DateTime _datetime = this.dtpDailyTime.MinDate;

                dtpDailyTime.CustomFormat = System.Globalization.CultureInfo.CurrentCulture.LCID == 1033 ?
                                            EncodedStringTable.GetString(-1020374447) :
                                            EncodedStringTable.GetString(-1020374419);
                this.dtpDailyTime.Value = _datetime.Add(value);
            }
        }

        public bool UseAgents
        {
            get
            {
                return this.chkUseAgents.Checked;
            }
            set
            {
                this.chkUseAgents.Checked = value;
            }
        }

        #region Required Methods

        private void OKBtn_Click(object sender, System.EventArgs e)
        {
            if (this.chkUseAuth.Checked)
            {
                if (string.IsNullOrEmpty(this.txtUser.Text))
                {
                    System.Windows.Forms.MessageBox.Show(Messages.GetMessage003(), ResourceStrings.GetString07(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
                    return;
                }
                if (string.IsNullOrEmpty(this.txtPassword.Text))
                {
                    System.Windows.Forms.MessageBox.Show(Messages.GetMessage002(), ResourceStrings.GetString07(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
                    return;
                }
            }
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        private void chkUseAuth_CheckedChanged(object sender, System.EventArgs e)
        {
            this.pnlAuthentication.Enabled = this.chkUseAuth.Checked;
        }
        #endregion

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Advanced));
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.hLine1 = new PrivaLio.Controls.HLine();
            this.dtpDailyTime = new System.Windows.Forms.DateTimePicker();
            this.lblDailyDeliveryTime = new System.Windows.Forms.Label();
            this.lblSendHTML = new System.Windows.Forms.Label();
            this.lblMailerReportOptions = new System.Windows.Forms.Label();
            this.h_line_mailer = new PrivaLio.Controls.HLine();
            this.txtPassword = new System.Windows.Forms.MaskedTextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtUser = new System.Windows.Forms.MaskedTextBox();
            this.lblUserName = new System.Windows.Forms.Label();
            this.chkUseAuth = new System.Windows.Forms.CheckBox();
            this.pnlAuthentication = new System.Windows.Forms.Panel();
            this.chkSSLEnabled = new System.Windows.Forms.CheckBox();
            this.chkSSLImplicit = new System.Windows.Forms.CheckBox();
            this.helpIcon1 = new PrivaLio.Controls.HelpIcon();
            this.helpIcon2 = new PrivaLio.Controls.HelpIcon();
            this.chkUseAgents = new System.Windows.Forms.CheckBox();
            this.pnlAuthentication.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(166, 243);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 11;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.OKBtn_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(247, 243);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 12;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // hLine1
            // 
            this.hLine1.Location = new System.Drawing.Point(100, 43);
            this.hLine1.Name = "hLine1";
            this.hLine1.Size = new System.Drawing.Size(222, 2);
            this.hLine1.TabIndex = 1;
            this.hLine1.TabStop = false;
            this.hLine1.Tag = "";
            // 
            // dtpDailyTime
            // 
            this.dtpDailyTime.CustomFormat = "hh:mm tt";
            this.dtpDailyTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpDailyTime.Location = new System.Drawing.Point(247, 56);
            this.dtpDailyTime.Name = "dtpDailyTime";
            this.dtpDailyTime.ShowUpDown = true;
            this.dtpDailyTime.Size = new System.Drawing.Size(75, 20);
            this.dtpDailyTime.TabIndex = 3;
            // 
            // lblDailyDeliveryTime
            // 
            this.lblDailyDeliveryTime.AutoSize = true;
            this.lblDailyDeliveryTime.Location = new System.Drawing.Point(16, 59);
            this.lblDailyDeliveryTime.Name = "lblDailyDeliveryTime";
            this.lblDailyDeliveryTime.Size = new System.Drawing.Size(176, 13);
            this.lblDailyDeliveryTime.TabIndex = 2;
            this.lblDailyDeliveryTime.Text = "Daily deliver time (local server time)";
            // 
            // lblSendHTML
            // 
            this.lblSendHTML.AutoSize = true;
            this.lblSendHTML.Location = new System.Drawing.Point(8, 36);
            this.lblSendHTML.Name = "lblSendHTML";
            this.lblSendHTML.Size = new System.Drawing.Size(86, 13);
            this.lblSendHTML.TabIndex = 0;
            this.lblSendHTML.Text = "Mail report options:";
            // 
            // lblMailerReportOptions
            // 
            this.lblMailerReportOptions.AutoSize = true;
            this.lblMailerReportOptions.Location = new System.Drawing.Point(8, 92);
            this.lblMailerReportOptions.Name = "lblMailerReportOptions";
            this.lblMailerReportOptions.Size = new System.Drawing.Size(78, 13);
            this.lblMailerReportOptions.TabIndex = 4;
            this.lblMailerReportOptions.Text = "SMTP settings:";
            // 
            // h_line_mailer
            // 
            this.h_line_mailer.Location = new System.Drawing.Point(90, 99);
            this.h_line_mailer.Name = "h_line_mailer";
            this.h_line_mailer.Size = new System.Drawing.Size(232, 2);
            this.h_line_mailer.TabIndex = 5;
            this.h_line_mailer.TabStop = false;
            this.h_line_mailer.Tag = "";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(68, 30);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new System.Drawing.Size(220, 20);
            this.txtPassword.TabIndex = 3;
            this.txtPassword.UseSystemPasswordChar = true;
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(6, 33);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(56, 13);
            this.lblPassword.TabIndex = 2;
            this.lblPassword.Text = "Password:";
            // 
            // txtUser
            // 
            this.txtUser.Location = new System.Drawing.Point(68, 4);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new System.Drawing.Size(220, 20);
            this.txtUser.TabIndex = 1;
            // 
            // lblUserName
            // 
            this.lblUserName.AutoSize = true;
            this.lblUserName.Location = new System.Drawing.Point(6, 7);
            this.lblUserName.Name = "lblUserName";
            this.lblUserName.Size = new System.Drawing.Size(61, 13);
            this.lblUserName.TabIndex = 0;
            this.lblUserName.Text = "User name:";
            // 
            // chkUseAuth
            // 
            this.chkUseAuth.AutoSize = true;
            this.chkUseAuth.Location = new System.Drawing.Point(19, 114);
            this.chkUseAuth.Name = "chkUseAuth";
            this.chkUseAuth.Size = new System.Drawing.Size(148, 17);
            this.chkUseAuth.TabIndex = 6;
            this.chkUseAuth.Text = "Use SMTP authentication";
            this.chkUseAuth.UseVisualStyleBackColor = true;
            this.chkUseAuth.CheckedChanged += new System.EventHandler(this.chkUseAuth_CheckedChanged);
            // 
            // pnlAuthentication
            // 
            this.pnlAuthentication.Controls.Add(this.txtUser);
            this.pnlAuthentication.Controls.Add(this.txtPassword);
            this.pnlAuthentication.Controls.Add(this.lblUserName);
            this.pnlAuthentication.Controls.Add(this.lblPassword);
            this.pnlAuthentication.Location = new System.Drawing.Point(32, 137);
            this.pnlAuthentication.Name = "pnlAuthentication";
            this.pnlAuthentication.Size = new System.Drawing.Size(290, 54);
            this.pnlAuthentication.TabIndex = 7;
            // 
            // chkSSLEnabled
            // 
            this.chkSSLEnabled.AutoSize = true;
            this.chkSSLEnabled.Location = new System.Drawing.Point(19, 197);
            this.chkSSLEnabled.Name = "chkSSLEnabled";
            this.chkSSLEnabled.Size = new System.Drawing.Size(288, 17);
            this.chkSSLEnabled.TabIndex = 8;
            this.chkSSLEnabled.Text = "Use SSL to connect to the SMTP server (recommended)";
            this.chkSSLEnabled.UseVisualStyleBackColor = true;
            this.chkSSLEnabled.CheckedChanged += new System.EventHandler((object s, System.EventArgs ev) =>
            {
                this.chkSSLImplicit.Enabled = this.chkSSLEnabled.Checked;
            });
            // 
            // chkSSLImplicit
            // 
            this.chkSSLImplicit.AutoSize = true;
            this.chkSSLImplicit.Location = new System.Drawing.Point(41, 220);
            this.chkSSLImplicit.Name = "chkSSLImplicit";
            this.chkSSLImplicit.Size = new System.Drawing.Size(188, 17);
            this.chkSSLImplicit.TabIndex = 9;
            this.chkSSLImplicit.Text = "Use SSL from the first connection";
            this.chkSSLImplicit.UseVisualStyleBackColor = true;
            // 
            // helpIcon1
            // 
            this.helpIcon1.Image = ((System.Drawing.Image)(resources.GetObject("helpIcon1.Image")));
            this.helpIcon1.Location = new System.Drawing.Point(235, 220);
            this.helpIcon1.Name = "helpIcon1";
            this.helpIcon1.Size = new System.Drawing.Size(16, 16);
            this.helpIcon1.TabIndex = 10;
            this.helpIcon1.TabStop = false;
            this.helpIcon1.ToolTipText = resources.GetString("helpIcon1.ToolTipText");
            // 
            // helpIcon2
            // 
            this.helpIcon2.AutoScroll = true;
            this.helpIcon2.Image = ((System.Drawing.Image)(resources.GetObject("helpIcon2.Image")));
            this.helpIcon2.Location = new System.Drawing.Point(208, 12);
            this.helpIcon2.Name = "helpIcon2";
            this.helpIcon2.Size = new System.Drawing.Size(16, 16);
            this.helpIcon2.TabIndex = 16;
            this.helpIcon2.TabStop = false;
            this.helpIcon2.ToolTipText = "";
            // 
            // chkUseAgents
            // 
            this.chkUseAgents.AutoSize = true;
            this.chkUseAgents.Location = new System.Drawing.Point(11, 12);
            this.chkUseAgents.Name = "chkUseAgents";
            this.chkUseAgents.Size = new System.Drawing.Size(191, 17);
            this.chkUseAgents.TabIndex = 15;
            this.chkUseAgents.Text = "Use Exchange Mailbox Agents*";
            this.chkUseAgents.UseVisualStyleBackColor = true;
            this.chkUseAgents.CheckedChanged += new System.EventHandler((object s, System.EventArgs ev) =>
            {
                UseAgents = chkUseAgents.Checked;
            });
            // 
            // Advanced
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(335, 278);
            this.Controls.Add(this.helpIcon2);
            this.Controls.Add(this.chkUseAgents);
            this.Controls.Add(this.helpIcon1);
            this.Controls.Add(this.chkSSLImplicit);
            this.Controls.Add(this.chkSSLEnabled);
            this.Controls.Add(this.pnlAuthentication);
            this.Controls.Add(this.chkUseAuth);
            this.Controls.Add(this.lblMailerReportOptions);
            this.Controls.Add(this.h_line_mailer);
            this.Controls.Add(this.lblSendHTML);
            this.Controls.Add(this.dtpDailyTime);
            this.Controls.Add(this.lblDailyDeliveryTime);
            this.Controls.Add(this.hLine1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Advanced";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Advanced ELM settings";
            this.pnlAuthentication.ResumeLayout(false);
            this.pnlAuthentication.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
