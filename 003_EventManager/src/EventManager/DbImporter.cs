/*
 * Runs a dialog where the user picks a profile and a day range, then imports that profile's event
 * log files from its repository folder into a SQL reporting database. The constructor loads
 * per-profile log information under an impersonation token, fills the profile list and builds a
 * DbHelper from the SQL reporting settings. On OK, the chosen days become a UTC range, and
 * CollectImportPlan picks the repository files whose time spans fit that range, widened by bounds
 * the database reports for each computer. ImportEvents then configures the importer and waits for
 * a named mutex behind a modal waiting form. It passes itself as an ILongTask to a progress bar
 * and blocks on taskCompleted, which RunTask sets once the import succeeds or fails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using ELMLib;
using ELMLib.Configuration;
using ELMLib.Helpers;
using ELMLib.Impersonation;
using IImpersonator = Ellavan.UAVR.Common.Impersonation.IImpersonator;
using LogonSessionManagement.Events;

using EventManager.UI;

using PrivaLio;

using RepositoryLib;
using Repository = RepositoryLib.Repository;

using sessioninterfaces;

namespace EventManager
{
    public class DbImporter : Form, ILongTask
    {
        /// <summary>
        /// One entry per profile; combo box item i always corresponds to tasks[i] because
        /// FillProfiles adds the items in this list's order.
        /// </summary>
        private readonly List<TaskInfo> tasks;
        /// <summary>
        /// Created unsignalled in the constructor; RunTask sets it and ImportEvents waits on it.
        /// </summary>
        private readonly ManualResetEvent taskCompleted;
        /// <summary>
        /// Shown modally while mutexWaiter waits for importMutex; the worker's completion handler
        /// closes it.
        /// </summary>
        private readonly WaitingForm waitingForm = new WaitingForm();
        /// <summary>
        /// Set from the combo box selection; GetLogWindow, CollectImportPlan and ImportEvents read
        /// its repository path and profile.
        /// </summary>
        private TaskInfo currentTask;
        /// <summary>
        /// Local midnight of the chosen From day, converted to UTC in ButtonOk_Click.
        /// </summary>
        private DateTime dateFrom;
        /// <summary>
        /// 23:59:59 local on the chosen To day, converted to UTC.
        /// </summary>
        private DateTime dateTo;
        /// <summary>
        /// Keyed by the encoded profile name (TaskInfo.Profile), so lookups from the combo text
        /// must encode the displayed name first.
        /// </summary>
        private readonly Dictionary<string, LogsInfoManager> logsInfoManagers = new Dictionary<string, LogsInfoManager>();
        /// <summary>
        /// Cleared and refilled by CollectImportPlan with one profile name per accepted file
        /// (duplicates kept), then passed to importer.Run.
        /// </summary>
        private readonly List<string> importedProfiles = new List<string>();
        private readonly BackgroundWorker mutexWaiter = new BackgroundWorker();
        /// <summary>
        /// Created on the first ImportEvents call and reused afterwards; CancelTask and IsCanceled
        /// dereference it.
        /// </summary>
        private ElmDataBaseImporter importer;
        /// <summary>
        /// Empty means the last run had no error; RunTask fills it and ImportEvents shows it and
        /// clears it again.
        /// </summary>
        private string errorMessage;
        private Mutex importMutex;
        private DbHelper dbHelper;
        private SQLReportingSettings reportingSettings;
        private readonly IHealthDataProvider healthDataProvider;
        private readonly IImpersonationToken impersonationToken;

        /// <summary>
        /// The profile argument is a decoded display name; when it matches a task, that task is
        /// preselected instead of the first one.
        /// </summary>
        public DbImporter(List<TaskInfo> tasksInfo, string profile, IHealthDataProvider healthProvider, IImpersonationToken impersonationAAToken)
        {
            tasks = tasksInfo;
            healthDataProvider = healthProvider;
            impersonationToken = impersonationAAToken;
            // e.Argument is the createNew flag from RegistryHelper.CreateMutex; when it is false
            // the worker blocks in WaitOne, and when true it returns at once.
            mutexWaiter.DoWork += (sender, e) =>
            {
                bool asyncCall = !((bool)e.Argument);
                try
                {
                    if (asyncCall)
                    {
                        importMutex.WaitOne();
                    }
                }
                catch (Exception ex)
                {
                    // A failed wait is only traced, so the worker still completes and the waiting
                    // form still closes.
                    Tracer.TraceError(0u, EncodedStringTable.GetString(-1020371423) + (ex == null ? null : ex.ToString()));
                }
            };

            // Closing waitingForm ends its ShowDialog call in ImportEvents, which is what lets the
            // import go on.
            mutexWaiter.RunWorkerCompleted += (sender, e) => { waitingForm.Close(); };
            // Must run before any control below is touched.
            InitializeComponent();

            try
            {
                if (tasksInfo.Count > 0)
                {
                    // The repository folders are read under the supplied token.
                    using (new ImpersonationContext(impersonationAAToken))
                    {
                        LoadLogsInfo();
                    }

                    FillProfiles();

                    reportingSettings = ConfigurationHelper.GetSqlReportingSettings();
                    if (reportingSettings != null && reportingSettings.Enabled)
                    {
                        dbHelper = new DbHelper(tasksInfo[0].Profile, reportingSettings);
                        RefreshDbSettings();
                    }
                    else
                    {
                        ButtonOk.Enabled = false;
                    }

                    // Setting the index fires ComboBoxEdit_SelectedIndexChanged, which sets
                    // currentTask and rebuilds reportingSettings and dbHelper for the first task.
                    ComboBoxEdit.SelectedIndex = 0;
                }
                else
                {
                    ButtonOk.Enabled = false;
                }

                taskCompleted = new ManualResetEvent(false);
                errorMessage = string.Empty;                
                if (!string.IsNullOrEmpty(profile))
                {
                    // Every task is checked, so if several decoded names match, the last one stays
                    // selected.
                    for (var i = 0; i < tasksInfo.Count; ++i)
                    {
                        if (Shared_Methods.ConvertEncodedManObjNameToNormal(tasksInfo[i].Profile) == profile)
                        {
                            ComboBoxEdit.SelectedIndex = i;
                        }
                    }
                }               
            }
            catch (Exception ti)
            {
                // Any constructor failure, including a duplicate profile key in LoadLogsInfo, is
                // shown and closes the dialog.
                string add = string.Format(EncodedStringTable.GetString(-1020371339), ti.Message);
                MessageBox.Show(add, ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                Close();
            }
        }

        /// <summary>
        /// Adds decoded names in task order, keeping combo indices aligned with tasks.
        /// </summary>
        private void FillProfiles()
        {
            foreach (TaskInfo ti in tasks)
            {
                ComboBoxEdit.Items.Add(Shared_Methods.ConvertEncodedManObjNameToNormal(ti.Profile));
            }
        }

        /// <summary>
        /// Sets the flag that IsCanceled reads after the run.
        /// </summary>
        public void CancelTask()
        {
            importer.bCancel = true;
        }

        /// <summary>
        /// Returns nothing and never throws; the outcome is left in errorMessage and signalled
        /// through taskCompleted.
        /// </summary>
        public void RunTask()
        {
            try
            {                
                ImpersonatorFactory factory = new ImpersonatorFactory();
                // The database impersonator takes integrated security, user and password from the
                // reporting settings.
                using (
                    IImpersonator impersonator = factory.CreateDataBaseImpersonator(reportingSettings.IsIntegratedSecurityEnabled, reportingSettings.User,
                        SecureStringServices.StringToSecureString(reportingSettings.Password)))
                {
                    using (SqlConnection conn = new SqlConnection(dbHelper.ConnectionString))
                    {
                        // The connection is opened under the database identity, then Undo drops
                        // that identity so the import itself runs under impersonationToken.
                        conn.Open();
                        impersonator.Undo();

                        Trace.TraceInformation(EncodedStringTable.GetString(-1020371438));
                        using (new ImpersonationContext(impersonationToken))
                        {
                            importer.Run(conn, importedProfiles);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are recorded instead of rethrown, because ImportEvents is blocked
                // waiting on taskCompleted.
                Trace.TraceInformation(string.Format(EncodedStringTable.GetString(-1020371445), e));
                errorMessage = e.Message;
                var exc = e as SqlException;
                // For SqlException number 1105 the raw message is replaced by a resource string.
                if (exc != null && (exc).Number == 1105)
                {
                    errorMessage = ResourceStrings.GetString35();
                }
            }

            // Both calls run after success and after failure, so the progress bar completes and
            // ImportEvents' wait always ends.
            importer.pBar.Complete();
            taskCompleted.Set();
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Result of GetLogWindow: WindowStart is the earliest start of a file spanning the range
        /// start; NearestStart and NearestEnd become the range suggested to the user.
        /// </summary>
        private struct LogWindow
        {
            public DateTime WindowStart;
            public DateTime NearestStart;
            public DateTime NearestEnd;
        }
        
        /// <summary>
        /// Caches the database-reported start and end for one computer folder; the constructor
        /// overwrites both initial values.
        /// </summary>
        private sealed class DateSpan
        {
            public readonly DateTime Start = DateTime.Now;
            public readonly DateTime End = DateTime.Now;

            public DateSpan(DateTime start, DateTime end)
            {
                Start = start;
                End = end;
            }
        }

        /// <summary>
        /// Result of CollectImportPlan: files to import, whether skipped files still overlapped the
        /// range, and the range to suggest.
        /// </summary>
        private struct ImportPlan
        {
            public List<string> Paths;
            public bool HasOutsideEvents;
            public DateTime SuggestedStart;
            public DateTime SuggestedEnd;
        }

        /// <summary>
        /// Time of day is stripped from both pickers; a From picked at 14:30 becomes local 00:00:00
        /// and a To becomes 23:59:59 on its day, then both are converted to UTC.
        /// </summary>
        private void ButtonOk_Click(object sender, EventArgs e)
        {
            DateTime from = DateTimePickerFrom.Value.Subtract((DateTimePickerFrom.Value).TimeOfDay);
            dateFrom = from.ToUniversalTime();

            DateTime to = DateTimePickerTo.Value.Subtract((DateTimePickerTo.Value).TimeOfDay);
            dateTo = to.Add(new TimeSpan(23, 59, 59));
            dateTo = dateTo.ToUniversalTime();

            // Negative only when the To day is earlier than the From day; the same day on both
            // gives a span of 23:59:59.
            if ((dateTo - dateFrom).Ticks < 0)
            {
                MessageBox.Show(ResourceStrings.GetString17(), ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else
            {
                // Empties the connection pools so the import's connections are opened anew rather
                // than reused.
                SqlConnection.ClearAllPools();
                try
                {
                    ImportEvents();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }

        private void RefreshDbSettings()
        {
        }

        /// <summary>
        /// Any exception raised while handling a window message is shown in a message box instead
        /// of ending the dialog.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            try
            {
                base.WndProc(ref m);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Scans every event file under the current repository, including subfolders, and parses
        /// each name for its start cs and finish cf. For example, with from 10:00, to 18:00 and
        /// files 09:00–11:00 and 12:00–13:00, the first file strictly contains 10:00, so
        /// WindowStart and NearestStart become 09:00 and NearestEnd 11:00; the second starts later
        /// than 09:00 and changes nothing.
        /// </summary>
        private LogWindow GetLogWindow(DateTime @from, DateTime to)
        {
            LogWindow limitInterval = new LogWindow { WindowStart = from, NearestStart = from, NearestEnd = to };

            // The folder is created when missing, so GetFiles never fails on it; an empty folder
            // returns the inputs unchanged.
            if (!Directory.Exists(currentTask.FullRepositoryPath)) Directory.CreateDirectory(currentTask.FullRepositoryPath);
            string[] files = Directory.GetFiles(currentTask.FullRepositoryPath, EncodedStringTable.GetString(-1020371223), SearchOption.AllDirectories);

            DateTime cs, cf;
            foreach (string s in files)
            {
                RepositoryLib.Repository.ParseEventFileName(s, out _, out _, out _, out cs, out _, out cf);
                // Strict comparisons: a file that starts or ends exactly at from does not move
                // WindowStart.
                if (@from > cs && @from < cf && limitInterval.WindowStart > cs)
                {
                    limitInterval.WindowStart = cs;
                }

                // Both branches keep whichever matching file starts earliest, taking its finish as
                // NearestEnd; NearestStart begins at from, so only earlier starts can replace it.
                if (@from < cs && to > cs && limitInterval.NearestStart > cs)
                {
                    limitInterval.NearestStart = cs;
                    limitInterval.NearestEnd = cf;
                }
                else if (cs < @from && @from < cf && limitInterval.NearestStart > cs)
                {
                    limitInterval.NearestStart = cs;
                    limitInterval.NearestEnd = cf;
                }
            }

            return limitInterval;
        }

        /// <summary>
        /// Returns the files to import and fills importedProfiles and importer.EventsToDelete as a
        /// side effect, so importer must exist before the call.
        /// </summary>
        private ImportPlan CollectImportPlan()
        {
            DateTime realTimeStart;
            DateTime realTimeFinish;

            importedProfiles.Clear();

            if (!Directory.Exists(currentTask.FullRepositoryPath)) Directory.CreateDirectory(currentTask.FullRepositoryPath);
            string[] files = Directory.GetFiles(currentTask.FullRepositoryPath, EncodedStringTable.GetString(-1020371223), SearchOption.AllDirectories);
            var hashedTime = new Dictionary<string, DateSpan>();

            LogWindow limitInterval = GetLogWindow(dateFrom, dateTo);

            // GetLogWindow only moves WindowStart earlier than its input, so this comparison
            // yields dateFrom.
            DateTime cs = dateFrom < limitInterval.WindowStart ? limitInterval.WindowStart : dateFrom;

            ImportPlan result = new ImportPlan { HasOutsideEvents = false, Paths = new List<string>(), SuggestedStart = limitInterval.NearestStart, SuggestedEnd = limitInterval.NearestEnd };

            foreach (string s in files)
            {
                try
                {
                    string fileName = Path.GetFileName(s);
                    string computerName = Path.GetFileName(Path.GetDirectoryName(s));

                    // The name is mapped through the selected profile's LogsInfoManager; an empty
                    // result falls back to the full path, and a missing profile key throws into
                    // the per-file catch.
                    fileName = logsInfoManagers[Shared_Methods.ConvertNormalToEncodedManObjName(ComboBoxEdit.SelectedItem.ToString())].GetOldFileName(fileName, computerName);
                    if (string.IsNullOrEmpty(fileName)) fileName = s;

                    // The file's parent folder name serves as both the computer name and the
                    // repository type.
                    var repType = computerName;
                    bool thisFileIscorrectEvents = SafeRepository.ParseEventFileName(fileName, repType, out string profileName, out _, out realTimeStart, out _, out realTimeFinish);

                    if (!thisFileIscorrectEvents)
                    {
                        // An unparsable name throws, and the catch below traces it and skips the
                        // file.
                        throw new ArgumentException(repType, fileName);
                    }

                    DateTime dbStart;
                    DateTime dbEnd;
                    // The database bounds are queried once per computer folder and reused from
                    // hashedTime for its other files.
                    if (!hashedTime.ContainsKey(computerName))
                    {
                        var factory = new ImpersonatorFactory();
                        using (IImpersonator impersonator = factory.CreateDataBaseImpersonator(reportingSettings.IsIntegratedSecurityEnabled, reportingSettings.User,
                            SecureStringServices.StringToSecureString(reportingSettings.Password)))
                        {
                            dbStart = GetRealStartTime(dbHelper.ConnectionString, dateFrom, computerName);
                            dbEnd = GetRealEndTime(dbHelper.ConnectionString, dateTo, computerName);
                        }

                        hashedTime.Add(computerName, new DateSpan(dbStart, dbEnd));
                    }
                    else
                    {
                        dbStart = hashedTime[computerName].Start;
                        dbEnd = hashedTime[computerName].End;
                    }
                    // The window is widened to the database-reported bounds: realXp is the earlier
                    // of dbStart and cs, realXq the later of dbEnd and dateTo.
                    DateTime realXp = dbStart < cs ? dbStart : cs;
                    var realXq = dbEnd > dateTo ? dbEnd : dateTo;

                    // A file is accepted when it starts in [realXp, dateTo) and finishes in
                    // (dateFrom, realXq]. With dateFrom 00:00 and realXp 22:00 the previous day, a
                    // file from 23:00 to 01:00 passes, while one from 21:00 to 01:00 fails the
                    // start test and is checked for overlap below.
                    if (realTimeStart >= realXp && realTimeStart < dateTo && (realTimeFinish <= realXq && realTimeFinish > dateFrom))
                    {
                        Tracer.TraceInfo(20u, string.Format(EncodedStringTable.GetString(-1020371233), s, realXp, realXq, realTimeStart, realTimeFinish));
                        result.Paths.Add(s);
                        importedProfiles.Add(profileName);
                        // Only the first accepted file per computer records the delete range;
                        // later files leave it unchanged.
                        if (!importer.EventsToDelete.ContainsKey(computerName))
                        {
                            importer.EventsToDelete.Add(computerName, new KeyValuePair<DateTime, DateTime>(realXp, realXq));
                        }
                    }
                    else
                    {
                        // Any overlap with [dateFrom, dateTo]; such files were rejected only
                        // because they reach past the widened window, so the plan flags them for a
                        // suggested range.
                        if ((dateFrom <= realTimeStart && realTimeStart <= dateTo)
                            || (dateFrom <= realTimeFinish && realTimeFinish <= dateTo)
                            || (realTimeStart <= dateFrom && dateFrom <= realTimeFinish)
                            || (realTimeStart <= dateTo && dateTo <= realTimeFinish))
                        {
                            Tracer.TraceInfo(20u, string.Format(EncodedStringTable.GetString(-1020371075), s, dateFrom, dateTo, realTimeStart, realTimeFinish));
                            result.HasOutsideEvents = true;
                        }
                        else
                        {
                            Tracer.TraceInfo(20u, string.Format(EncodedStringTable.GetString(-1020371179), s, realXp, realXq, realTimeStart, realTimeFinish));
                        }
                    }
                }
                catch (Exception)
                {
                    // Any per-file failure skips just that file.
                    Trace.TraceInformation(EncodedStringTable.GetString(-1020370995) + s);
                }
            }

            return result;
        }

        /// <summary>
        /// Shows every result or error itself in message boxes; nothing is thrown to the caller.
        /// </summary>
        private void ImportEvents()
        {
            Trace.TraceInformation(EncodedStringTable.GetString(-1020371029) + dateFrom.ToString() + EncodedStringTable.GetString(-1020371064) + dateTo.ToString());

            try
            {
                if (importer == null)
                {
                    importer = new ElmDataBaseImporter((ELMLib.ProductInfo.GetProductInfo()).TempPath);
                }
                else
                {
                    // A reused importer has its log paths from the previous run cleared first.
                    importer.ClearLogPaths();
                }

                ImportPlan importedFiles = default(ImportPlan);
                using (new ImpersonationContext(impersonationToken))
                {
                    // The plan reads repository files under impersonationToken; its database
                    // queries switch to the database impersonator inside.
                    importedFiles = CollectImportPlan();
                }

                // Batch, timeout, deadlock and retention settings all come from the DbHelper of
                // the current profile.
                importer.BatchSize = dbHelper.BatchSize;
                importer.BulkCopyTimeout = dbHelper.BulkCopyTimeout;
                importer.DeadLockErrorCount = dbHelper.DeadLockErrorCount;

                importer.StoreRecDays = dbHelper.StoreRecDays;
                importer.DeleteOldRecs = dbHelper.DeleteOldRecs;

                importer.SetDateFilter(dateFrom, dateTo);
                importer.AddLogPaths(importedFiles.Paths);
                // IntPtr.Size == 8 tells the helper whether the process is 64-bit.
                importer.WriteDescriptions = RegistryHelper.GetWriteDescriptionsState(IntPtr.Size == 8, currentTask.Profile);

                if (importedFiles.Paths.Count > 0)
                {                   
                    // limitDate is today's local midnight in UTC minus StoreRecDays; with
                    // StoreRecDays 30, a range beginning 31 days ago triggers the warning when
                    // DeleteOldRecs is set.
                    DateTime now = DateTime.Now.Date.ToUniversalTime();
                    DateTime limitDate = now.AddDays(-dbHelper.StoreRecDays);
                    if (dbHelper.DeleteOldRecs && (limitDate > dateFrom || limitDate > dateTo))
                    {
                        string message = ResourceStrings.GetString11();

                        now = limitDate.ToLocalTime();
                        DialogResult ans = MessageBox.Show(string.Format(message, now.ToShortDateString()), ResourceStrings.GetString07(), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                        // Any answer but Yes resets the pickers to the last StoreRecDays days
                        // ending now and leaves without importing.
                        if (ans != DialogResult.Yes)
                        {
                            DateTimePickerTo.Value = DateTime.Now;
                            DateTimePickerFrom.Value = DateTime.Now.AddDays(-dbHelper.StoreRecDays);
                            return;
                        }
                    }

                    // The waiting form stays modal until mutexWaiter finishes; only then is the
                    // progress bar started with this object as its task.
                    using (importMutex = RegistryHelper.CreateMutex(true, EncodedStringTable.GetString(-1020379012), out var createNew))
                    {
                        mutexWaiter.RunWorkerAsync(createNew);
                        waitingForm.ShowDialog(this);

                        using (var progressBar = new ProgressBarF())
                        {
                            importer.pBar = progressBar;
                            progressBar.Do(this);
                            // Blocks the UI thread until RunTask signals.
                            taskCompleted.WaitOne();
                        }
                    }

                    // The outcome is checked in order: a stored error first, then cancellation,
                    // then success with the imported record count traced.
                    if (errorMessage.Length > 0)
                    {
                        MessageBox.Show(errorMessage, ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        errorMessage = string.Empty;
                    }
                    else if (IsCanceled())
                    {
                        MessageBox.Show(ResourceStrings.GetString22(), ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                    {
                        Trace.TraceInformation(EncodedStringTable.GetString(-1020379048), importer.TotalRecordsImported);
                        MessageBox.Show(ResourceStrings.GetString15(), ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                else if (importedFiles.HasOutsideEvents)
                {
                    string message = string.Format(ResourceStrings.GetString23(), importedFiles.SuggestedStart.ToString(EncodedStringTable.GetString(-1020379107)), importedFiles.SuggestedEnd.ToString(EncodedStringTable.GetString(-1020379107)));
                    DialogResult ans = MessageBox.Show(message, ResourceStrings.GetString07(), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (ans == DialogResult.Yes)
                    {
                        DateTimePickerFrom.Value = importedFiles.SuggestedStart;
                        DateTimePickerTo.Value = importedFiles.SuggestedEnd;
                    }
                }
                else
                {
                    MessageBox.Show(ResourceStrings.GetString19(), ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.StackTrace);
                MessageBox.Show(ex.Message, ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Runs a stored procedure with the computer name (NVarChar 255) and from, and reads a
        /// DateTime output parameter. Returns from unchanged when that output is not a DateTime or
        /// when anything fails; failures are only traced.
        /// </summary>
        private DateTime GetRealStartTime(string connectionString, DateTime @from, string computerName)
        {
            DateTime realTimeStart = from;
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(EncodedStringTable.GetString(-1020379122), conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;

                        cmd.Parameters.Add(new SqlParameter(EncodedStringTable.GetString(-1020372912), SqlDbType.NVarChar, 255));
                        cmd.Parameters.Add(new SqlParameter(EncodedStringTable.GetString(-1020371907), SqlDbType.DateTime));
                        cmd.Parameters[EncodedStringTable.GetString(-1020372912)].Value = computerName;
                        cmd.Parameters[EncodedStringTable.GetString(-1020371907)].Value = from;

                        cmd.Parameters.Add(new SqlParameter(EncodedStringTable.GetString(-1020378898), SqlDbType.DateTime));
                        cmd.Parameters[EncodedStringTable.GetString(-1020378898)].Direction = ParameterDirection.Output;

                        cmd.ExecuteNonQuery();

                        if (cmd.Parameters[EncodedStringTable.GetString(-1020378898)].Value is DateTime)
                            realTimeStart = (DateTime)cmd.Parameters[EncodedStringTable.GetString(-1020378898)].Value;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(EncodedStringTable.GetString(-1020378919), e.Message);
            }

            return realTimeStart;
        }

        /// <summary>
        /// Same pattern as GetRealStartTime with its own procedure and output parameter; returns to
        /// unchanged when no DateTime comes back or the call fails.
        /// </summary>
        private DateTime GetRealEndTime(string connectionString, DateTime to, string computerName)
        {
            DateTime realTimeEnd = to;
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(EncodedStringTable.GetString(-1020378765), conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;

                        cmd.Parameters.Add(new SqlParameter(EncodedStringTable.GetString(-1020372912), SqlDbType.NVarChar, 255));
                        cmd.Parameters.Add(new SqlParameter(EncodedStringTable.GetString(-1020371907), SqlDbType.DateTime));
                        cmd.Parameters[EncodedStringTable.GetString(-1020372912)].Value = computerName;
                        cmd.Parameters[EncodedStringTable.GetString(-1020371907)].Value = to;

                        cmd.Parameters.Add(new SqlParameter(EncodedStringTable.GetString(-1020378797), SqlDbType.DateTime));
                        cmd.Parameters[EncodedStringTable.GetString(-1020378797)].Direction = ParameterDirection.Output;

                        cmd.ExecuteNonQuery();

                        if (cmd.Parameters[EncodedStringTable.GetString(-1020378797)].Value is DateTime)
                            realTimeEnd = (DateTime)cmd.Parameters[EncodedStringTable.GetString(-1020378797)].Value;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(EncodedStringTable.GetString(-1020378816), e.Message);
            }

            return realTimeEnd;
        }

        /// <summary>
        /// Reads the flag CancelTask sets; importer must already exist.
        /// </summary>
        public bool IsCanceled()
        {
            return (importer.bCancel);
        }

        /// <summary>
        /// SelectedIndex -1 is ignored; otherwise reporting settings are reloaded and dbHelper
        /// rebuilt for the chosen task, and OK is disabled when reporting is off or missing.
        /// </summary>
        private void ComboBoxEdit_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ComboBoxEdit.SelectedIndex >= 0)
            {
                currentTask = tasks[ComboBoxEdit.SelectedIndex];

                reportingSettings = ConfigurationHelper.GetSqlReportingSettings();
                if (reportingSettings != null && reportingSettings.Enabled)
                {
                    dbHelper = new DbHelper(currentTask.Profile, reportingSettings);
                    RefreshDbSettings();
                }
                else
                {
                    ButtonOk.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Builds one LogsInfoManager per task keyed by its profile and loads it for each computer
        /// that Repository.GetComputers finds in the task's repository; a repeated profile makes
        /// Add throw.
        /// </summary>
        private void LoadLogsInfo()
        {
            foreach (TaskInfo task in tasks)
            {
                logsInfoManagers.Add(task.Profile, new LogsInfoManager(task.FullRepositoryPath, healthDataProvider));
                var computers = Repository.GetComputers(task.FullRepositoryPath);
                foreach (var computer in computers)
                {
                    logsInfoManagers[task.Profile].Load(computer);
                }
            }
        }

        /// <summary>
        /// Disposes the designer container before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary>
        /// Designer layout: control names and positions come from the form's resources, Enter
        /// triggers ButtonOk and Escape triggers ButtonCancel, which also returns
        /// DialogResult.Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DbImporter));
            ButtonOk = new System.Windows.Forms.Button();
            ButtonCancel = new System.Windows.Forms.Button();
            labelToDate = new System.Windows.Forms.Label();
            DateTimePickerFrom = new System.Windows.Forms.DateTimePicker();
            labelFromTime = new System.Windows.Forms.Label();
            labelToTime = new System.Windows.Forms.Label();
            DateTimePickerTo = new System.Windows.Forms.DateTimePicker();
            ComboBoxEdit = new System.Windows.Forms.ComboBox();
            labelProfiles = new System.Windows.Forms.Label();
            this.SuspendLayout();
            resources.ApplyResources(this.ButtonOk, EncodedStringTable.GetString(-1020378630));
            ButtonOk.Name = EncodedStringTable.GetString(-1020378630);
            ButtonOk.UseVisualStyleBackColor = true;
            ButtonOk.Click += new System.EventHandler(this.ButtonOk_Click);
            resources.ApplyResources(this.ButtonCancel, EncodedStringTable.GetString(-1020378646));
            ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            ButtonCancel.Name = EncodedStringTable.GetString(-1020378646);
            ButtonCancel.UseVisualStyleBackColor = true;
            ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            resources.ApplyResources(this.labelToDate, EncodedStringTable.GetString(-1020378662));
            labelToDate.Name = EncodedStringTable.GetString(-1020378662);
            resources.ApplyResources(this.DateTimePickerFrom, EncodedStringTable.GetString(-1020378679));
            DateTimePickerFrom.Checked = false;
            DateTimePickerFrom.Name = EncodedStringTable.GetString(-1020378679);
            resources.ApplyResources(this.labelFromTime, EncodedStringTable.GetString(-1020378716));
            labelFromTime.Name = EncodedStringTable.GetString(-1020378716);
            resources.ApplyResources(this.labelToTime, EncodedStringTable.GetString(-1020378709));
            labelToTime.Name = EncodedStringTable.GetString(-1020378709);
            resources.ApplyResources(this.DateTimePickerTo, EncodedStringTable.GetString(-1020378722));
            DateTimePickerTo.Name = EncodedStringTable.GetString(-1020378722);
            resources.ApplyResources(this.ComboBoxEdit, EncodedStringTable.GetString(-1020378741));
            ComboBoxEdit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            ComboBoxEdit.FormattingEnabled = true;
            ComboBoxEdit.Name = EncodedStringTable.GetString(-1020378741);
            ComboBoxEdit.SelectedIndexChanged += new System.EventHandler(this.ComboBoxEdit_SelectedIndexChanged);
            resources.ApplyResources(this.labelProfiles, EncodedStringTable.GetString(-1020374525));
            labelProfiles.Name = EncodedStringTable.GetString(-1020374525);
            this.AcceptButton = ButtonOk;
            resources.ApplyResources(this, EncodedStringTable.GetString(-1020378503));
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = ButtonCancel;
            this.Controls.Add(this.ComboBoxEdit);
            this.Controls.Add(this.labelProfiles);
            this.Controls.Add(this.DateTimePickerTo);
            this.Controls.Add(this.labelToTime);
            this.Controls.Add(this.labelFromTime);
            this.Controls.Add(this.DateTimePickerFrom);
            this.Controls.Add(this.labelToDate);
            this.Controls.Add(this.ButtonOk);
            this.Controls.Add(this.ButtonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = EncodedStringTable.GetString(-1020378515);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Designer-created controls; ButtonOk_Click reads the two date pickers and the profile
        /// combo box.
        /// </summary>
        private System.Windows.Forms.Button ButtonOk;
        private System.Windows.Forms.Button ButtonCancel;
        private System.Windows.Forms.Label labelToDate;
        private System.Windows.Forms.DateTimePicker DateTimePickerFrom;
        private System.Windows.Forms.Label labelFromTime;
        private System.Windows.Forms.Label labelToTime;
        private System.Windows.Forms.DateTimePicker DateTimePickerTo;
        private System.Windows.Forms.ComboBox ComboBoxEdit;
        private System.Windows.Forms.Label labelProfiles;

        #endregion
    }
}
