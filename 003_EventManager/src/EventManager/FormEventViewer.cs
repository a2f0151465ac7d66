/*
 * Exports events stored in a repository as gzip-compressed *.adevt files into one binary .evt
 * file, for a chosen profile, computer, event log and day range. Choosing a profile sets the
 * repository path and fills the computer list, and choosing a computer scans its *.adevt file
 * names to fill the log list. An export runs ProcessLogFiles twice: first in counting mode to size
 * the progress bar, then from RunTask in writing mode, which feeds each decompressed line to
 * EvtFile and sets taskDone, which ExportEvents waits on. A cancel flag guarded by a mutex stops
 * the read loop. In quiet mode the static param_ fields supply the selections, and the export
 * starts from LoadServers with trace output instead of dialogs.
 */
namespace EventManager
{
    using ELMLib;
    using LogonSessionManagement.Events;
    using PrivaLio;
    using RepositoryLib;
    using sessioninterfaces;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Security.Principal;
    using System.Threading;
    using System.Windows.Forms;

    public partial class FormEventViewer : Form, ILongTask
    {
        /// <summary>
        /// Guards cancelled. SetCancelled and IsCancelled each take and release it around a single
        /// write or read of the flag.
        /// </summary>
        private readonly Mutex cancelMutex = new Mutex();
        /// <summary>
        /// ExportEvents clears it before the write pass and RunTask sets it once ProcessLogFiles
        /// returns. ExportEvents blocks on it, so its messages see the final errorMessage and
        /// progressBar.max.
        /// </summary>
        private readonly ManualResetEvent taskDone = new ManualResetEvent(false);
        public static string Quiet_Mode_Rep_Provider;
        /// <summary>
        /// Set true whenever no computer, no *.adevt file or no event log is found, and set false
        /// once computers are listed.
        /// </summary>
        public static bool no_data;
        /// <summary>
        /// Quiet-mode inputs for the day range, target file, computer and log. param_Event_log uses
        /// '%' where the log list shows '\'.
        /// </summary>
        public static DateTime param_date1;
        public static DateTime param_date2;
        public static string param_file_path;
        public static string param_SERVER_NAME;
        public static string param_Event_log;
        /// <summary>
        /// When true, selections come from the param_ fields, dialogs become trace messages, and
        /// export starts as soon as LoadServers fills the lists.
        /// </summary>
        public static readonly bool Quiet_Mode_Rep_Creating;
        private List<string> fileList = new List<string>();
        /// <summary>
        /// Holds the message of an exception thrown by the write pass in RunTask. Non-empty text is
        /// shown instead of the success message.
        /// </summary>
        private string errorMessage = string.Empty;
        /// <summary>
        /// Created anew for each export. Its max first holds the count from the counting pass and
        /// is reset to 0 when nothing was written.
        /// </summary>
        private ProgressBarF progressBar;
        /// <summary>
        /// Together with the four fields below, a snapshot of the export target and range taken by
        /// ExportEvents for ProcessLogFiles to read.
        /// </summary>
        private string eventLogName = string.Empty;
        private string exportFilePath = string.Empty;
        private bool cancelled;
        private DateTime exportFrom;
        private DateTime exportTo;
        /// <summary>
        /// Created on first use and collects each exported path that exists after the export.
        /// </summary>
        private List<string> exportedFiles;
        private string repositoryPath;
        /// <summary>
        /// Index-aligned with cbxProfile items, because FillProfiles adds one item per task in the
        /// same order.
        /// </summary>
        private List<TaskInfo> tasks = new List<TaskInfo>();
        /// <summary>
        /// Keyed by the encoded TaskInfo.Profile. Displayed names are converted back with
        /// ConvertNormalToEncodedManObjName before each lookup.
        /// </summary>
        private Dictionary<string, LogsInfoManager> logsInfoManagers = new Dictionary<string, LogsInfoManager>();
        /// <summary>
        /// Decoded profile name of the current selection, set in OnProfileChanged.
        /// </summary>
        private string profileName;
        private string serverName;
        private readonly IHealthDataProvider healthProvider;
        /// <summary>
        /// Working directory handed to GzipFileReader when files are decompressed.
        /// </summary>
        private string tempDir;
        private Button btnCancel;
        private Button btnOk;
        private ComboBox comboBoxServer;
        private Label lblProfile;
        private IContainer components = null;
        private Label lblServer;
        private Label label2;
        private Label label3;
        private ComboBox cbxProfile;
        private ComboBox comboBoxEventLog;
        private DateTimePicker dateTimePicker1;
        private DateTimePicker dateTimePicker2;
        private Label label1;
        private ToolTip toolTip;
        private Label label4;

        public FormEventViewer(List<TaskInfo> tasksInfo, string profile, IHealthDataProvider healthProvider, string tempDir)
        {
            this.InitializeComponent();
            // The start picker moves back two days. After OnExportClick truncates both pickers,
            // the default range runs from midnight two days ago to 23:59:59 today.
            this.dateTimePicker1.Value = this.dateTimePicker1.Value.AddDays(-2.0);
            this.tasks = tasksInfo;
            this.healthProvider = healthProvider;
            this.tempDir = tempDir;
            // With no tasks, cbxProfile stays empty, and UpdateOkButton disables OK because the
            // server and log texts are empty. Setting SelectedIndex fires OnProfileChanged, which
            // cascades into LoadServers and OnServerChanged.
            if (tasksInfo.Count > 0)
            {
                this.LoadLogsInfo();
                this.FillProfiles();
                this.cbxProfile.SelectedIndex = 0;
            }
            this.UpdateOkButton();
            if (!string.IsNullOrEmpty(profile))
            {
                // Each matching task is selected in turn, so the last task whose decoded profile
                // equals profile wins. Index i is valid in cbxProfile because FillProfiles added
                // the items in task order.
                for (int i = 0; i < tasksInfo.Count; i++)
                {
                    if (Shared_Methods.ConvertEncodedManObjNameToNormal(tasksInfo[i].Profile) == profile)
                    {
                        this.cbxProfile.SelectedIndex = i;
                    }
                }
            }
        }

        /// <summary>
        /// Clears both lists and lists the computers of the current repository. Selecting index 0
        /// fires OnServerChanged, which fills the event logs. Any exception is shown in a message
        /// box and sets no_data.
        /// </summary>
        private void LoadServers()
        {
            try
            {
                this.comboBoxServer.Items.Clear();
                this.comboBoxEventLog.Items.Clear();
                List<string> list = RepositoryLib.Repository.GetComputers(this.repositoryPath);
                if (list.Count == 0)
                {
                    FormEventViewer.no_data = true;
                    Trace.TraceInformation("Failed to determine list of IP from repository " + this.repositoryPath);
                }
                else
                {
                    Trace.TraceInformation(list.Count.ToString(CultureInfo.InvariantCulture) + " IP's has been determined from repository " + this.repositoryPath);
                    foreach (string str in list)
                    {
                        this.comboBoxServer.Items.Add(str);
                    }
                    FormEventViewer.no_data = false;
                    this.comboBoxServer.SelectedIndex = 0;
                }
                // IndexOf returns -1 for a name not in a list, which leaves that list with no
                // selection. The export is then started directly with a null sender.
                if (FormEventViewer.Quiet_Mode_Rep_Creating)
                {
                    this.dateTimePicker1.Value = FormEventViewer.param_date1;
                    this.dateTimePicker2.Value = FormEventViewer.param_date2;
                    this.comboBoxServer.SelectedIndex = this.comboBoxServer.Items.IndexOf(FormEventViewer.param_SERVER_NAME);
                    // '%' becomes '\' to match the form in which OnServerChanged lists log names.
                    this.comboBoxEventLog.SelectedIndex = this.comboBoxEventLog.Items.IndexOf(FormEventViewer.param_Event_log.Replace("%", "\\"));
                    this.OnExportClick(null, null);
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                FormEventViewer.no_data = true;
            }
        }

        /// <summary>
        /// Adds decoded names in task order, so a combo index equals a task index. OnProfileChanged
        /// relies on this.
        /// </summary>
        private void FillProfiles()
        {
            foreach (TaskInfo info in this.tasks)
            {
                this.cbxProfile.Items.Add(Shared_Methods.ConvertEncodedManObjNameToNormal(info.Profile));
            }
        }

        /// <summary>
        /// Builds one LogsInfoManager per task and loads it for every computer in that task's
        /// repository. Dictionary.Add throws ArgumentException if two tasks share a profile key,
        /// and nothing here catches it.
        /// </summary>
        private void LoadLogsInfo()
        {
            foreach (TaskInfo info in this.tasks)
            {
                this.logsInfoManagers.Add(info.Profile, new LogsInfoManager(info.FullRepositoryPath, this.healthProvider));
                foreach (string str in RepositoryLib.Repository.GetComputers(info.FullRepositoryPath))
                {
                    this.logsInfoManagers[info.Profile].Load(str);
                }
            }
        }

        /// <summary>
        /// Only raises the flag. ProcessLogFiles checks it before each line it reads.
        /// </summary>
        public void CancelTask()
        {
            this.SetCancelled();
        }

        private bool IsCancelled()
        {
            this.cancelMutex.WaitOne();
            bool cancelled = this.cancelled;
            this.cancelMutex.ReleaseMutex();
            return cancelled;
        }

        /// <summary>
        /// The computer directory is the repository path, a string from EncodedStringTable and the
        /// computer name. If that directory is missing, the method returns before the log list is
        /// cleared.
        /// </summary>
        private void OnServerChanged(object sender, EventArgs e)
        {
            if (this.comboBoxServer.SelectedIndex >= 0)
            {
                this.serverName = this.comboBoxServer.SelectedItem.ToString();
            }
            string serverDirectory = string.Concat(this.repositoryPath, EncodedStringTable.GetString(-1020372286), this.comboBoxServer.Text);
            if (!Directory.Exists(serverDirectory))
            {
                return;
            }
            string[] files = Directory.GetFiles(serverDirectory, "*.adevt", SearchOption.TopDirectoryOnly);
            this.comboBoxEventLog.Items.Clear();
            // With no event files, the log list stays empty and OK is disabled.
            if (files.Length == 0)
            {
                FormEventViewer.no_data = true;
                this.btnOk.Enabled = false;
                return;
            }
            string logName = null;
            uint firstRecord = 0;
            uint lastRecord = 0;
            DateTime firstDate = default(DateTime);
            DateTime lastDate = default(DateTime);
            foreach (string path in files)
            {
                try
                {
                    string server = this.comboBoxServer.Text;
                    string fileName = Path.GetFileName(path);
                    // GetOldFileName maps the stored name to a name that ParseEventFileName can
                    // read. An empty result falls back to the full path.
                    fileName = this.logsInfoManagers[Shared_Methods.ConvertNormalToEncodedManObjName(this.cbxProfile.SelectedItem.ToString())].GetOldFileName(fileName, this.comboBoxServer.SelectedItem.ToString());
                    if (string.IsNullOrEmpty(fileName))
                    {
                        fileName = path;
                    }
                    // The exception raised on a parse failure is caught below: that file is traced
                    // and skipped, and the loop goes on with the remaining files.
                    if (!SafeRepository.ParseEventFileName(fileName, server, out logName, out firstRecord, out firstDate, out lastRecord, out lastDate))
                    {
                        throw new ArgumentException(server, fileName);
                    }
                    // Stored log names use '%' where the list shows '\'.
                    logName = logName.Replace("%", "\\");
                    if (!this.comboBoxEventLog.Items.Contains(logName))
                    {
                        this.comboBoxEventLog.Items.Add(logName);
                    }
                    // Reselects the first entry on every file, which fires OnEventLogChanged each
                    // time.
                    this.comboBoxEventLog.SelectedIndex = 0;
                }
                catch (Exception exception)
                {
                    Trace.TraceError(EncodedStringTable.GetString(-1020376222) + exception.ToString());
                }
            }
            // UpdateOkButton runs only when the sending control has no Tag.
            if ((sender as Control).Tag == null)
            {
                this.UpdateOkButton();
            }
        }

        private void OnExportClick(object sender, EventArgs e)
        {
            // An empty log list marks no data and disables OK instead of exporting.
            if (this.comboBoxEventLog.Items.Count == 0)
            {
                FormEventViewer.no_data = true;
                this.btnOk.Enabled = false;
            }
            else
            {
                // From becomes midnight of the start day. To becomes the next midnight minus one
                // second, so for any day the range ends at 23:59:59 and a one-day range covers the
                // whole day.
                this.dateTimePicker1.Value = this.TruncateToDate(this.dateTimePicker1.Value);
                DateTime dateTime = this.TruncateToDate(this.dateTimePicker2.Value.AddDays(1.0));
                this.dateTimePicker2.Value = dateTime.Subtract(new TimeSpan(0, 0, 1));
                // A negative span means the end day is before the start day. The error is reported
                // and nothing is exported.
                if ((this.dateTimePicker2.Value - this.dateTimePicker1.Value).Ticks < 0L)
                {
                    if (FormEventViewer.Quiet_Mode_Rep_Creating)
                    {
                        Trace.TraceError("Error : " + ResourceStrings.GetString17());
                    }
                    else
                    {
                        MessageBox.Show(ResourceStrings.GetString17(), ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
                else
                {
                    string fileName;
                    SaveFileDialog dialog = new SaveFileDialog();
                    dialog.Filter = "(*.evt)|*.evt";
                    dialog.Title = Messages.GetMessage015();
                    // The default name is built from the computer, the log (with '/' turned into
                    // '-') and the range.
                    dialog.FileName = Funcs.EvtFileName(this.comboBoxServer.Text, this.comboBoxEventLog.Text.Replace('/', '-'), this.dateTimePicker1.Value, this.dateTimePicker2.Value) + ".evt";
                    try
                    {
                        if (FormEventViewer.Quiet_Mode_Rep_Creating)
                        {
                            // Quiet mode writes straight to param_file_path without showing the
                            // dialog.
                            this.ExportEvents(FormEventViewer.param_file_path);
                        }
                        else if (DialogResult.OK == dialog.ShowDialog())
                        {
                            this.ExportEvents(dialog.FileName);
                        }

                    }
                    catch (Exception exception1)
                    {
                        Exception exception = exception1;
                        Trace.TraceError(exception.StackTrace);
                        if (!FormEventViewer.Quiet_Mode_Rep_Creating)
                        {
                            MessageBox.Show(exception.Message, ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                        else
                        {
                            Trace.TraceError("Error : " + exception.Message);
                        }
                        return;
                    }
                    // The file name comes from the dialog, so in quiet mode it is the default
                    // name. It is recorded and opened only if a file by that name exists.
                    fileName = dialog.FileName;
                    if (this.exportedFiles == null)
                    {
                        this.exportedFiles = new List<string>();
                    }
                    if (!File.Exists(fileName))
                    {
                        return;
                    }
                    this.exportedFiles.Add(fileName);
                    try
                    {
                        if (!FormEventViewer.Quiet_Mode_Rep_Creating)
                        {
                            // Opens the exported file in the report viewer, outside quiet mode
                            // only.
                            Reporting.ReportViewApplicationRun(fileName);
                        }
                    }
                    catch (Exception exception2)
                    {
                        Exception exception3 = exception2;
                        MessageBox.Show(exception3.Message, ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
            }
        }

        /// <summary>
        /// Snapshots the selection, runs the counting pass to size the progress bar, hands the
        /// write pass to the progress bar and waits for it, then reports the outcome. A failure is
        /// traced and shown.
        /// </summary>
        private void ExportEvents(string file)
        {
            string text1 = "Start exporting events from " + this.dateTimePicker1.Value.ToString() + " to " + this.dateTimePicker2.Value.ToString();
            Trace.TraceInformation(text1);
            try
            {
                // Resets the event so the later WaitOne blocks until RunTask finishes this export,
                // not an earlier one.
                this.taskDone.Reset();
                // Each '%' in the target path becomes '_' for writing, but the delete below still
                // uses the path as given.
                this.exportFilePath = file.Replace('%', '_');
                this.eventLogName = this.comboBoxEventLog.Text;
                this.exportFrom = this.dateTimePicker1.Value;
                this.exportTo = this.dateTimePicker2.Value;
                this.errorMessage = string.Empty;
                this.cancelled = false;
                // In quiet mode progress goes to a provider variable instead of a visible bar.
                if (FormEventViewer.Quiet_Mode_Rep_Creating)
                {
                    ProgressBarF.ExportToSharedMemory_Progress = true;
                    this.progressBar = new ProgressBarF();
                    this.progressBar.pbar_Export_Data_Variable_Name = Shared_Methods.GetProviderVariable(eSessionProvider.PBAR_EXPORT_EVT);
                }
                else
                {
                    this.progressBar = new ProgressBarF(true);
                }
                this.progressBar.min = 0;
                // Counting pass: the sum of the record-number spans of the matching files, used
                // only as the progress maximum.
                this.progressBar.max = this.ProcessLogFiles(true);
                this.progressBar.current = 0;
                this.progressBar.title = Messages.GetMessage027();
                this.progressBar.currentText = ResourceStrings.GetString21();
                ELM_reporting.Quiet_mode_Reporting = FormEventViewer.Quiet_Mode_Rep_Creating;
                // The write pass starts only for a nonzero count. Do receives this form as the
                // ILongTask, and WaitOne returns once RunTask sets taskDone.
                if (this.progressBar.max != 0)
                {
                    this.progressBar.Do(this);
                    this.taskDone.WaitOne();
                }
                // max is 0 either from the count or because the write pass reset it when no record
                // was written. The target file is deleted and the user is told of cancellation or
                // of no events.
                if (this.progressBar.max == 0)
                {
                    File.Delete(file);
                    if (!FormEventViewer.Quiet_Mode_Rep_Creating)
                    {
                        MessageBox.Show(this.progressBar.doCancel ? ResourceStrings.GetString34() : ResourceStrings.GetString19(), ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
                else
                {
                    // Reports an error message first, then cancellation, then success.
                    this.progressBar = null;
                    if (!FormEventViewer.Quiet_Mode_Rep_Creating)
                    {
                        if (this.errorMessage.Length <= 0)
                        {
                            if (!this.IsCancelled())
                            {
                                MessageBox.Show(ResourceStrings.GetString20(), ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            }
                            else
                            {
                                MessageBox.Show(ResourceStrings.GetString18(), ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            }
                        }
                        else
                        {
                            MessageBox.Show(this.errorMessage, ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                    }
                    else if (this.errorMessage.Length > 0)
                    {
                        Trace.TraceError("Error:" + this.errorMessage);
                    }
                }
            }
            catch (Exception exception)
            {
                Trace.TraceError(exception.StackTrace);
                MessageBox.Show(exception.Message, ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Scans the selected computer's *.adevt files and keeps those whose log name and period
        /// match the snapshot. In counting mode it sums record spans. In writing mode it
        /// decompresses each matching file into an EvtFile and returns the number of lines read. A
        /// failing file is traced and skipped.
        /// </summary>
        private int ProcessLogFiles(bool countOnly)
        {
            EvtFile file = null;
            if (!countOnly)
            {
                file = new EvtFile(this.exportFilePath, this.exportFrom.ToUniversalTime(), this.exportTo.ToUniversalTime());
            }
            string[] files = Directory.GetFiles(string.Concat(this.repositoryPath, EncodedStringTable.GetString(-1020372286), this.comboBoxServer.Text), "*.adevt", SearchOption.TopDirectoryOnly);
            int count = 0;
            int processed = 0;
            string logName = null;
            uint firstRecord = 0;
            uint lastRecord = 0;
            DateTime firstDate = default(DateTime);
            DateTime lastDate = default(DateTime);
            for (int i = 0; i < files.Length; i++)
            {
                try
                {
                    string server = this.comboBoxServer.Text;
                    string fileName = Path.GetFileName(files[i]);
                    // Uses profileName and serverName, captured from the selection events, for the
                    // lookup.
                    fileName = this.logsInfoManagers[Shared_Methods.ConvertNormalToEncodedManObjName(this.profileName)].GetOldFileName(fileName, this.serverName);
                    if (string.IsNullOrEmpty(fileName))
                    {
                        fileName = files[i];
                    }
                    if (!SafeRepository.ParseEventFileName(fileName, server, out logName, out firstRecord, out firstDate, out lastRecord, out lastDate))
                    {
                        throw new ArgumentException(server, fileName);
                    }
                    // A file matches when its log name equals eventLogName, ignoring case, and its
                    // period, converted to local time, overlaps the range. Either file endpoint
                    // must lie in the range, or either range endpoint in the file's span. For
                    // example, a file covering days 3 to 10 matches a range of days 5 to 6 only
                    // through the last two tests.
                    if ((String.Compare(logName, this.eventLogName, true) == 0) && (RepositoryLib.Repository.IsDateBetween(firstDate.ToLocalTime(), this.exportFrom, this.exportTo) || (RepositoryLib.Repository.IsDateBetween(lastDate.ToLocalTime(), this.exportFrom, this.exportTo) || (RepositoryLib.Repository.IsDateBetween(this.exportFrom, firstDate.ToLocalTime(), lastDate.ToLocalTime()) || RepositoryLib.Repository.IsDateBetween(this.exportTo, firstDate.ToLocalTime(), lastDate.ToLocalTime())))))
                    {
                        if (countOnly)
                        {
                            // A file with records 100 to 150 adds 50. A file whose first and last
                            // record are equal adds 1 only while count is still 0, and 0 after
                            // that.
                            count += (int)((lastRecord - firstRecord) + ((lastRecord == firstRecord) && (count == 0) ? ((uint)1) : ((uint)0)));
                        }
                        else
                        {
                            GzipFileReader gzipReader = new GzipFileReader(files[i], this.tempDir);
                            StreamReader reader = new StreamReader(gzipReader.OpenDecompressed());
                            // Every line read counts toward processed, including lines that
                            // AddLogRecord drops by date, so progress follows lines read.
                            while (!reader.EndOfStream && !this.IsCancelled())
                            {
                                this.progressBar.ShowProgress(++processed);
                                file.AddLogRecord(reader.ReadLine());
                            }
                            reader.Close();
                            gzipReader.Close2();
                        }
                    }
                }
                catch (Exception exception)
                {
                    Trace.TraceWarning("Error: Failed to parse file with event {0}. Event will be skipped:{1}", new object[] { files[i], exception.ToString() });
                }
            }
            // A counter not past 1 means no record was written, so max is set to 0 and
            // ExportEvents deletes the file. Close then writes the trailer and the header.
            if (file != null)
            {
                if (file.m_uCurRN <= 1)
                {
                    this.progressBar.max = 0;
                }
                file.Close();
            }
            if (!countOnly)
            {
                return processed;
            }
            return count;
        }

        /// <summary>
        /// Owner drawing lets OnEventLogDrawItem show a tooltip for log names too long to read in
        /// the list.
        /// </summary>
        private void OnFormLoad(object sender, EventArgs e)
        {
            this.comboBoxEventLog.DrawMode = DrawMode.OwnerDrawFixed;
            this.comboBoxEventLog.DrawItem += new DrawItemEventHandler(this.OnEventLogDrawItem);
            this.comboBoxEventLog.DropDownClosed += new EventHandler(this.HideToolTip);
            this.comboBoxEventLog.SelectedIndexChanged += new EventHandler(this.OnEventLogChanged);
        }

        private void OnProfileChanged(object sender, EventArgs e)
        {
            if (this.cbxProfile.SelectedIndex >= 0)
            {
                this.repositoryPath = this.tasks[this.cbxProfile.SelectedIndex].FullRepositoryPath;
                this.profileName = this.cbxProfile.SelectedItem.ToString();
            }
            this.LoadServers();
            this.UpdateOkButton();
        }

        /// <summary>
        /// Formats the date with the current culture's short date pattern, appends midnight and
        /// parses the result back, giving the start of that day.
        /// </summary>
        private DateTime TruncateToDate(DateTime time)
        {
            return Convert.ToDateTime(time.Date.Date.ToShortDateString() + " 0:00:00");
        }

        /// <summary>
        /// Draws the selected item in white over the highlight and the others in black. A selected
        /// name longer than 43 characters gets a tooltip below it, and a shorter selected name
        /// hides the tooltip.
        /// </summary>
        private void OnEventLogDrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index >= 0)
            {
                string itemText = this.comboBoxEventLog.GetItemText(this.comboBoxEventLog.Items[e.Index]);
                e.DrawBackground();
                bool selected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
                Brush brush = selected ? Brushes.White : Brushes.Black;
                e.Graphics.DrawString(itemText, e.Font, brush, new Point(e.Bounds.X, e.Bounds.Y));
                if (selected && (itemText.Length > 0x2b))
                {
                    this.toolTip.Show(itemText, this.comboBoxEventLog, e.Bounds.Left, e.Bounds.Bottom);
                }
                else if (selected && (itemText.Length <= 0x2b))
                {
                    this.toolTip.Hide(this.comboBoxEventLog);
                }
            }
        }

        private void HideToolTip(object sender, EventArgs e)
        {
            this.toolTip.Hide(this.comboBoxEventLog);
        }

        private void OnEventLogChanged(object sender, EventArgs e)
        {
            this.UpdateOkButton();
        }

        /// <summary>
        /// OK is enabled only when both the computer text and the log text are non-empty.
        /// </summary>
        private void UpdateOkButton()
        {
            this.btnOk.Enabled = (this.comboBoxServer.Text.Length > 0) && (this.comboBoxEventLog.Text.Length > 0);
        }

        private void SetCancelled()
        {
            this.cancelMutex.WaitOne();
            this.cancelled = true;
            this.cancelMutex.ReleaseMutex();
        }

        /// <summary>
        /// The audit keyword bits are checked before the level, and the success bit first, so a
        /// record with both bits maps to audit success. Level 0 or 4 maps to information, 2 to
        /// error and 3 to warning. Any other level, such as 1 or 5, maps to NONE.
        /// </summary>
        private static EventType GetEventType(int event_type, ulong keywords)
        {
            if ((keywords & 0x20000000000000L) == 0x20000000000000L)
            {
                return EventType.EVENTLOG_AUDIT_SUCCESS;
            }
            if ((keywords & 0x10000000000000L) == 0x10000000000000L)
            {
                return EventType.EVENTLOG_AUDIT_FAILURE;
            }
            switch (event_type)
            {
                case 0:
                case 4:
                    return EventType.EVENTLOG_INFORMATION_TYPE;

                case 2:
                    return EventType.EVENTLOG_ERROR_TYPE;

                case 3:
                    return EventType.EVENTLOG_WARNING_TYPE;
            }
            return EventType.NONE;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls. It wires the profile and server SelectedValueChanged events to
        /// OnProfileChanged and OnServerChanged and OK's Click to OnExportClick, and makes OK and
        /// Cancel the accept and cancel buttons. Moving the form or leaving the log list hides the
        /// tooltip.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager manager = new ComponentResourceManager(typeof(FormEventViewer));
            this.lblProfile = new Label();
            this.lblServer = new Label();
            this.dateTimePicker1 = new DateTimePicker();
            this.label2 = new Label();
            this.label3 = new Label();
            this.dateTimePicker2 = new DateTimePicker();
            this.comboBoxServer = new ComboBox();
            this.comboBoxEventLog = new ComboBox();
            this.btnCancel = new Button();
            this.btnOk = new Button();
            this.label1 = new Label();
            this.cbxProfile = new ComboBox();
            this.label4 = new Label();
            this.toolTip = new ToolTip(this.components);
            base.SuspendLayout();
            manager.ApplyResources(this.lblProfile, "lblProfile");
            this.lblProfile.Name = "lblProfile";
            manager.ApplyResources(this.lblServer, "lblServer");
            this.lblServer.Name = "lblServer";
            manager.ApplyResources(this.dateTimePicker1, "dateTimePicker1");
            this.dateTimePicker1.Name = "dateTimePicker1";
            manager.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            manager.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            manager.ApplyResources(this.dateTimePicker2, "dateTimePicker2");
            this.dateTimePicker2.Name = "dateTimePicker2";
            this.comboBoxServer.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxServer.FormattingEnabled = true;
            manager.ApplyResources(this.comboBoxServer, "comboBox_Server");
            this.comboBoxServer.Name = "comboBox_Server";
            this.comboBoxServer.SelectedValueChanged += new EventHandler(this.OnServerChanged);
            this.comboBoxEventLog.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxEventLog.FormattingEnabled = true;
            manager.ApplyResources(this.comboBoxEventLog, "comboBox1");
            this.comboBoxEventLog.Name = "comboBox1";
            this.comboBoxEventLog.SelectedIndexChanged += new EventHandler(this.OnEventLogChanged);
            this.comboBoxEventLog.Leave += new EventHandler(this.HideToolTip);
            manager.ApplyResources(this.btnCancel, "btn_CANCEL");
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Name = "btn_CANCEL";
            this.btnCancel.UseVisualStyleBackColor = true;
            manager.ApplyResources(this.btnOk, "btn_OK");
            this.btnOk.Name = "btn_OK";
            this.btnOk.Tag = "0";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new EventHandler(this.OnExportClick);
            manager.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.cbxProfile.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbxProfile.FormattingEnabled = true;
            manager.ApplyResources(this.cbxProfile, "cbx_NAME");
            this.cbxProfile.Name = "cbx_NAME";
            this.cbxProfile.SelectedValueChanged += new EventHandler(this.OnProfileChanged);
            manager.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            base.AcceptButton = this.btnOk;
            manager.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            base.CancelButton = this.btnCancel;
            base.Controls.Add(this.cbxProfile);
            base.Controls.Add(this.label4);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.btnOk);
            base.Controls.Add(this.btnCancel);
            base.Controls.Add(this.comboBoxEventLog);
            base.Controls.Add(this.comboBoxServer);
            base.Controls.Add(this.dateTimePicker2);
            base.Controls.Add(this.label3);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.dateTimePicker1);
            base.Controls.Add(this.lblServer);
            base.Controls.Add(this.lblProfile);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "FormEventViewer";
            base.Load += new EventHandler(this.OnFormLoad);
            base.LocationChanged += new EventHandler(this.HideToolTip);
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// Exceptions thrown while the base class handles a message are caught and discarded, so
        /// they never reach the message loop.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            try
            {
                base.WndProc(ref m);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Write pass, run once counting has sized the bar. An exception's message goes to
        /// errorMessage. The bar is completed and taskDone is set to release ExportEvents, and max
        /// is reset to 0 when no line was processed.
        /// </summary>
        public void RunTask()
        {
            int processed = 0;
            try
            {
                processed = this.ProcessLogFiles(false);
            }
            catch (Exception exception)
            {
                this.errorMessage = exception.Message;
            }
            this.progressBar.Complete();
            this.taskDone.Set();
            if (processed == 0)
            {
                this.progressBar.max = 0;
            }
        }

        public partial class EvtFile
        {
            /// <summary>
            /// Trailer words that Close writes after the last record. AddLogRecord updates slots 7
            /// and 8.
            /// </summary>
            private readonly uint[] eofRecord;
            /// <summary>
            /// Words that Close writes over the start of the file. AddLogRecord updates slots 5 to
            /// 8, and WriteRecord copies slot 1 into each record's second field.
            /// </summary>
            private readonly uint[] header;
            private readonly BinaryWriter writer;
            private readonly FileStream stream;
            /// <summary>
            /// UTC bounds of the export. A record is kept only when its date lies strictly between
            /// fromDate and toDate.
            /// </summary>
            private readonly DateTime fromDate;
            private readonly DateTime toDate;
            /// <summary>
            /// The last parsed record, set by AddLogRecord and consumed by WriteRecord.
            /// </summary>
            private NewEventLogRecord record;
            /// <summary>
            /// Number given to the next written record, incremented once per record.
            /// ProcessLogFiles reads it to learn whether anything was written.
            /// </summary>
            public uint m_uCurRN;

            /// <summary>
            /// Writes the characters followed by a 16-bit zero terminator. WriteRecord sizes each
            /// string as (Length + 1) * 2 bytes.
            /// </summary>
            private void WriteString(string str)
            {
                this.writer.Write(str.ToCharArray(), 0, str.Length);
                this.writer.Write(Convert.ToUInt16(0));
            }

            /// <summary>
            /// Writes one record and returns its total byte length. The record is a 56-byte fixed
            /// part holding the length, header[1], record number, both times, event ID, 16-bit
            /// type, string count, category, zero fields, string and SID offsets and lengths, and
            /// two zero words. Then follow the source, the computer, an optional SID, the strings,
            /// the zero padding and the length again.
            /// </summary>
            private uint WriteRecord()
            {
                uint sourceLength = (uint)((this.record.EventSource.Length + 1) * 2);
                uint computerLength = (uint)((this.record.Computer.Length + 1) * 2);
                uint sidLength = 0;
                // Offsets are counted from the start of the record, and the SID directly follows
                // the two names.
                uint sidOffset = 0x38 + sourceLength + computerLength;
                byte[] sidBytes = null;
                // An unparsable SID string is swallowed: sidLength stays 0 and no SID bytes are
                // written, so the string offset equals the SID offset.
                if (this.record.Sid.Length > 0)
                {
                    try
                    {
                        SecurityIdentifier identifier = new SecurityIdentifier(this.record.Sid);
                        sidBytes = new byte[identifier.BinaryLength];
                        identifier.GetBinaryForm(sidBytes, 0);
                        sidLength = (uint)identifier.BinaryLength;
                    }
                    catch (Exception)
                    {
                    }
                }
                uint stringOffset = sidOffset + sidLength;
                uint stringsLength = 0;
                if (this.record.Strings.Count > 0)
                {
                    foreach (string str in this.record.Strings)
                    {
                        stringsLength += (uint)((str.Length + 1) * 2);
                    }
                }
                uint length = 0x38 + sourceLength + computerLength + sidLength + stringsLength;
                // padding is always 1 to 4. For example, 56 + 8 + 8 + 6 = 78 gives 78 & 3 = 2,
                // padding 2, and a total of 78 + 4 + 2 = 84, where the 4 is the trailing length
                // copy. A length already a multiple of 4 gets 4 pad bytes.
                uint padding = 4 - (length & 3);
                length += 4 + padding;
                this.writer.Write(length);
                this.writer.Write(this.header[1]);
                this.writer.Write(this.record.RecordNumber);
                this.writer.Write(this.record.TimeGenereted);
                this.writer.Write(this.record.TimeWritten);
                this.writer.Write(this.record.EventID);
                this.writer.Write((ushort)FormEventViewer.GetEventType(this.record.Level, this.record.HKeywords));
                this.writer.Write(Convert.ToUInt16(this.record.Strings.Count));
                this.writer.Write(this.record.EventCategory);
                this.writer.Write(Convert.ToUInt16(0));
                this.writer.Write(Convert.ToUInt32(0));
                this.writer.Write(stringOffset);
                this.writer.Write(sidLength);
                this.writer.Write(sidOffset);
                this.writer.Write(Convert.ToUInt32(0));
                this.writer.Write(Convert.ToUInt32(0));
                this.WriteString(this.record.EventSource);
                this.WriteString(this.record.Computer);
                if (sidBytes != null)
                {
                    this.writer.Write(sidBytes);
                }
                foreach (string str2 in this.record.Strings)
                {
                    this.WriteString(str2);
                }
                if (padding != 0)
                {
                    for (int i = 0; i < padding; i++)
                    {
                        this.writer.Write(Convert.ToByte(0));
                    }
                }
                // Repeats the leading length so the record ends with its own size.
                this.writer.Write(length);
                return length;
            }

            /// <summary>
            /// Parses one line, drops it if outside the date bounds, numbers it and writes it, then
            /// updates the header and trailer totals. A line that fails to parse or write is traced
            /// and does not advance m_uCurRN.
            /// </summary>
            public void AddLogRecord(string strRecord)
            {
                try
                {
                    this.record = NewEventLogRecord.Parse(strRecord);
                    if (!(this.record.evtDate > this.fromDate) || !(this.record.evtDate < this.toDate))
                    {
                        return;
                    }
                    this.record.RecordNumber = (int)this.m_uCurRN;
                    // A counter above int.MaxValue casts to a negative number, which is flipped to
                    // positive.
                    if (this.record.RecordNumber < 0)
                    {
                        this.record.RecordNumber = -this.record.RecordNumber;
                    }
                    // The first written record sets header slot 7 and trailer slot 8 to 1.
                    if (1 == this.m_uCurRN)
                    {
                        this.header[7] = 1;
                        this.eofRecord[8] = 1;
                    }
                    uint num = this.WriteRecord();
                    // Header slots 8 and 5 grow by the bytes written. Header slot 6 and trailer
                    // slot 7 take the next record number.
                    this.header[8] += num;
                    this.header[5] += num;
                    this.m_uCurRN++;
                    this.header[6] = this.m_uCurRN;
                    this.eofRecord[7] = this.m_uCurRN;
                }
                catch (Exception exception)
                {
                    Trace.TraceWarning("Failed to write event with content {0}", new object[] { exception.ToString() });
                }
            }

            /// <summary>
            /// Appends the trailer after the last record, then seeks to offset 0 and rewrites the
            /// header with the accumulated totals before closing the writer and the stream.
            /// ProcessLogFiles calls it once, after the file loop.
            /// </summary>
            public void Close()
            {
                foreach (uint num2 in this.eofRecord)
                {
                    this.writer.Write(num2);
                }
                this.writer.Seek(0, SeekOrigin.Begin);
                foreach (uint num3 in this.header)
                {
                    this.writer.Write(num3);
                }
                this.writer.Close();
                this.stream.Close();
            }
        }
    }
}
