/*
 * Entry point for a Windows Forms tool that runs in one of two ways. When the first argument
 * carries a specific marker, it runs one headless collection pass for the object identifier
 * embedded in that argument, and writes start, error and completion events to a health log.
 * Otherwise it picks a test viewer, a database import dialog or a single-instance check window
 * from the first argument. It loads every scheduled task first, and an optional second argument
 * gives the target identifier. A static license manager, set once at startup, gates every path
 * that does real work. Tracing is set up per mode before any `Tracer` call.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using System.Globalization;
using System.Windows.Forms;
using ELMLib.License;
using LogEventLevel = Ellavan.UAVR.Common.EventLog.LogEventLevel;
using ELMLib.Impersonation;
using ELMLib.Configuration;
using ELMLib;
using EventManager;

static class Launcher
{
    /// <summary>
    /// Assigned once near the start of `Main`, before any branch reads it through
    /// `GetLicenseManager`, so the readers in `Execute`, `ProcessTest` and `ProcessDBImport` never
    /// see it unset.
    /// </summary>
    private static ILicenseManager _licenseManager;

    public static ILicenseManager GetLicenseManager()
    {
        return _licenseManager;
    }

    private static void SetLicenseManager(ILicenseManager value)
    {
        _licenseManager = value;
    }

    [STAThread]
    static void Main(string[] args)
    {
        string moGuid = null;
        bool isSingleEventsRequested = false;
        bool isSpaceAvailable = false;
        try
        {
            // This must run before any form is created. `CatchException` sends UI-thread
            // exceptions to `App_ThreadException` instead of ending the process, while
            // `App_UnhandledException` only gets to trace faults on other threads.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            AppDomain.CurrentDomain.UnhandledException += App_UnhandledException;
            Application.ThreadException += new ThreadExceptionEventHandler(App_ThreadException); 

            // The maximum is raised before the minimum is set, so the minimum of 10 always stays
            // within the cap of 20 worker and I/O threads.
            ThreadPool.SetMaxThreads(20, 20);
            ThreadPool.SetMinThreads(10, 10);

            SetLicenseManager(new LicenseManager(Ellavan.AuditCore.ConfigServerFactory.GetInstance()));
            // With no arguments this is false and the interactive branch runs. Otherwise only a
            // marker inside the first argument selects the headless single-task run.
            isSingleEventsRequested = args.Length == 0 ? false : args[0].Contains(EncodedStringTable.GetString(-1020364840));

            if (isSingleEventsRequested)
            {
                // The identifier is the text after the first '='. If there is no '=', IndexOf
                // gives -1, the start becomes 0, and the whole argument is used.
                moGuid = args[0].Substring(args[0].IndexOf('=') + 1);

                try
                {
                    // Storage space and the root configuration are checked before tracing exists.
                    // A shortage is reported only through `Trace` and ends the run with no health
                    // events.
                    isSpaceAvailable = ConfigurationManager.IsSpaceAvailableByWatchDog();
                    if (!isSpaceAvailable)
                    {
                        Trace.TraceError(EncodedStringTable.GetString(-1020364856));
                        return;
                    }

                    ConfigurationManager.CheckNaRoot();
                }
                catch (Exception ex)
                {
                    // Tracing is not set up yet at this point, so a failed check is reported as a
                    // health log sequence of start, error and completed-with-errors. That way the
                    // outcome is still recorded against this object.
                    EventLogWrapper logWrapper = new EventLogWrapper(
                                                                     ELMLib.ProductInfo.GetProductInfo().EventLogSource,

                                                                     ELMLib.ProductInfo.GetProductInfo().EventLogName);


                    HealthLogWriter logWriter = new HealthLogWriter(logWrapper, new string[] { sessioninterfaces.Shared_Methods.ConvertEncodedManObjNameToNormal(moGuid) });
                    logWriter.LoadOmitList(GetMutedEventsSourceUids());
                    logWriter.AppendRecord(EventsHelper.GetStartTaskEvent());
                    logWriter.AppendRecord(EventsHelper.GetCommonErrorWithoutTargetEvent(
                                                                                         string.Format(
                                                                                                       CultureInfo.CurrentCulture,
                                                                                                       ResourceStrings.GetString02(),
                                                                                                       ex.Message)));
                    logWriter.AppendRecord(EventsHelper.GetTaskCompletedWithErrorsEvent());
                    return;

                }

                // Tracing is started per object before the registry settings are applied, so each
                // headless run writes to its own named trace target.
                InitTracing(moGuid);
                Tracer.InitFromRegistry();
                Tracer.TraceInfo(0, string.Format(CultureInfo.CurrentCulture, "Program Arguments: '{0}'", string.Join(" ", args)));

                Execute(moGuid);
            }
            else
            {
                try
                {
                    // If the root configuration check fails in interactive mode, the process exits
                    // quietly, without any tracing or message box.
                    ConfigurationManager.CheckNaRoot();
                }
                catch (Exception)
                {
                    return;
                }

                // With no arguments, the action defaults to the same value that later selects
                // `HandleCheckAction`. So a bare launch opens the check window. Arguments are
                // lower-cased and trimmed, so matching ignores case and surrounding spaces.
                string action = args.Length != 0 ? args[0].ToLower().Trim() : EncodedStringTable.GetString(-1020364692);
                if (action.Equals(EncodedStringTable.GetString(-1020364714)))
                {
                    InitTracing(EncodedStringTable.GetString(-1020364732));
                }
                else if (action.Equals(EncodedStringTable.GetString(-1020364725)))
                {
                    InitTracing(EncodedStringTable.GetString(-1020364743));
                }
                else
                {
                    InitTracing();
                }

                Tracer.InitFromRegistry();
                Tracer.TraceInfo(0, string.Format(CultureInfo.CurrentCulture, "Program Arguments: '{0}'", string.Join(" ", args)));

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                ConfigServerCommonConfiguration commonConfig = new ConfigServerCommonConfiguration();
                // Every scheduled task is loaded before the action is dispatched. A failure on any
                // one of them reaches the outer catch, and no window is shown.
                List<TaskInfo> tasks = LoadAllTasksNew(commonConfig);
                // An optional second argument names the target task. When it is missing, an empty
                // string is passed on.
                string taskGuid = args.Length > 1 ? args[1] : string.Empty;

                if (action == EncodedStringTable.GetString(-1020364714))
                {
                    ProcessTest(taskGuid, tasks, commonConfig);
                }
                else if (action == EncodedStringTable.GetString(-1020364725))
                {
                    ProcessDBImport(taskGuid, tasks, commonConfig);
                }
                else if (action == EncodedStringTable.GetString(-1020364692))
                {
                    HandleCheckAction(tasks, commonConfig);
                }
            }
        }
        catch (Exception ex)
        {
            //exception is already written to eventlog - no need to rewrite it here
            Tracer.TraceError(0, "Exception has been occured. " + ex.Message);
        }
    }

    /// <summary>
    /// Only traces the fault. Because of `CatchException`, the application keeps running after a
    /// UI-thread exception.
    /// </summary>
    static void App_ThreadException(object sender, ThreadExceptionEventArgs e)
    {
        Trace.TraceError(string.Format("Fatal error occured.\n{0}", e.Exception));
    }

    static void App_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        Trace.TraceError(string.Format("Fatal error occured.\n{0}", e.ExceptionObject));
    }

    /// <summary>
    /// Runs one collection pass for a single object. Its health events go to a per-object folder
    /// under the health storage, combined with the event log. The start event is written only when
    /// a daily report or a scheduled scan is due. The `finally` block writes the matching finish
    /// event under the same condition, so a logged start always gets a finish, even when the
    /// license check returns early or the collection throws.
    /// </summary>
    private static void Execute(string moGuid)
    {
        HealthDataProvider logWriter;
        bool isDailyReportRequired = false;
        bool scheduledScanCheckResult = false;

        TaskInfo ti = null;
        string LongTermString = string.Empty;
        isDailyReportRequired = false;
        scheduledScanCheckResult = false;

        string healthStoragePath = Path.Combine(ProductInfo.GetProductInfo().HealthStorage, moGuid);
        EventLogWrapper logWrapper = new EventLogWrapper(ProductInfo.GetProductInfo().EventLogSource, ProductInfo.GetProductInfo().EventLogName);
        logWriter = new HealthDataProvider(logWrapper, healthStoragePath, new string[] { sessioninterfaces.Shared_Methods.ConvertEncodedManObjNameToNormal(moGuid) });
        logWriter.LoadOmitList(GetMutedEventsSourceUids());
        try
        {

            ConfigServerCommonConfiguration commonConfig = new ConfigServerCommonConfiguration();
            // The short-term path is captured before anything that can throw, so the catch block
            // can hand it to `SaveReport`. If `ProductInfo` itself fails, the path stays empty and
            // `SaveReport` does nothing.
            LongTermString = ProductInfo.GetProductInfo().ShortTermPath;

            ti = TaskInfo.Load(moGuid, commonConfig);


            isDailyReportRequired = IsDailyCheckTime(ti);
            scheduledScanCheckResult = NeedTaskStart(ti);

            if (isDailyReportRequired || scheduledScanCheckResult) 
            {
                logWriter.AppendRecord(EventsHelper.GetStartTaskEvent());
            }

            // When the license is invalid, the pass ends here. Expired takes precedence over
            // freeware, and any other case is reported as unavailable, with only a trace and no
            // health error event.
            if (GetLicenseManager().IsExpired || GetLicenseManager().IsUnavailable || GetLicenseManager().IsFreeware)
            {
                var message = GetLicenseManager().IsExpired

                                  ? EncodedStringTable.GetString(-1020364314)
                                  : GetLicenseManager().IsFreeware
                                            ? EncodedStringTable.GetString(-1020364488)
                                            : EncodedStringTable.GetString(-1020364651);

                Tracer.TraceInfo(0, "License is invalid. " + message);
                return;
            }

            //Collect events here
            ServerReportCollector p = new ServerReportCollector(ti, commonConfig, logWriter, scheduledScanCheckResult);

            // Two network identities are prepared: the legacy root credentials stored for this
            // object, and the active storage account from the common configuration.
            Credentials legacyRootCredentials = ConfigurationHelper.GetCredentialsFromLegacyRoot(ti.MoGuid);
            ITokenProvider legacyRootProvider = new NetworkTokenProvider(legacyRootCredentials.Login, legacyRootCredentials.Password);
            ITokenProvider currentProvider = new NetworkTokenProvider(commonConfig.ActiveStorageAccount, commonConfig.ActiveStoragePassword);

            using (IImpersonationToken current = currentProvider.CreateToken())
            using (IImpersonationToken legacyRoot = legacyRootProvider.CreateToken())
            {
                // When the long-term and short-term locations are the same, the legacy root token
                // serves both roles. Otherwise the second role uses the active storage account
                // token. Both tokens are disposed after the report, in reverse order of creation.
                bool isLongEqualsToShortTerm = TaskInfo.IsLongAndShortTermEquals(ti, ProductInfo.GetProductInfo().ShortTermPath);
                if (isLongEqualsToShortTerm)
                {
                    p.RunReport(legacyRoot, legacyRoot, ProductInfo.GetProductInfo().ShortTermPath);
                }
                else
                {
                    p.RunReport(legacyRoot, current, ProductInfo.GetProductInfo().ShortTermPath);
                }
            }

        }
        catch (Exception ex1)
        {
            // The failure is recorded as a health error, and a placeholder failed session is
            // stored so a report still shows it. The exception is then rethrown, so the outer
            // handler in `Main` traces it and the `finally` block still writes the finish event.
            logWriter.AppendRecord(EventsHelper.GetCommonErrorWithoutTargetEvent(
                                                                                 string.Format(ResourceStrings.GetString37(), ex1.Message)));

            SaveReport(LongTermString, moGuid);
            throw;//exception is already written to event log - no need to rewrite it here
        }
        finally
        {
            if (isDailyReportRequired || scheduledScanCheckResult)
            {
                GenerateFinishMessage(logWriter);
                logWriter.ClearDailyLogEventsSummary();
            }
        }
    }

    /// <summary>
    /// Adds a failed session, marked as an unavailable source with a standard error text, to the
    /// session store for this object. It then prunes the store. Nothing happens if either the path
    /// or the identifier is empty. Every error inside is only traced, so it never hides the
    /// exception that led here.
    /// </summary>
    private static void SaveReport(string LongTermString, string moGuid)
    {
        if (String.IsNullOrEmpty(LongTermString) || String.IsNullOrEmpty(moGuid))
            return;

        try
        {
			// we need to show error information even if report isn't available
			
			SessionProvider sessionProvider = new SessionProvider();
            sessionProvider.Initialize(LongTermString, moGuid, sessioninterfaces.eSessionProvider.CPReports);

            var Session = new Session
                {
                    DateTimeGenerated = DateTime.Now.ToUniversalTime(),
                    ManagedObjectName = moGuid,
                    IsHiddenSession = false,
                    ErrorText = ResourceStrings.GetString10(),
                    Status = sessioninterfaces.SessionStatus.ssFailureUnavailableSource
                };

            sessionProvider.AddSession(Session);

            var sessions = new List<Session>(); 


            // Sessions are ordered by their generation time in UTC, with the oldest first.
            List<sessioninterfaces.IChangeReporterSession> s1 = sessionProvider.AllSessions;
            s1.Sort((prev,  next) => (prev.DateTimeGenerated.ToUniversalTime().CompareTo(next.DateTimeGenerated.ToUniversalTime())));
            // Hidden sessions are excluded from pruning. If any stored session is not a `Session`,
            // `Cast` throws, and the catch below traces the error.
            sessions.AddRange(sessionProvider.AllSessions.Cast<Session>().Where(m => !m.IsHiddenSession));
            

            // Every visible session except the last in the list is deleted. For example, with
            // three visible sessions, indices 0 and 1 are removed and only the one at index 2 is
            // kept.
            if(sessions.Count > 1)
            {
                for (int i = 0; i < sessions.Count - 1;i++ )
                {
                    sessionProvider.DeleteSession(String.Empty, String.Empty, sessions[i]);
                }
            }
        }
        catch (Exception ex)
        {
            Trace.TraceError(string.Format("SaveReport error: {0}", ex));            
        }
    }

    /// <summary>
    /// Picks one finish event from the levels recorded so far. Error outranks Warn. A summary
    /// holding both Error and Warn gives "completed with errors", a summary with only Warn gives
    /// "completed with warnings", and anything else counts as success.
    /// </summary>
    static void GenerateFinishMessage(IHealthDataProvider logWriter)
    {
        if (logWriter.GetLogEventsSummary().ContainsKey(LogEventLevel.Error))
        {
            ((IEventLogWriter)logWriter).AppendRecord(EventsHelper.GetTaskCompletedWithErrorsEvent());
            Trace.TraceInformation("Task completed with errors");
        }

        else if (!logWriter.GetLogEventsSummary().ContainsKey(LogEventLevel.Error) && logWriter.GetLogEventsSummary().ContainsKey(LogEventLevel.Warn))
        {
            ((IEventLogWriter)logWriter).AppendRecord(EventsHelper.GetTaskCompletedWithWarningsEvent());
            Trace.TraceInformation("Task completed with warnings");
        }
        else
        {
            ((IEventLogWriter)logWriter).AppendRecord(EventsHelper.GetTaskSuccessfullyCompletedEvent());
            Trace.TraceInformation("Task successfully completed");
        }
    }

    /// <summary>
    /// Returns only the full path of a file that sits next to the running assembly. The file is not
    /// read here. Callers pass the path to `LoadOmitList`.
    /// </summary>
    static string GetMutedEventsSourceUids()
    {
        Assembly asm = Assembly.GetExecutingAssembly();

        string uidFileNameFullPath = Path.Combine(Path.GetDirectoryName(asm.Location), EncodedStringTable.GetString(-1020365199));
        return uidFileNameFullPath;
    }

    /// <summary>
    /// Interactive database import. After the license check, it shows a message box, since this
    /// mode has a user. The modal dialog then runs while the active storage token is held, and the
    /// token is disposed when the dialog closes.
    /// </summary>
    private static void ProcessDBImport(string moGuid, List<TaskInfo> ti, ConfigServerCommonConfiguration commonConfig)
    {
        if (GetLicenseManager().IsExpired || GetLicenseManager().IsUnavailable || GetLicenseManager().IsFreeware)
        {
            var message = GetLicenseManager().IsExpired
                                      ? EncodedStringTable.GetString(-1020364314)
                                      : GetLicenseManager().IsFreeware
                                                ? EncodedStringTable.GetString(-1020364488)
                                                : EncodedStringTable.GetString(-1020364651);

            Tracer.TraceInfo(0, "License is invalid. " + message);
            MessageBox.Show(message, Messages.GetMessage020(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }


        ITokenProvider tokenProvider = new NetworkTokenProvider(
            commonConfig.ActiveStorageAccount, commonConfig.ActiveStoragePassword);
        using (IImpersonationToken token = tokenProvider.CreateToken())
        {
            DbImporter dbImporter = new DbImporter(ti, moGuid, new TestHealthDataProvider(), token);
            dbImporter.ShowDialog();
        }
    }

    /// <summary>
    /// Interactive test viewer. The license check matches `ProcessDBImport`. The event viewer works
    /// with a test health provider and the temporary path. The impersonation context is disposed in
    /// `finally` when the dialog closes, before the `using` releases the token.
    /// </summary>
    private static void ProcessTest(string moGuid, List<TaskInfo> ti, ConfigServerCommonConfiguration commonConfig)
    {
        if (GetLicenseManager().IsExpired || GetLicenseManager().IsUnavailable || GetLicenseManager().IsFreeware)
        {
            var message = GetLicenseManager().IsExpired
                                      ? EncodedStringTable.GetString(-1020364314)
                                      : GetLicenseManager().IsFreeware
                                                ? EncodedStringTable.GetString(-1020364488)
                                                : EncodedStringTable.GetString(-1020364651);

            Tracer.TraceInfo(0, "License is invalid. " + message);
            MessageBox.Show(message, Messages.GetMessage020(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }

        ITokenProvider tokenProvider = new NetworkTokenProvider(
            commonConfig.ActiveStorageAccount, commonConfig.ActiveStoragePassword);
        using (IImpersonationToken token = tokenProvider.CreateToken())
        {
            var impersonationContext = new ImpersonationContext(token);
                
                try
                {


                    FormEventViewer fev = new FormEventViewer(ti, moGuid, new TestHealthDataProvider(), ProductInfo.GetProductInfo().TempPath);


                    fev.ShowDialog();
                }
                finally
                {
                    ((IDisposable)impersonationContext).Dispose();

                }


            }
            
        }


    /// <summary>
    /// Builds a task list from the system's scheduled tasks. Each task's identifier is the text
    /// after the first '=' in its parameters, with surrounding quotes trimmed. For example,
    /// `id="abc"` gives `abc`. One task that fails to load makes the whole call throw.
    /// </summary>
    static List<TaskInfo> LoadAllTasksNew(ConfigServerCommonConfiguration config)
    {
        List<PrivaLio.TaskScheduler.Task> tasks = ELMLib.Funcs.GetSheduleTasks();
        var result = new List<TaskInfo>();
        foreach (var task in tasks)
        {
            string prm = task.Parameters;
            string mo_guid = prm.Substring(prm.IndexOf('=') + 1).Trim('"');
            result.Add(TaskInfo.Load(mo_guid, config));
        }

        return result;
    }

    //reading daily notification part
    private static bool IsDailyCheckTime(TaskInfo task)
    {
        bool res;
        bool isStateLoaded;
        string dailyNotificationStateFilePath = Path.Combine(Path.Combine(ProductInfo.GetProductInfo().ConfigurationStorage, task.Profile), EncodedStringTable.GetString(-1020366606));
        StatesOfNotifier notifierData = ServerReportCollector.LoadNotifierState(dailyNotificationStateFilePath, out isStateLoaded);
        // The daily report is due when the last completed notification falls on an earlier local
        // date and the current time of day has reached the task's report time. For example, last
        // done yesterday, report time 03:00, now 09:00 gives true. If the last one was done today,
        // it gives false.
        res = notifierData.isToday3amNotificationCompl.ToLocalTime().Date < DateTime.Now.Date && DateTime.Now.TimeOfDay >= task.DailyReportTime;
        return res;
    }

    private static bool NeedTaskStart(TaskInfo task)
    {    	
    	return false;
    }

    /// <summary>
    /// The command-line check mode. The trace calls bracket the single-instance window shown by
    /// `SaveState`.
    /// </summary>
    private static void HandleCheckAction(List<TaskInfo> tasks, ConfigServerCommonConfiguration commonConfig)
    {
        Tracer.TraceInfo(0, "Starting check from command line");
        SaveState(tasks, commonConfig);
        Tracer.TraceInfo(0, "Finished check from command line");
    }

    //app can be started as service for few time - only first instance is enabled
    private static void SaveState(List<TaskInfo> tasks, ConfigServerCommonConfiguration commonConfig)
    {

        // The mutex is named and granted full control for the World SID, so processes running
        // under other accounts can open it. Only the process that creates it shows the window.
        string FORM1LOCKNAME = EncodedStringTable.GetString(-1020363917);
        System.Security.AccessControl.MutexSecurity mSec = new System.Security.AccessControl.MutexSecurity();
        mSec.AddAccessRule(new System.Security.AccessControl.MutexAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null), System.Security.AccessControl.MutexRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
        Mutex MyLock = null;


        try
        {
            bool createdNew;
            // The mutex is not owned at creation. `createdNew` is true only for the first process,
            // and later instances just trace and return.
            MyLock = new Mutex(false, FORM1LOCKNAME, out createdNew, mSec);
            if (createdNew)
            {
                try
                {
                    // The wait is required before `ReleaseMutex`, because releasing a mutex the
                    // thread does not own would throw.
                    MyLock.WaitOne();
                    Tracer.TraceInfo(0, "[FormEventViewer] mutex is acquired");
                    new EventManager.UI.SingeUI(tasks, commonConfig).ShowDialog();

                }
                finally
                {
                    MyLock.ReleaseMutex();
                }
            }
            else
            {
                Tracer.TraceInfo(0, "[FormEventViewer] mutex isn't available");
            }
        }
        finally
        {
            // The handle is closed in every case, including when the constructor succeeded but the
            // dialog threw. This lets a later launch create the mutex again.
            if (MyLock != null)
                MyLock.Close();
        }
    }

    /// <summary>
    /// Trace output is named after the process and the given identifier, formatted with the
    /// invariant culture, for example `EventManager_abc`. The other overload uses only the trace
    /// directory.
    /// </summary>
    private static void InitTracing(string moGuid)
    {
        PrivaLio.TraceHelper.InitTracing(ProductInfo.GetProductInfo().TraceLogDir, String.Format(CultureInfo.InvariantCulture, "{0}_{1}", GetProcessName(), moGuid));
    }

    private static void InitTracing()
    {
        PrivaLio.TraceHelper.InitTracing(ProductInfo.GetProductInfo().TraceLogDir);
    }

    /// <summary>
    /// Returns the main module file name without its extension. The `Process` object is disposed
    /// after use.
    /// </summary>
    public static string GetProcessName()
    {
        string name = null;
        using(Process process = Process.GetCurrentProcess())
        {
            name = Path.GetFileNameWithoutExtension(process.MainModule.FileName);
        }
        
        return name;
    }
}
