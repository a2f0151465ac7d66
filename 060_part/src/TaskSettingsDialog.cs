/*
 * A modal WinForms dialog that edits the SMTP authentication, SMTP SSL, top-level filter and
 * SCOM/SIEM integration settings held in a CTaskInfo. The constructor fills the controls from that
 * object. In the Full edition it also reads the update interval from the first trigger of the
 * scheduled job. OnOk validates the input and writes the controls back into the same object, while
 * Cancel assigns a deep copy taken at construction to _taskInfo. In the Express edition, switching
 * on a locked option unchecks it, shows FullVersionFeatures, raises the handlers registered
 * through AddFeatureLocked and disables the integration controls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PrivaLio.Controls;
using SCOMLib.Controls;
using FSCRLib;
using static FSCRLib.TaskInfo.Version2.CTaskInfo;
using PrivaLio.TaskScheduler;
using sessioninterfaces;
using static FSCRLib.Funcs;
using FSCRLib.Properties;

	public sealed class TaskSettingsDialog : Form
	{
		/// <summary>
		/// The caller's object; OnOk writes into it directly, so the caller sees the edits through
		/// its own reference.
		/// </summary>
		FSCRLib.TaskInfo.Version2.CTaskInfo _taskInfo;
        /// <summary>
        /// Snapshot made by DeepCopy before any control is loaded; the Cancel button assigns it
        /// back to _taskInfo.
        /// </summary>
        FSCRLib.TaskInfo.Version2.CTaskInfo _savedTaskInfo;
        /// <summary>
        /// Private event, reachable only through AddFeatureLocked and RemoveFeatureLocked and
        /// raised by OnIntegrationSettingsChanged.
        /// </summary>
        event EventHandler _onSettingsChanged;
        IContainer components = null;

		public TaskSettingsDialog(FSCRLib.TaskInfo.Version2.CTaskInfo taskInfo)
		{
            if (null == taskInfo)
            {
                throw new ArgumentNullException("taskInfo");
            }
            InitializeComponent();

            _taskInfo = taskInfo;
            _savedTaskInfo = DeepCopy(taskInfo);

            var integrationSettings = new SCOMLib.Controls.IntegrationSettings();
            if (Globals.Edition == EditionType.Full)
            {

                this._useSmtpAuthentication.Checked = taskInfo.UseSmtpAuthentication;
                this._useSmtpSsl.Checked = taskInfo.UseSmtpSsl;
                // _useSsl is checked only when SslSecurity is exactly SSLv3_TLSv1, and it stays
                // enabled only while SMTP SSL is checked.
                _useSsl.Checked = taskInfo.SslSecurity == TaskInfo.SslSecurity.SSLv3_TLSv1;
                _useSsl.Enabled = _useSmtpSsl.Checked;

                this._username.Text = taskInfo.SmtpAuthLogonName;
                // The stored password is decrypted for display; OnOk encrypts the edited text
                // again before saving it.
                this._password.Text = EllaVanEncription.Decrypt(taskInfo.SmtpAuthPassword);

                // The task-info interval is the fallback; the scheduled job's first trigger
                // overrides it when it can be read.
                integrationSettings.UpdateInterval = taskInfo.ScomUpdateInterval;
                var jobName = string.Empty;
                ScheduledTasks actScheduledTasks = null;
                Task actTask = null;
                try 
                {
                    jobName = CScheduledTaskMaster.GetJobName();
                    actScheduledTasks = new ScheduledTasks();
                    actTask = actScheduledTasks.OpenTask(jobName);
                    // Example: a trigger repeating every 30 minutes gives a 30-minute interval,
                    // and an interval of 0 gives 24 hours. With no triggers, or if any step
                    // throws, the task-info value stays.
                    if (actTask.Triggers.Count > 0 )
                    {
                        if (actTask.Triggers[0].IntervalMinutes != 0)
                        {
                            integrationSettings.UpdateInterval = TimeSpan.FromMinutes(actTask.Triggers[0].IntervalMinutes);
                        } 
                        else
                        {
                            integrationSettings.UpdateInterval = TimeSpan.FromHours(24);
                        }
                    }
                } 
                catch 
                { 
                }
                finally
                {
                    // Both objects are disposed whenever they were created, even after a failure.
                    if( actScheduledTasks != null ) actScheduledTasks.Dispose();
                    if( actTask != null ) actTask.Dispose();
                }


                integrationSettings.SCOMEnabled = taskInfo.ScomIntegration;
                integrationSettings.SIEMEnabled = taskInfo.SiemIntegration;
                _integration.Settings = integrationSettings;
            }
            else
            {
                // Express edition: the SMTP options and both integrations start switched off
                // whatever the task info holds.
                this._useSmtpAuthentication.Checked = false;
                this._useSmtpSsl.Checked = false;
                integrationSettings.SCOMEnabled = false;
                integrationSettings.SIEMEnabled = false;
                _integration.Settings = integrationSettings;
            }

            _filterTopLevel.Checked = taskInfo.IsFilterTopLevel;

            // Called explicitly because CheckedChanged does not fire when the assigned value
            // equals the current one, which would leave the credential fields out of step.
            SmtpAuthenticationControlsEnabled(this._useSmtpAuthentication.Checked);

            _integration.HelpIconSCOMText = Resources.ScomHelpIconText;
            _integration.HelpIconSIEMText = Resources.SiemHelpIconText;
            // Subscribed only after the initial Settings assignments above.
            _integration.SettingsChanged += ScomIntegration_OnSettingsChanged;
        }

        public void AddFeatureLocked(EventHandler value)
        {
            this._onSettingsChanged += value;
        }

        public void RemoveFeatureLocked(EventHandler value)
        {
            this._onSettingsChanged -= value;
        }

        /// <summary>
        /// Nothing is saved unless CheckInput passes. The logon name and password are overwritten
        /// only when authentication is checked; otherwise the previous values stay in the task
        /// info.
        /// </summary>
        void OnOk(object sender, EventArgs e)
		{
            bool canGoOn = CheckInput();
            if (canGoOn) 
            {
                this._taskInfo.UseSmtpAuthentication = this._useSmtpAuthentication.Checked;
                if (_useSmtpAuthentication.Checked)
                {
                    this._taskInfo.SmtpAuthLogonName = this._username.Text;
                    this._taskInfo.SmtpAuthPassword = EllaVanEncription.Encrypt(this._password.Text);
                }
                this._taskInfo.UseSmtpSsl = this._useSmtpSsl.Checked;
                this._taskInfo.SslSecurity = _useSsl.Checked ? TaskInfo.SslSecurity.SSLv3_TLSv1 : TaskInfo.SslSecurity.Unspecified;
                this._taskInfo.IsFilterTopLevel = _filterTopLevel.Checked;
                this._taskInfo.ScomIntegration = this._integration.Settings.SCOMEnabled;
                this._taskInfo.SiemIntegration = this._integration.Settings.SIEMEnabled;
                this._taskInfo.ScomUpdateInterval = this._integration.Settings.UpdateInterval;
                this.Close();
            }
		}

        /// <summary>
        /// Validates only when authentication is checked, and whitespace-only text counts as empty.
        /// The logon name is tested first, and the first empty field receives focus.
        /// </summary>
        bool CheckInput() 
        {
            if (this._useSmtpAuthentication.Checked) 
            {
                if(this._username.Text.Trim().Length == 0)
                {
                    ShowWarning(BrowseTexts.AlertNoSmtpLogonName());
                    this._username.Focus();
                    return false;
                }
                if (this._password.Text.Trim().Length == 0)
                {
                    ShowWarning(BrowseTexts.AlertNoSmtpPassword());
                    this._password.Focus();
                    return false;
                }
            }
            return true;
        }
        void ShowWarning(string text) 
        {
            FSCRLib.RtlMessageBox.Show(this,
              text,
              FSCRLib.Properties.Resources36.STR_LORVERA_FSCR,
              MessageBoxButtons.OK, 
              MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1,
              0);
        }

        /// <summary>
        /// Enables or disables the credential boxes together with their labels.
        /// </summary>
        void SmtpAuthenticationControlsEnabled(bool isEnabled) 
        {
            _username.Enabled = isEnabled;
            _password.Enabled = isEnabled;
            _userNameLabel.Enabled = isEnabled;
            _passwordLabel.Enabled = isEnabled;
        }

        /// <summary>
        /// ShowPages returning false leads to a warning that the scheduled task is absent.
        /// </summary>
        void OnOpenSchedule(object sender, EventArgs e)
        {
            bool isOk = CScheduledTaskMaster.ShowPages();
            if (!isOk)
            {
                FSCRLib.RtlMessageBox.Show(this, BrowseTexts.FileServerTaskIsAbsent(), FSCRLib.Properties.Resources36.STR_LORVERA_FSCR, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0);
            }

        }

        /// <summary>
        /// In Express, unchecking the box re-enters this handler through CheckedChanged, and that
        /// inner call takes the else branch, which disables the credential fields. The upsell
        /// dialog then shows, and afterwards every SMTP and integration control is disabled.
        /// </summary>
        void OnUseSmtpAuthenticationCheckedChanged(object sender, EventArgs e)
        {
            if (Globals.Edition == EditionType.Express && this._useSmtpAuthentication.Checked)
            {
                this._useSmtpAuthentication.Checked = false;
                FullVersionFeatures fullVersion = new FullVersionFeatures();
                try
                {
                    fullVersion.ShowDialog(this);
                }
                finally
                {
                    fullVersion.Dispose();
                }
                DisableIntegrationControls();
            }
            else
            {
                this.SmtpAuthenticationControlsEnabled(this._useSmtpAuthentication.Checked);
            }
        }

        /// <summary>
        /// The final line runs on both paths, so _useSsl is enabled only while SMTP SSL remains
        /// checked.
        /// </summary>
        void OnUseSmtpSslCheckedChanged(object sender, EventArgs e)
        {
            if (Globals.Edition == EditionType.Express && this._useSmtpSsl.Checked)
            {
                this._useSmtpSsl.Checked = false;
                FullVersionFeatures fullVersion = new FullVersionFeatures();
                try
                {
                    fullVersion.ShowDialog(this);
                }
                finally
                {
                    fullVersion.Dispose();
                }
                DisableIntegrationControls();
            }
            _useSsl.Enabled = this._useSmtpSsl.Checked;
        }


        void OnIntegrationSettingsChanged() 
        {
            // The delegate is copied into a local variable before the null test, so the test and
            // the call both use the same handler list.
            EventHandler eventHandler = this._onSettingsChanged;
            bool flag = eventHandler != null;
            if(flag)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }


 

    /// <summary>
    /// Raises the event first, then unchecks and disables the SMTP options and the integration
    /// control. Unchecking _useSmtpAuthentication fires its CheckedChanged, which also disables the
    /// credential fields.
    /// </summary>
    public void DisableIntegrationControls()
        {
            OnIntegrationSettingsChanged();
            this._useSmtpAuthentication.Checked = false;
            this._useSmtpAuthentication.Enabled = false;
            this._useSmtpSsl.Checked = false;

            this._useSmtpSsl.Enabled = false;
            this._useSsl.Enabled = false;
            this._useSsl.Checked = false;

            this._integration.Enabled = false;
        }

        /// <summary>
        /// After the dialog closes, three checkboxes are reset from _taskInfo, so a later showing
        /// starts from the stored values. _useSsl, the credentials and the integration settings are
        /// not reset.
        /// </summary>
        public DialogResult ShowSettingsDialog(IWin32Window owner)
        {
            DialogResult = ShowDialog(owner);

            _useSmtpSsl.Checked = _taskInfo.UseSmtpSsl;
            _filterTopLevel.Checked = _taskInfo.IsFilterTopLevel;
            _useSmtpAuthentication.Checked = _taskInfo.UseSmtpAuthentication;
            return DialogResult;
        }

        /// <summary>
        /// In Express the handler unsubscribes itself before replacing Settings, so any
        /// SettingsChanged raised by that assignment does not re-enter it. It stays unsubscribed
        /// from then on.
        /// </summary>
        void ScomIntegration_OnSettingsChanged(object sender, EventArgs e)
        {
            if (Globals.Edition == EditionType.Express )
            {
                this._integration.SettingsChanged -= ScomIntegration_OnSettingsChanged;
                var settings = new SCOMLib.Controls.IntegrationSettings();
                settings.SCOMEnabled = false;
                settings.SIEMEnabled = false;
                _integration.Settings = settings;
				var dlg = new FullVersionFeatures();
                try
                {
                    dlg.ShowDialog(this);
                }
                finally
                {
                    dlg.Dispose();
                }

                DisableIntegrationControls();
            }
        }

        protected override void Dispose(bool disposing)
		{
			// components is never assigned in the code shown, so only base.Dispose does any work
			// here.
			if (disposing && components != null)
				components.Dispose();

			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout from the form's resources. Cancel reuses the saved snapshot and also
		/// works as the form's CancelButton, and the integration control starts with a zero
		/// interval until the constructor replaces its settings.
		/// </summary>
		void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TaskSettingsDialog));
            SCOMLib.Controls.IntegrationSettings integrationSettings1 = new SCOMLib.Controls.IntegrationSettings();
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._filesServersIconDescription = new System.Windows.Forms.Label();
            this._filesServersIcon = new System.Windows.Forms.PictureBox();
            this._useSmtpAuthentication = new System.Windows.Forms.CheckBox();
            this._username = new System.Windows.Forms.MaskedTextBox();
            this._userNameLabel = new System.Windows.Forms.Label();
            this._password = new System.Windows.Forms.MaskedTextBox();
            this._passwordLabel = new System.Windows.Forms.Label();
            this._reportingSchedule = new System.Windows.Forms.Label();
            this._openScheduleButton = new System.Windows.Forms.Button();
            this._useSmtpSsl = new System.Windows.Forms.CheckBox();
            this._filterTopLevel = new System.Windows.Forms.CheckBox();
            this._useSsl = new System.Windows.Forms.CheckBox();
            this._integration = new SCOMLib.Controls.SCOMIntegrationNonRealTimeUserControl();
            this._helpIconCSCO = new PrivaLio.Controls.HelpIcon();
            ((System.ComponentModel.ISupportInitialize)(this._filesServersIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // _okButton
            // 
            resources.ApplyResources(this._okButton, "_okButton");
            this._okButton.Name = "_okButton";
            this._okButton.UseVisualStyleBackColor = true;
            this._okButton.Click += new System.EventHandler(this.OnOk);
            // 
            // _cancelButton
            // 
            resources.ApplyResources(this._cancelButton, "_cancelButton");
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.UseVisualStyleBackColor = true;
            this._cancelButton.Click += new System.EventHandler((object sender, EventArgs e) =>
            {
                _taskInfo = _savedTaskInfo;
                Close();
            });
            // 
            // _filesServersIconDescription
            // 
            resources.ApplyResources(this._filesServersIconDescription, "_filesServersIconDescription");
            this._filesServersIconDescription.Name = "_filesServersIconDescription";
            // 
            // _filesServersIcon
            // 
            this._filesServersIcon.BackColor = System.Drawing.SystemColors.Control;
            this._filesServersIcon.Image = ((System.Drawing.Image)(Resources.FileServers_32.ToBitmap()));
            resources.ApplyResources(this._filesServersIcon, "_filesServersIcon");
            this._filesServersIcon.Name = "_filesServersIcon";
            this._filesServersIcon.TabStop = false;
            // 
            // _useSmtpAuthentication
            // 
            resources.ApplyResources(this._useSmtpAuthentication, "_useSmtpAuthentication");
            this._useSmtpAuthentication.Name = "_useSmtpAuthentication";
            this._useSmtpAuthentication.UseVisualStyleBackColor = true;
            this._useSmtpAuthentication.CheckedChanged += new System.EventHandler(this.OnUseSmtpAuthenticationCheckedChanged);
            // 
            // _username
            // 
            resources.ApplyResources(this._username, "_username");
            this._username.Name = "_username";
            // 
            // _userNameLabel
            // 
            resources.ApplyResources(this._userNameLabel, "_userNameLabel");
            this._userNameLabel.Name = "_userNameLabel";
            // 
            // _password
            // 
            resources.ApplyResources(this._password, "_password");
            this._password.Name = "_password";
            this._password.UseSystemPasswordChar = true;
            // 
            // _passwordLabel
            // 
            resources.ApplyResources(this._passwordLabel, "_passwordLabel");
            this._passwordLabel.Name = "_passwordLabel";
            // 
            // _reportingSchedule
            // 
            resources.ApplyResources(this._reportingSchedule, "_reportingSchedule");
            this._reportingSchedule.Name = "_reportingSchedule";
            // 
            // _openScheduleButton
            // 
            resources.ApplyResources(this._openScheduleButton, "_openScheduleButton");
            this._openScheduleButton.Name = "_openScheduleButton";
            this._openScheduleButton.UseVisualStyleBackColor = true;
            this._openScheduleButton.Click += new System.EventHandler(this.OnOpenSchedule);
            // 
            // _useSmtpSsl
            // 
            resources.ApplyResources(this._useSmtpSsl, "_useSmtpSsl");
            this._useSmtpSsl.Name = "_useSmtpSsl";
            this._useSmtpSsl.UseVisualStyleBackColor = true;
            this._useSmtpSsl.CheckedChanged += new System.EventHandler(this.OnUseSmtpSslCheckedChanged);
            // 
            // _filterTopLevel
            // 
            resources.ApplyResources(this._filterTopLevel, "_filterTopLevel");
            this._filterTopLevel.Name = "_filterTopLevel";
            this._filterTopLevel.UseVisualStyleBackColor = false;
            // 
            // _useSsl
            // 
            resources.ApplyResources(this._useSsl, "_useSsl");
            this._useSsl.Name = "_useSsl";
            this._useSsl.UseVisualStyleBackColor = true;
            // 
            // _integration
            // 
            resources.ApplyResources(this._integration, "_integration");
            this._integration.Name = "_integration";
            integrationSettings1.UpdateInterval = System.TimeSpan.Parse("00:00:00");
            this._integration.Settings = integrationSettings1;
            // 
            // _helpIconCSCO
            // 
            this._helpIconCSCO.Image = ((System.Drawing.Image)(resources.GetObject("_helpIconCSCO.Image")));
            resources.ApplyResources(this._helpIconCSCO, "_helpIconCSCO");
            this._helpIconCSCO.Name = "_helpIconCSCO";
            this._helpIconCSCO.TabStop = false;
            this._helpIconCSCO.ToolTipText = "     It is recommended to use secure connection (SSL) to configure LogMeIn, C" +
    "itrix Sharefile and Dropbox servers.     ";
            // 
            // TaskSettingsDialog
            // 
            this.AcceptButton = this._okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.Controls.Add(this._integration);
            this.Controls.Add(this._useSsl);
            this.Controls.Add(this._helpIconCSCO);
            this.Controls.Add(this._filterTopLevel);
            this.Controls.Add(this._useSmtpSsl);
            this.Controls.Add(this._reportingSchedule);
            this.Controls.Add(this._openScheduleButton);
            this.Controls.Add(this._password);
            this.Controls.Add(this._passwordLabel);
            this.Controls.Add(this._username);
            this.Controls.Add(this._userNameLabel);
            this.Controls.Add(this._useSmtpAuthentication);
            this.Controls.Add(this._filesServersIcon);
            this.Controls.Add(this._filesServersIconDescription);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RoflWindow";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            ((System.ComponentModel.ISupportInitialize)(this._filesServersIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

        Button _okButton;
        Button _cancelButton;

        Label _filesServersIconDescription;
        PictureBox _filesServersIcon;

        CheckBox _useSmtpAuthentication;
        MaskedTextBox _username;
        Label _userNameLabel;
        MaskedTextBox _password;
        Label _passwordLabel;
        Label _reportingSchedule;
        Button _openScheduleButton;
        CheckBox _useSmtpSsl;
        CheckBox _filterTopLevel;
        HelpIcon _helpIconCSCO;
        CheckBox _useSsl;

        /// <summary>
        /// Holds the SCOM/SIEM flags and the update interval; the constructor fills its Settings
        /// and OnOk reads them back.
        /// </summary>
        SCOMIntegrationNonRealTimeUserControl _integration;

    }
