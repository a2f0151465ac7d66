/*
 * Collects entries into a caller-owned ListView through the SelectOUChild dialog, restarts a
 * Windows service, and relays progress read from shared memory as events. The dialog has three
 * modes. In directory container mode the path is typed or browsed, then checked against a few
 * reserved container names and existing list items. In service mode an installed service is picked
 * or a display name is typed, and server mode takes a typed name. ServiceRestarter stops and then
 * starts one service, waiting on each transition. ReportGenerator polls a '#'-separated progress
 * string until a static flag is cleared, raising an event only when the percentage or status
 * changes.
 */
[assembly: System.Reflection.AssemblyVersion("10.6.12299.0")]
[assembly: System.Runtime.Versioning.TargetFramework(".NETFramework,Version=v4.8", FrameworkDisplayName="")]
[assembly: System.Reflection.AssemblyCompany("Ellavan")]
[assembly: System.Reflection.AssemblyConfiguration("Release")]
[assembly: System.Reflection.AssemblyFileVersion("10.6.12299.0")]
[assembly: System.Reflection.AssemblyInformationalVersion("10.6.12299.0")]
[assembly: System.Reflection.AssemblyProduct("Ellavan.Common.PrivaLio")]
[assembly: System.Reflection.AssemblyTitle("Ellavan.Common.PrivaLio")]

namespace PrivaLio {
    /// <summary>
    /// Modal picker whose only output is the item it appends to the ListView passed in; it never
    /// creates or clears that list, and duplicates are detected by exact item text.
    /// </summary>
    public class SelectOUChild : System.Windows.Forms.Form {
        private string productDisplayNameTitle = string.Empty;
        private bool allTypesAllowed;
        private System.Windows.Forms.ListView lvList;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblTextBox;
        private System.Windows.Forms.TextBox txtOU;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.Label lblText;
        private string selectedPath;
        private System.Windows.Forms.CheckBox checkTemplate;
        private PrivaLio.DirectoryObjectPicker.SelectionDialogType selectionType;
        private string rootADsPath = string.Empty;
        private System.Windows.Forms.ComboBox cmbPrivModules;

        /// <summary>
        /// Always opens in OU mode with the default label and caption, since null text and title
        /// leave the designer strings in place.
        /// </summary>
        public SelectOUChild(System.Windows.Forms.ListView lvList, bool allTypesAllowed, string rootADsPath, string productDisplayNameTitle)
            : this(lvList, allTypesAllowed, rootADsPath, null, null, PrivaLio.DirectoryObjectPicker.SelectionDialogType.OU)
        {
            this.productDisplayNameTitle = productDisplayNameTitle;
        }

        /// <summary>
        /// Chains to the six-argument constructor first, so the title used for message boxes is
        /// assigned only after all control setup has run.
        /// </summary>
        public SelectOUChild(System.Windows.Forms.ListView lvList, bool allTypesAllowed, string rootADsPath, string strText, string strTitle, PrivaLio.DirectoryObjectPicker.SelectionDialogType type, string productDisplayNameTitle)
            : this(lvList, allTypesAllowed, rootADsPath, strText, strTitle, type)
        {
            this.productDisplayNameTitle = productDisplayNameTitle;
        }
        /// <summary>
        /// Called alone, this constructor leaves productDisplayNameTitle as an empty string, so
        /// message boxes it shows get an empty caption except the root-container warning, which
        /// falls back to the form text.
        /// </summary>
        public SelectOUChild(System.Windows.Forms.ListView lvList, bool allTypesAllowed, string rootADsPath, string strText, string strTitle, PrivaLio.DirectoryObjectPicker.SelectionDialogType type) {
            this.InitializeComponent();
            this.lvList = lvList;
            this.allTypesAllowed = allTypesAllowed;
            this.rootADsPath = rootADsPath;
            if (type == PrivaLio.DirectoryObjectPicker.SelectionDialogType.OU) {
                this.lblTextBox.Text = LocalizedResources.ResourceText179();
            }
            else if (type == PrivaLio.DirectoryObjectPicker.SelectionDialogType.Service) {
                this.checkTemplate.Visible = true;
                this.cmbPrivModules.Visible = true;
                this.txtOU.Visible = false;
                // GetServices with no machine name lists the local machine only, so the combo
                // offers display names of locally installed services.
                System.ServiceProcess.ServiceController[] services = System.ServiceProcess.ServiceController.GetServices();
                for (int i = 0; i < services.Length; i++) {
                    this.cmbPrivModules.Items.Add(services[i].DisplayName);
                }
            }
            else if (type == PrivaLio.DirectoryObjectPicker.SelectionDialogType.Server) {
                this.checkTemplate.Visible = false;
                this.cmbPrivModules.Visible = false;
                this.txtOU.Visible = true;
                this.lblTextBox.Visible = false;
            }
            if (strText != null) {
                this.lblText.Text = strText;
            }
            if (strTitle != null) {
                this.Text = strTitle;
            }
            this.AcceptButton = (System.Windows.Forms.IButtonControl)this.btnOk;
            this.CancelButton = (System.Windows.Forms.IButtonControl)this.btnCancel;
            // Service and Server modes share the browse-less layout: with the hint row hidden, the
            // form and the controls below it move up 18 pixels to close the gap.
            if (type == PrivaLio.DirectoryObjectPicker.SelectionDialogType.Service || type == PrivaLio.DirectoryObjectPicker.SelectionDialogType.Server) {
                this.btnBrowse.Visible = false;
                this.lblTextBox.Visible = false;
                this.txtOU.Width = 307;
                this.cmbPrivModules.Width = 307;
                this.btnOk.Text = "Защитить";
                this.btnCancel.Text = "Коллекция";
                this.Height -= 18;
                this.btnOk.Top -= 18;
                this.btnCancel.Top -= 18;
                this.checkTemplate.Top -= 18;
            }
            this.selectionType = type;
            this.txtOU.Select();
        }

        /// <summary>
        /// Opens the Active Directory container browser and, on success, puts the chosen object's
        /// displayName into the text box while keeping its full ADsPath in selectedPath.
        /// </summary>
        private void browse_OU(object sender, System.EventArgs e) {
            PrivaLio.DsBrowseForContainer.DSBrowseInfo info = default(PrivaLio.DsBrowseForContainer.DSBrowseInfo);
            info.dlgOwner = this.Handle;
            info.caption = LocalizedResources.ResourceText175();
            info.title = LocalizedResources.ResourceText176();
            info.flags = 16777216;
            // A root path is supplied only when one was given; otherwise different flag bits are
            // added instead.
            if (!string.IsNullOrEmpty(rootADsPath))
            {
                info.rootPath = System.Runtime.InteropServices.Marshal.StringToHGlobalAuto(rootADsPath);
            }
            else
            {
                info.flags |= 589824;
            }
            string adsPath = string.Empty;
            // A result of 1 is treated as a confirmed selection and -1 as an initialization
            // failure; any other value ends the method without changes.
            int result = PrivaLio.DsBrowseForContainer.ShowDialog(ref info, out adsPath);
            if (!this.allTypesAllowed) {
                // When only organizational units are accepted, the browser is shown again after
                // each non-OU choice until an OU is picked or the user leaves with a result other
                // than 1.
                while (info.objectClass.Equals("organizationalUnit") == false && result == 1) {
                    System.Windows.Forms.MessageBox.Show(this, LocalizedResources.ResourceText176(), this.productDisplayNameTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    info.flags |= 262144;
                    result = PrivaLio.DsBrowseForContainer.ShowDialog(ref info, out adsPath);
                }
            }
            if (result == -1) {
                System.Windows.Forms.MessageBox.Show("The following error occured: " + System.Environment.NewLine + " Cannot initialize the Active Directory Controls API.", this.productDisplayNameTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
            if (result != 1)
                return;
            // If the directory lookup finds no displayName, the text box and selectedPath keep
            // their earlier values.
            if (!string.IsNullOrEmpty(adsPath)) {
                string path = GetServerDomainName(adsPath);
                if (!string.IsNullOrEmpty(path)) {
                    this.txtOU.Text = path;
                    this.selectedPath = adsPath;
                }
            }
        }

        /// <summary>
        /// Reads the displayName of the single object at serverPath with a base-scope search. An
        /// empty string is returned for empty input, a missing displayName or objectGUID, or any
        /// exception, since the catch swallows all errors.
        /// </summary>
        private string GetServerDomainName(string serverPath) {
            string dName = string.Empty;
            if (!string.IsNullOrEmpty(serverPath)) {
                try {
                    System.DirectoryServices.DirectoryEntry entry = new System.DirectoryServices.DirectoryEntry(serverPath);
                    string[] propertiesToLoad = new string[3]
                    {
            "displayName",
            "distinguishedName",
            "objectGUID"
                    };
                    System.DirectoryServices.DirectorySearcher searcher = new System.DirectoryServices.DirectorySearcher(entry, "(objectclass=*)", propertiesToLoad, System.DirectoryServices.SearchScope.Base);
                    System.DirectoryServices.SearchResult searchResult = searcher.FindOne();
                    if (searchResult != null && searchResult.Properties.Contains("objectGUID") && searchResult.Properties.Contains("displayName"))
                        dName = searchResult.Properties["displayName"][0].ToString();
                }
                catch {
                }
            }
            return dName;
        }

        private void btnCancel_Click(object sender, System.EventArgs e) {
            this.Close();
        }

        private void selectOUToScan_Click(object sender, System.EventArgs e) {
            // Proceeds when either the text box or the combo has a value; the mode then decides
            // which of them is actually read.
            if (!string.IsNullOrEmpty(this.txtOU.Text) || !string.IsNullOrEmpty((string)this.cmbPrivModules.SelectedItem)) {
                if (this.selectionType == PrivaLio.DirectoryObjectPicker.SelectionDialogType.OU) {
                    // An OU entry must contain a slash or backslash; backslashes are normalized so
                    // "corp\Sales" is stored and compared as "corp/Sales".
                    if (this.txtOU.Text.Contains("/") || this.txtOU.Text.Contains("\\")) {
                        this.txtOU.Text = this.txtOU.Text.Replace('\\', '/');
                        // Checked after normalization, so a backslash form of a reserved container
                        // is refused too.
                        if (this.IsRootContainer(this.txtOU.Text)) {
                            string text = string.IsNullOrEmpty(this.productDisplayNameTitle) ? this.Text : this.productDisplayNameTitle;
                            System.Windows.Forms.MessageBox.Show(LocalizedResources.ResourceText040(), text, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                            return;
                        }
                        bool flag = false;
                        // Duplicate detection is an exact, case-sensitive text comparison against
                        // every existing item.
                        foreach (System.Windows.Forms.ListViewItem item in this.lvList.Items) {
                            if (item.Text == this.txtOU.Text) {
                                flag = true;
                                break;
                            }
                        }
                        if (!flag) {
                            this.lvList.Items.Add(this.txtOU.Text);
                            // Only this OU path closes the dialog after adding; the Service and
                            // Server paths leave it open for further entries.
                            this.Close();
                        }
                        else {
                            flag = false;
                            System.Windows.Forms.MessageBox.Show((System.Windows.Forms.IWin32Window)this, LocalizedResources.ResourceText173(), this.productDisplayNameTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                        }
                    }
                    else {
                        System.Windows.Forms.MessageBox.Show((System.Windows.Forms.IWin32Window)this, LocalizedResources.ResourceText174(), this.productDisplayNameTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    }
                }
                else if (this.selectionType == PrivaLio.DirectoryObjectPicker.SelectionDialogType.Service) {
                    string strSvc = string.Empty;
                    // When the box is checked the combo is hidden and the typed display name is
                    // used; otherwise the combo selection is taken.
                    if (this.checkTemplate.Checked) {
                        strSvc = this.txtOU.Text;
                    }
                    else {
                        strSvc = (string)this.cmbPrivModules.SelectedItem;
                    }
                    bool svcInList = false;
                    foreach (System.Windows.Forms.ListViewItem item in this.lvList.Items) {
                        if (strSvc == item.Text) {
                            svcInList = true;
                            break;
                        }
                    }
                    if (!svcInList) {
                        this.lvList.Items.Add(strSvc);
                    }
                    else {
                        svcInList = false;
                        System.Windows.Forms.MessageBox.Show(LocalizedResources.ResourceText183(), this.productDisplayNameTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                    }
                }
                else if (this.selectionType == PrivaLio.DirectoryObjectPicker.SelectionDialogType.Server) {
                    // Server mode reads only the text box and uses the same duplicate check and
                    // message as Service mode.
                    string strSvc = this.txtOU.Text;
                    bool svcInList = false;
                    foreach (System.Windows.Forms.ListViewItem item in this.lvList.Items) {
                        if (strSvc == item.Text) {
                            svcInList = true;
                            break;
                        }
                    }
                    if (!svcInList) {
                        this.lvList.Items.Add(strSvc);
                    }
                    else {
                        svcInList = false;
                        System.Windows.Forms.MessageBox.Show(LocalizedResources.ResourceText183(), this.productDisplayNameTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when text equals, ignoring case, the root's displayName followed by one of
        /// four fixed container suffixes. For example, with displayName "corp.local", the text
        /// "CORP.LOCAL/users" matches "/Users". If the root lookup yields an empty string, the
        /// comparison is against the bare suffixes such as "/Users".
        /// </summary>
        private bool IsRootContainer(string text) {
            string path = this.GetServerDomainName(this.rootADsPath);
            foreach (string str in new string[4] { "/Users", "/Builtin", "/Computers", "/ForeignSecurityPrincipals" }) {
                if (text.ToUpperInvariant() == (path + str).ToUpperInvariant())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps exactly one of the combo and the text box visible, matching the source
        /// selectOUToScan_Click reads in Service mode.
        /// </summary>
        private void checkTemplateChanged(object sender, System.EventArgs e) {
            this.cmbPrivModules.Visible = !this.checkTemplate.Checked;
            this.txtOU.Visible = this.checkTemplate.Checked;
        }

        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The Cancel button's DialogResult also closes the form when it is shown
        /// modally, and the OK button's click runs selectOUToScan_Click, which closes the dialog
        /// only after a new OU is added.
        /// </summary>
        private void InitializeComponent() {
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblTextBox = new System.Windows.Forms.Label();
            this.txtOU = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.lblText = new System.Windows.Forms.Label();
            this.checkTemplate = new System.Windows.Forms.CheckBox();
            this.cmbPrivModules = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            this.btnOk.Location = new System.Drawing.Point(238, 71);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 6;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.selectOUToScan_Click);
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(319, 71);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            this.lblTextBox.Location = new System.Drawing.Point(2, 51);
            this.lblTextBox.Name = "lblTextBox";
            this.lblTextBox.Size = new System.Drawing.Size(351, 17);
            this.lblTextBox.TabIndex = 4;
            this.lblTextBox.Text = "e.g. ou=CITRIX,ou=XENAPP,dc=ellavan,dc=com OR ou=aws-target,dc=ellavan,dc=com";
            this.txtOU.Location = new System.Drawing.Point(5, 27);
            this.txtOU.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.txtOU.Name = "txtOU";
            this.txtOU.Size = new System.Drawing.Size(308, 20);
            this.txtOU.TabIndex = 2;
            this.btnBrowse.AutoSize = true;
            this.btnBrowse.Location = new System.Drawing.Point(319, 25);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(75, 23);
            this.btnBrowse.TabIndex = 3;
            this.btnBrowse.Text = "Browse...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.browse_OU);
            this.lblText.Location = new System.Drawing.Point(2, 8);
            this.lblText.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.lblText.Name = "lblText";
            this.lblText.Size = new System.Drawing.Size(310, 16);
            this.lblText.TabIndex = 0;
            this.lblText.Text = "Enter the object name to select (examples):";
            this.checkTemplate.AutoSize = true;
            this.checkTemplate.Location = new System.Drawing.Point(5, 75);
            this.checkTemplate.Name = "checkTemplate";
            this.checkTemplate.Size = new System.Drawing.Size(152, 17);
            this.checkTemplate.TabIndex = 5;
            this.checkTemplate.Text = "Add service by Display Name";
            this.checkTemplate.UseVisualStyleBackColor = true;
            this.checkTemplate.Visible = false;
            this.checkTemplate.CheckedChanged += new System.EventHandler(this.checkTemplateChanged);
            this.cmbPrivModules.FormattingEnabled = true;
            this.cmbPrivModules.Location = new System.Drawing.Point(12, 27);
            this.cmbPrivModules.Name = "cmbPrivModules";
            this.cmbPrivModules.Size = new System.Drawing.Size(263, 21);
            this.cmbPrivModules.TabIndex = 1;
            this.cmbPrivModules.Visible = false;
            this.AcceptButton = (System.Windows.Forms.IButtonControl)this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = (System.Windows.Forms.IButtonControl)this.btnCancel;
            this.ClientSize = new System.Drawing.Size(399, 100);
            this.Controls.Add((System.Windows.Forms.Control)this.checkTemplate);
            this.Controls.Add((System.Windows.Forms.Control)this.lblText);
            this.Controls.Add((System.Windows.Forms.Control)this.btnBrowse);
            this.Controls.Add((System.Windows.Forms.Control)this.txtOU);
            this.Controls.Add((System.Windows.Forms.Control)this.lblTextBox);
            this.Controls.Add((System.Windows.Forms.Control)this.btnCancel);
            this.Controls.Add((System.Windows.Forms.Control)this.btnOk);
            this.Controls.Add((System.Windows.Forms.Control)this.cmbPrivModules);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectOU";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select Object to Scan";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

namespace PrivaLio.Services {
    /// <summary>
    /// Restarts one service on a given machine by stopping it if it is running, then starting it if
    /// it is stopped or stopping.
    /// </summary>
    public class ServiceRestarter {
        private static readonly int timeoutMilliseconds = 10;
        private System.ServiceProcess.ServiceController m_service;
        private System.TimeSpan timeout;

        public ServiceRestarter() {
            // TimeSpan ticks are 100 ns, so 10 × 600,000,000 = 6,000,000,000 ticks, which is 600
            // seconds: each wait allows up to ten minutes.
            this.timeout = new System.TimeSpan((long)ServiceRestarter.timeoutMilliseconds * 600000000L);
        }

        /// <summary>
        /// The controller is stored in m_service and reused by every step, so calls on one instance
        /// should not overlap. The stop must run before the start check, so a running service ends
        /// up Stopped and is then started.
        /// </summary>
        public void Restart(string serviceName, string machineName) {
            this.setup(new System.ServiceProcess.ServiceController(serviceName, machineName));
            this.stopIfRunning(this.getService());
            this.startIfNotRunning(this.getService());
            this.dispose(this.getService());
        }

        private void stopIfRunning(System.ServiceProcess.ServiceController service) {
            if (service.Status == System.ServiceProcess.ServiceControllerStatus.Running) {
                service.Stop();
                // WaitForStatus throws a System.ServiceProcess.TimeoutException if the state is
                // not reached within the timeout, which ends Restart at that point.
                service.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, this.timeout);
                // Refreshing makes the next Status read report the service's current state instead
                // of a cached value.
                service.Refresh();
            }
        }

        private void startIfNotRunning(System.ServiceProcess.ServiceController service) {
            // StopPending is included so a service still shutting down is started again; a paused
            // service matches neither condition and is left as is.
            if (service.Status == System.ServiceProcess.ServiceControllerStatus.Stopped || service.Status == System.ServiceProcess.ServiceControllerStatus.StopPending) {
                service.Start();
                service.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, this.timeout);
                service.Refresh();
            }
        }

        private void dispose(System.ServiceProcess.ServiceController service) {
            service.Close();
        }

        private void setup(System.ServiceProcess.ServiceController service) {
            this.m_service = service;
        }

        private System.ServiceProcess.ServiceController getService() {
            return this.m_service;
        }
    }
}

namespace PrivaLio.SharedMemory {
    /// <summary>
    /// Polls a progress record through SharedMemoryClass and turns changes into
    /// PercentCompletedChanged events until Check_Progress_and_Status is cleared elsewhere.
    /// </summary>
    public class ReportGenerator {
        /// <summary>
        /// Static, so clearing it stops the polling loop of every ReportGenerator instance at once.
        /// </summary>
        public static bool Check_Progress_and_Status;
        public string pbar_values = string.Empty;
        private SharedMemoryClass sm2;
        /// <summary>
        /// Milliseconds to sleep before each read; zero means the loop polls with no pause.
        /// </summary>
        public int FrequencyOfQueryToPB;

        public delegate void PercentCompletedChangedEventHandler(object sender, PercentCompletedEventArgs e);

        public delegate void GeneratingFinishedEvanthandler(object sender, ReportResultEventArgs e);

        public event PercentCompletedChangedEventHandler PercentCompletedChanged;

        public event GeneratingFinishedEvanthandler GeneratingFinished;

        /// <summary>
        /// Parses a record of the form status#percent#min#max#style. For example
        /// "Scanning#40#0#100#Blocks" gives status "Scanning", 40, 0, 100 and "Blocks". A field
        /// that fails to parse becomes 0. A record with fewer than five fields throws inside the
        /// try and is swallowed; by then any numbers before the missing field are already written,
        /// while status and style keep their old values.
        /// </summary>
        private void Get_Report_Result(ref int PercentCompleted, ref string status, ref int PB_min, ref int PB_max, string pbar, ref string pbstyle) {
            string str = null;
            try {
                // Progressed_Reporting already creates sm2, so the pbar argument only matters when
                // this method runs before that.
                if (this.sm2 == null)
                    this.sm2 = new SharedMemoryClass(pbar);
                if (this.FrequencyOfQueryToPB != 0)
                    System.Threading.Thread.Sleep(this.FrequencyOfQueryToPB);
                str = (string)this.sm2.ReadFromSM<string>();
                if (!string.IsNullOrEmpty(str)) {
                    string[] strArray = str.Split('#');
                    int.TryParse(strArray[1].ToString(), out PercentCompleted);
                    int.TryParse(strArray[2].ToString(), out PB_min);
                    int.TryParse(strArray[3].ToString(), out PB_max);
                    pbstyle = strArray[4].ToString();
                    status = strArray[0];
                }
            }
            catch {
            }
        }

        /// <summary>
        /// Blocks the calling thread until Check_Progress_and_Status is false, then raises
        /// GeneratingFinished once with Succeeded set to true.
        /// </summary>
        public void Progressed_Reporting() {
            int num1 = 0;
            string strB = string.Empty;
            int num2 = 0;
            string status = string.Empty;
            string pbstyle = string.Empty;
            int PB_min = 0;
            int PB_max = 0;
            this.sm2 = new SharedMemoryClass(this.pbar_values);
            this.sm2.BeginUsingShared_File();
            while (PrivaLio.SharedMemory.ReportGenerator.Check_Progress_and_Status) {
                if (PrivaLio.SharedMemory.ReportGenerator.Check_Progress_and_Status)
                    this.Get_Report_Result(ref num2, ref status, ref PB_min, ref PB_max, this.pbar_values, ref pbstyle);
                // The first non-empty status only seeds the comparison state, so no event is
                // raised for the first reading.
                if (string.IsNullOrEmpty(strB))
                    strB = status;
                else if (PrivaLio.SharedMemory.ReportGenerator.Check_Progress_and_Status && (num1 != num2 || strB != status)) {
                    num1 = num2;
                    strB = status;
                    PercentCompletedEventArgs completedEventArgs = new PercentCompletedEventArgs();
                    completedEventArgs.PercentCompleted = num2;
                    completedEventArgs.Status = status;
                    completedEventArgs.PB_min = PB_min;
                    completedEventArgs.PB_max = PB_max;
                    completedEventArgs.pbStyle = pbstyle;
                    // The flag is checked again because another thread may have cleared it since
                    // the read, so no progress is reported after stopping.
                    if (PrivaLio.SharedMemory.ReportGenerator.Check_Progress_and_Status && this.PercentCompletedChanged != null)
                        this.PercentCompletedChanged((object)this, completedEventArgs);
                }
            }
            if (this.GeneratingFinished != null)
                this.GeneratingFinished((object)this, new ReportResultEventArgs(true));
        }
    }

    /// <summary>
    /// Result payload for GeneratingFinished; the only producer in ReportGenerator always reports
    /// success.
    /// </summary>
    public class ReportResultEventArgs {
        public bool Succeeded;

        public ReportResultEventArgs(bool succeeded) {
            this.Succeeded = succeeded;
        }
    }
}
