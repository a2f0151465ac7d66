/*
 * Uploads report definition files to a report server from a modal progress dialog, doing the work
 * on a separate thread. StartSRSConfig stores the server, folder, data source, path and credential
 * values and then shows the dialog. Its Load handler sizes the window for the screen DPI, counts
 * the files to set the progress range, and starts RunUpload. RunUpload connects through SRS_Util,
 * configures a data source for each top-level subfolder and uploads that folder's files through
 * UploadAllReports, reporting through helpers that marshal onto the UI thread. The button sets a
 * cancel flag that the worker polls between steps; on an unauthorized web response the user may
 * enter new credentials and the whole sequence is retried.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace PrivaLio.SRS
{
    public class ReportUploadForm : Form
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float dpiX;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float dpiY;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool uploadStatus = true;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isCanceled;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isCompleted;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int progressStep;

        /// <summary>
        /// Set together with m_ExMessage and m_ExStackTrace in RunUpload's failure branches, for
        /// callers that read them after the dialog closes.
        /// </summary>
        public bool m_ExFlag;

        public string m_ExMessage = string.Empty;

        public string m_ExStackTrace = string.Empty;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Exception exception;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isException;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string serverUrl;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string folderName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string dataSourceName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string rdlFilesPath;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string connectionString;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string userName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string password;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int progressMaximum;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SRS_Util srsUtil;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private System.ComponentModel.IContainer components;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ProgressBar progressBar;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Label descriptionLabel;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Label currentItemCaptionLabel;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Label currentItemLabel;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Button cancelButton;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TextBox errorTextBox;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Label errorCaptionLabel;

        public bool UploadStatus
        {
            get
            {
                return uploadStatus;
            }

            set
            {
                uploadStatus = value;
            }
        }

        /// <summary>
        /// A click also gives the form the button's DialogResult of Cancel. After completion the
        /// handler assigns OK after Close, which is the value StartSRSConfig tests. Before
        /// completion it only disables the button and raises the flag; CheckCanceled re-enables it
        /// on the worker side.
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            if (isCompleted)
            {
                Close();
                DialogResult = DialogResult.OK;
            }
            else
            {
                cancelButton.Enabled = false;
                isCanceled = true;
            }
        }

        public bool IsCanceled
        {
            get
            {
                return isCanceled;
            }
        }

        /// <summary>
        /// Chooses the window height from the DPI: 160 at normal DPI, 192 (160 × 1.2) from 120 DPI,
        /// 237 (160 × 1.48, rounded) from 140 DPI. The non-short-circuit | tests both axes, so dpiX
        /// 120 with dpiY 96 still gives 192.
        /// </summary>
        private void ReportUploadForm_Load(object sender, EventArgs e)
        {
            Graphics g = CreateGraphics();
            dpiX = g.DpiX;
            dpiY = g.DpiY;
            g.Dispose();
            Height = 160;
            if (Convert.ToInt32(dpiX) >= 140 | Convert.ToInt32(dpiY) >= 140)
            {
                Height = Convert.ToInt32(236.8);
            }
            else if (Convert.ToInt32(dpiX) >= 120 | Convert.ToInt32(dpiY) >= 120)
            {
                Height = Convert.ToInt32(192.0);
            }
            else
            {
                Height = 160;
            }
            // Counts the matching files in every subdirectory only to size the progress bar; the
            // uploads themselves enumerate each folder again.
            string[] files = System.IO.Directory.GetFiles(rdlFilesPath, StringLookup.hg(284455172), System.IO.SearchOption.AllDirectories);
            progressBar.Value = 0;
            progressMaximum = files.Length + 3;
            progressBar.Maximum = progressMaximum;
            progressStep = 2;
            cancelButton.Enabled = true;
            cancelButton.Text = StringLookup.hg(284477287);
            // Starts a foreground thread, so the process stays alive until it ends. From here on,
            // every control update must go through the Set helpers below.
            System.Threading.Thread thread = new System.Threading.Thread(RunUpload);
            thread.Start();
        }

        /// <summary>
        /// folderName here is a subfolder name that RunUpload has already stripped of the root, so
        /// rdlPath + folderName rebuilds the full directory. Cancellation is checked before each
        /// file; an early return goes back to RunUpload, which checks the flag again in its own
        /// loop.
        /// </summary>
        public void UploadAllReports(string rdlPath, string folderName, string dataSourceName)
        {
            string[] array = System.IO.Directory.GetFiles(rdlPath + folderName, StringLookup.hg(284455172), System.IO.SearchOption.AllDirectories);
            foreach (string text in array)
            {
                if (CheckCanceled())
                {
                    return;
                }
                string fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(text);
                progressStep = progressStep + 1;
                SetCurrentItem(string.Format(StringLookup.hg(284455672), fileNameWithoutExtension));
                SetProgress(progressStep);
                // The dataSourceName passed in is the composite value built in RunUpload, not the
                // raw name given to StartSRSConfig.
                srsUtil.UploadReportDefintion(rdlPath + folderName + StringLookup.hg(284468373), text, folderName, fileNameWithoutExtension, dataSourceName);
            }
        }

        /// <summary>
        /// When called off the UI thread it re-invokes itself there through Invoke. That call is
        /// synchronous, so the worker waits until the label has changed. The next three helpers
        /// follow the same pattern.
        /// </summary>
        private void SetCurrentItem(string text)
        {
            if (currentItemLabel.InvokeRequired)
            {
                SetCurrentItemDelegate d = SetCurrentItem;
                currentItemLabel.Invoke(d, new object[1]
                {
                    text
                });
            }
            else
            {
                currentItemLabel.Text = text;
            }
        }

        /// <summary>
        /// Grows the form so that the error box, placed below the button, becomes visible. It uses
        /// the same DPI factors as Load: 300, 360 (300 × 1.2) or 444 (300 × 1.48).
        /// </summary>
        private void ShowError(string text)
        {
            if (errorTextBox.InvokeRequired)
            {
                ShowErrorDelegate d = ShowError;
                errorTextBox.Invoke(d, new object[1]
                {
                    text
                });
            }
            else
            {
                errorTextBox.Text = text;
                Height = 300;
                if (Convert.ToInt32(dpiX) >= 140 | Convert.ToInt32(dpiY) >= 140)
                {
                    Height = Convert.ToInt32(444.0);
                }
                else if (Convert.ToInt32(dpiX) >= 120 | Convert.ToInt32(dpiY) >= 120)
                {
                    Height = Convert.ToInt32(360.0);
                }
                else
                {
                    Height = 300;
                }
            }
        }

        /// <summary>
        /// showClose picks the caption used once the work has ended; enabled is true on every call
        /// shown here.
        /// </summary>
        private void SetCancelButton(bool enabled, bool showClose)
        {
            if (cancelButton.InvokeRequired)
            {
                SetCancelButtonDelegate d = SetCancelButton;
                cancelButton.Invoke(d, new object[2]
                {
                    enabled,
                    showClose
                });
            }
            else
            {
                cancelButton.Enabled = enabled;
                cancelButton.Text = (showClose ? StringLookup.hg(284455654) : StringLookup.hg(284477287));
            }
        }

        private void SetProgress(int value)
        {
            if (progressBar.InvokeRequired)
            {
                SetProgressDelegate d = SetProgress;
                // Invokes through the form rather than the bar; both belong to the same UI thread.
                Invoke(d, new object[1]
                {
                    value
                });
            }
            else
            {
                progressBar.Value = value;
            }
        }

        /// <summary>
        /// Returns true with side effects: it shows the cancelled message and turns the button into
        /// an enabled close button. Callers therefore use it only where they stop on true.
        /// </summary>
        private bool CheckCanceled()
        {
            if (isCanceled)
            {
                SetCurrentItem(StringLookup.hg(284455642));
                SetCancelButton(enabled: true, showClose: true);
            }
            return isCanceled;
        }

        /// <summary>
        /// The while loop repeats only after the user answers Yes to the unauthorized prompt.
        /// Success, a final failure or a cancel break out of it, or return from the method.
        /// </summary>
        private void RunUpload()
        {
            CredentialFormOnePass credentialFormOnePass = null;
            string[] folders = null;
            DialogResult dialogResult = DialogResult.None;
            bool flag = true;
            while (flag)
            {
                try
                {
                    isException = false;
                    exception = null;
                    uploadStatus = true;
                    // Set only by the unauthorized prompt. If the credential dialog is not
                    // confirmed, the old credentials stay and the retry still proceeds, because
                    // dialogResult goes back to None.
                    if (dialogResult == DialogResult.Yes)
                    {
                        credentialFormOnePass = new CredentialFormOnePass(StringLookup.hg(284455626), string.Empty)
                        {
                            Text = StringLookup.hg(284455571),
                            BtmLabel = false,
                            WarnAboutWrongCreds = false
                        };
                        if (credentialFormOnePass.ShowDialog(this) == DialogResult.OK)
                        {
                            userName = credentialFormOnePass.ctrlUserName.Text;
                            password = credentialFormOnePass.ctrlPasswd.Text;
                        }
                        dialogResult = DialogResult.None;
                    }
                    if (dialogResult == DialogResult.None)
                    {
                        // Replace removes every occurrence of the root path, leaving each folder's
                        // name relative to rdlFilesPath for the data source and upload calls.
                        folders = System.IO.Directory.GetDirectories(rdlFilesPath, StringLookup.hg(284471224), System.IO.SearchOption.TopDirectoryOnly);
                        for (int i = 0; i < folders.Length; i++)
                        {
                            folders[i] = folders[i].Replace(rdlFilesPath, string.Empty);
                        }
                        SetCurrentItem(UiMessages.xw());
                        srsUtil = new SRS_Util();
                        SetProgress(1);
                        if (CheckCanceled())
                        {
                            break;
                        }
                        SetCurrentItem(UiMessages.xv());
                        srsUtil.Connect(serverUrl, userName, password);
                        if (CheckCanceled())
                        {
                            break;
                        }
                        SetProgress(2);
                        foreach (string folder in folders)
                        {
                            srsUtil.DirFlg = false;
                            SetCurrentItem(StringLookup.hg(284455534));
                            srsUtil.ConfigureDataSource(dataSourceName, folder, folderName, connectionString, userName, password);
                            if (CheckCanceled())
                            {
                                return;
                            }
                            SetCurrentItem(StringLookup.hg(284455500));
                            // The data source argument joins the folder and dataSourceName with a
                            // lookup string instead of passing the plain name.
                            UploadAllReports(rdlFilesPath, folder, StringLookup.hg(284463610) + folder + StringLookup.hg(284463610) + dataSourceName);
                        }
                        // Reached only when every folder finished without a cancel or an
                        // exception; isCompleted switches the button to close with OK.
                        SetCurrentItem(StringLookup.hg(284455476));
                        SetProgress(progressMaximum);
                        SetCancelButton(enabled: true, showClose: true);
                        isCompleted = true;
                    }
                    flag = false;
                }
                catch (Exception ex)
                {
                    // A WebException carrying a 401 response asks whether to retry with other
                    // credentials. Any other exception, or a No answer, ends the worker with the
                    // failure state recorded.
                    System.Net.WebException ex2 = ex as System.Net.WebException;
                    if (ex2 != null)
                    {
                        System.Net.HttpWebResponse httpWebResponse = (System.Net.HttpWebResponse)ex2.Response;
                        Trace.TraceError(StringLookup.hg(284455436) + ex2.Message);
                        Trace.TraceError(StringLookup.hg(284455930) + ex2.StackTrace);
                        if (httpWebResponse != null && httpWebResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            dialogResult = MessageBox.Show(this, StringLookup.hg(284455901), StringLookup.hg(284464359), MessageBoxButtons.YesNo, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                        }
                        // After a Yes nothing here runs, flag stays true and the loop shows the
                        // credential dialog next. A web error without 401 keeps dialogResult at
                        // None and fails.
                        if (dialogResult == DialogResult.No | dialogResult == DialogResult.None)
                        {
                            SetCurrentItem(StringLookup.hg(284464359));
                            SetProgress(progressMaximum);
                            ShowError(ex.Message);
                            SetCancelButton(enabled: true, showClose: true);
                            isCompleted = false;
                            m_ExFlag = true;
                            m_ExMessage = ex.Message;
                            m_ExStackTrace = ex.StackTrace;
                            UploadStatus = false;
                            exception = ex;
                            isException = true;
                            flag = false;
                            srsUtil.Dispose();
                        }
                    }
                    else
                    {
                        SetCurrentItem(StringLookup.hg(284464359));
                        SetProgress(progressMaximum);
                        ShowError(ex.Message);
                        SetCancelButton(enabled: true, showClose: true);
                        isCompleted = false;
                        m_ExFlag = true;
                        m_ExMessage = ex.Message;
                        m_ExStackTrace = ex.StackTrace;
                        UploadStatus = false;
                        exception = ex;
                        isException = true;
                        flag = false;
                        srsUtil.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// The fields must be set before ShowDialog because the Load handler reads rdlFilesPath.
        /// Resetting both flags lets the same instance be shown again. Returns true only when the
        /// dialog ends with OK, that is after a completed run closed by the button.
        /// </summary>
        public bool StartSRSConfig(IWin32Window parent, string serverURL, string folderName, string dataSourceName, string rdlFilesPath, string connectionString, string userName, string password)
        {
            isCompleted = false;
            isCanceled = false;
            serverUrl = serverURL;
            this.folderName = folderName;
            this.dataSourceName = dataSourceName;
            this.rdlFilesPath = rdlFilesPath;
            this.connectionString = connectionString;
            this.userName = userName;
            this.password = password;
            return ShowDialog(parent) == DialogResult.OK;
        }

        public bool IsException
        {
            get
            {
                return isException;
            }
        }

        public Exception Except
        {
            get
            {
                return exception;
            }
        }

        private void ReportUploadForm_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            progressBar = new ProgressBar();
            descriptionLabel = new Label();
            currentItemCaptionLabel = new Label();
            currentItemLabel = new Label();
            cancelButton = new Button();
            errorTextBox = new TextBox();
            errorCaptionLabel = new Label();
            SuspendLayout();
            progressBar.Location = new System.Drawing.Point(15, 59);
            progressBar.Maximum = 0;
            progressBar.Name = StringLookup.hg(284455804);
            progressBar.Size = new System.Drawing.Size(308, 23);
            progressBar.Step = 1;
            progressBar.TabIndex = 0;
            descriptionLabel.AutoSize = true;
            descriptionLabel.Location = new System.Drawing.Point(12, 9);
            descriptionLabel.Name = StringLookup.hg(284481580);
            descriptionLabel.Size = new System.Drawing.Size(239, 13);
            descriptionLabel.TabIndex = 1;
            descriptionLabel.Text = StringLookup.hg(284455790);
            currentItemCaptionLabel.AutoSize = true;
            currentItemCaptionLabel.Location = new System.Drawing.Point(12, 32);
            currentItemCaptionLabel.Name = StringLookup.hg(284479762);
            currentItemCaptionLabel.Size = new System.Drawing.Size(67, 13);
            currentItemCaptionLabel.TabIndex = 2;
            currentItemCaptionLabel.Text = StringLookup.hg(284443984);
            currentItemLabel.AutoEllipsis = true;
            currentItemLabel.Location = new System.Drawing.Point(85, 32);
            currentItemLabel.Name = StringLookup.hg(284455735);
            currentItemLabel.Size = new System.Drawing.Size(238, 13);
            currentItemLabel.TabIndex = 3;
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new System.Drawing.Point(136, 96);
            cancelButton.Name = StringLookup.hg(284481628);
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.TabIndex = 4;
            cancelButton.Text = StringLookup.hg(284477287);
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += CancelButton_Click;
            errorTextBox.Location = new System.Drawing.Point(15, 153);
            errorTextBox.Multiline = true;
            errorTextBox.Name = StringLookup.hg(284455705);
            errorTextBox.ReadOnly = true;
            errorTextBox.ScrollBars = ScrollBars.Vertical;
            errorTextBox.Size = new System.Drawing.Size(308, 104);
            errorTextBox.TabIndex = 5;
            errorCaptionLabel.AutoSize = true;
            errorCaptionLabel.Location = new System.Drawing.Point(15, 134);
            errorCaptionLabel.Name = StringLookup.hg(284455687);
            errorCaptionLabel.Size = new System.Drawing.Size(67, 13);
            errorCaptionLabel.TabIndex = 6;
            errorCaptionLabel.Text = StringLookup.hg(284456173);
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(337, 269);
            Controls.Add(errorCaptionLabel);
            Controls.Add(errorTextBox);
            Controls.Add(cancelButton);
            Controls.Add(currentItemLabel);
            Controls.Add(currentItemCaptionLabel);
            Controls.Add(descriptionLabel);
            Controls.Add(progressBar);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = StringLookup.hg(284456152);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = StringLookup.hg(284443923);
            base.Load += ReportUploadForm_Load;
            base.FormClosing += ReportUploadForm_FormClosing;
            ResumeLayout(performLayout: false);
            PerformLayout();
        }

        public ReportUploadForm()
        {
            InitializeComponent();
            SystemMenuHelper.SetCloseButtonEnabled(this, false);
        }

        /// <summary>
        /// Each signature matches its helper, so a helper can re-invoke itself on the UI thread
        /// with the same arguments.
        /// </summary>
        private delegate void ShowErrorDelegate(string text);

        private delegate void SetCancelButtonDelegate(bool enabled, bool showClose);

        private delegate void SetCurrentItemDelegate(string text);

        private delegate void SetProgressDelegate(int value);
    }
}
