/*
 * Gathers event logs from one machine and checks that its audit policies and event-log settings
 * meet what a task's configuration asks for. The instance EventCollect runs up to two worker
 * threads: one that collects the regular logs and one, if removable-storage auditing is on, that
 * reads an event trace session. Both add into one shared, locked result list. The regular-log path
 * uses either an in-process .NET collector or a RemotedLogCollector created through the remote
 * activator, which gets a duplicated copy of the calling thread's token. The static Check methods
 * build required policy and log lists from the configuration's audit flags, compare them with what
 * the machine reports, and return the gaps as Error entries instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Ellavan.WSA.Common;
using remotinghost;
using SCMLib.AuditConfigurator;
using SCMLib.DataCollecting;
using SCMLib.DataCollecting.DHCP;
using SCMLib.DataCollectors.EventLog;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Listeners;
using SCMLib.Impersonation;
using SCMLib.EventAnalysis.Streams;
using SCMLib.ThreadManagement;
using SCMLib.TaskInfo.Version3;
using SCMLib.Properties;
using SCMLib.Privileges;

#region Aliases
using LogType = SCMLib.AuditConfigurator.LogType;
using Configuration = SCMLib.TaskInfo.Version3.Configuration;
using LastEventInfo = SCMLib.DataCollectors.EventLog.LastEventInfo;
using LogNames = SCMLib.Properties.LogNames;
using Resources = SCMLib.Properties.Resources;
#endregion

namespace SCMLib.Impl
{
    /// <summary>
    /// Holds the per-task options, configuration and remote-activator manager given to the
    /// constructor, so one instance can serve repeated EventCollect calls for different machines.
    /// </summary>
    internal class SecurityLogCollector
    {
        private ServerProcessorOptions _options;
        private Configuration _taskInfo;
        /// <summary>
        /// Passed on to every collector and to the remote RemotedLogCollector as its host-name
        /// flag.
        /// </summary>
        private bool _reallyUseHostName;
        /// <summary>
        /// Task identifier handed to the remote collector; it is separate from the local taskId in
        /// EventCollect, which holds the tracer's thread-local source id.
        /// </summary>
        private string taskId;
        /// <summary>
        /// Source of RemoteActivatorClient instances; each non-.NET collection gets its own client
        /// and disposes it when finished.
        /// </summary>
        private RemoteActivatorManager _remoteMngr;
        /// <summary>
        /// Working folder handed to the event trace session runner.
        /// </summary>
        private string _reportTempFolder;

        public SecurityLogCollector(ServerProcessorOptions opts, Configuration cfg, String taskId, RemoteActivatorManager remoteMngr, bool reallyUseHostName, string reportTempFolder)
        {
            _options = opts;
            _taskInfo = cfg;
            _reallyUseHostName = reallyUseHostName;
            this.taskId = taskId;
            _remoteMngr = remoteMngr;
            _reportTempFolder = reportTempFolder;
        }

        /// <summary>
        /// Runs the collection threads under a timeout and returns everything they gathered. The
        /// log order follows which thread finishes first. Thread failures become Error entries on
        /// errors, so the caller gets a partial or empty result instead of an exception from a
        /// worker.
        /// </summary>
        internal ICollection<EventLogFile> EventCollect(
            string machineName,
            IDictionary<string, LastEventInfo> checkPoints,
            string resultFileNamePrefix,
            IErrorListener errors,
            ICancellationToken cancellation,
            NetworkCredential credential = null,
            TimeInterval timeInterval = null)
        {
            // The nested source lets this method cancel its own workers on timeout without
            // cancelling the caller's token, and the using block disposes it after all waits and
            // aborts are done.
            using (var nestedCancellationTokenSource = new NestedCancellationTokenSource(cancellation))
            {
                // Errors reported through listener by the regular-log collection are held here and
                // forwarded to errors only in the finally block.
                var tmpErrors = new List<SCMLib.ServerSessions.Error>();
                var listener = new ErrorsToList3(tmpErrors);
                var resultLogs =
                    new List<EventLogFile>();
                try
                {
                    var cancellationToken = nestedCancellationTokenSource.Token;
                    // The worker threads copy this id into their own thread-local tracer slot, so
                    // their trace output carries the caller's source id.
                    var taskId = Tracer.ThreadLocalSourceId;
                    var collectionThreads = new List<Thread>();

                    var systemLogThread = new Thread(() =>
                    {
                        Tracer.ThreadLocalSourceId = taskId;
                        try
                        {
                            // Calls the overload that takes a credential, a time interval and the
                            // nested token; the lock is needed because the second thread may add
                            // to resultLogs at the same time.
                            var logs = EventCollect(machineName, checkPoints, resultFileNamePrefix, listener, credential, timeInterval, cancellationToken);
                            lock (resultLogs)
                                resultLogs.AddRange(logs);
                        }
                        catch (OperationCanceledException)
                        {
                            Tracer.TraceInfo("Thread of collect eventlogs from \"" + machineName + "\" was cancelled");
                            // If the caller's own token is not cancelled, the cancellation came
                            // from the timeout path below, so it is reported as an error; a
                            // caller-requested cancel is only traced.
                            if (!cancellation.IsCancellationRequested)
                            {
                                var s = Resources.EventlogCollectionError;
                                errors.Add(new SCMLib.ServerSessions.Error(SeverityLevel.Error, machineName,
                                    Funcs.CurrentCultureFormatter(s, new object[] { "", "Thread execution was cancelled" })));
                            }
                        }
                        catch (ThreadAbortException e)
                        {
                            var s = Resources.EventlogCollectionError;
                            Tracer.TraceInfo(string.Format("Thread of collect eventlogs from \"{0}\" was cancelled (state={1}): {2}", machineName, e.ExceptionState, e));
                            errors.Add(new SCMLib.ServerSessions.Error(SeverityLevel.Error, machineName, Funcs.CurrentCultureFormatter(s, new object[] { "", "Thread execution was cancelled" })));
                        }
                        catch (Exception e)
                        {
                            var s = Resources.EventlogCollectionError;
                            Tracer.TraceInfo(string.Format("Thread of collect eventlogs from \"{0}\" was aborted by error: {1}", machineName, e));
                            errors.Add(new SCMLib.ServerSessions.Error(SeverityLevel.Error, machineName, Funcs.CurrentCultureFormatter(s, new object[] { "", e.Message })));
                        }
                    });
                    // Apartment state must be set before Start. Only the non-.NET path runs this
                    // thread as STA.
                    if (!_options.UseDotNetToCollectEventLogs)
                        systemLogThread.SetApartmentState(ApartmentState.STA);
                    // As a background thread it cannot keep the process alive if it hangs after
                    // the waits give up.
                    systemLogThread.IsBackground = true;
                    systemLogThread.Start();
                    collectionThreads.Add(systemLogThread);

                    // The event trace session collection runs only when removable-storage auditing
                    // is enabled in the configuration.
                    if (_options.Config.Audit[ReportFlags.RemovableStorage])
                    {
                        var etwTraceSessionThread = new Thread(() =>
                        {
                            Tracer.ThreadLocalSourceId = taskId;
                            try
                            {
                                // Uses the overload that takes only the checkpoint values and
                                // reports straight to the caller's errors, not to tmpErrors.
                                var logs = EventCollect(machineName, checkPoints.Values, resultFileNamePrefix, errors);
                                lock (resultLogs)
                                    resultLogs.AddRange(logs);
                            }
                            catch (ThreadAbortException e)
                            {
                                var s = Resources.EventlogCollectionError;
                                Tracer.TraceInfo(string.Format("Thread of collect eventlogs from \"{0}\" was cancelled (state={1}): {2}", machineName, e.ExceptionState, e));
                                errors.Add(new SCMLib.ServerSessions.Error(SeverityLevel.Error, machineName, Funcs.CurrentCultureFormatter(s, new object[] { "", "Thread execution was cancelled" })));
                            }
                            catch (Exception e)
                            {
                                var s = Resources.EventlogCollectionError;
                                Tracer.TraceInfo(string.Format("Thread of collect eventlogs from \"{0}\" was aborted by error: {1}", machineName, e));
                                errors.Add(new SCMLib.ServerSessions.Error(SeverityLevel.Error, machineName, Funcs.CurrentCultureFormatter(s, new object[] { "", e.Message })));
                            }
                        });

                        etwTraceSessionThread.SetApartmentState(ApartmentState.STA);
                        etwTraceSessionThread.IsBackground = true;
                        etwTraceSessionThread.Start();
                        collectionThreads.Add(etwTraceSessionThread);
                    }
                    Tracer.TraceInfo(
                        Tracer.Level.Level50,
                        string.Format(
                            "log collecting timeout = {0}.",
                            _options.LogCollectingTimeout));
                    // If the first JoinAll returns false, the nested token is cancelled so
                    // cooperating collectors can stop. The threads then get one more minute, and
                    // any still running are aborted, with a one-minute limit on the abort wait.
                    if (!ThreadHelper.JoinAll(collectionThreads, cancellation, _options.LogCollectingTimeout))
                    {
                        nestedCancellationTokenSource.Cancel();
                        if (!ThreadHelper.JoinAll(collectionThreads, cancellation, TimeSpan.FromMinutes(1)))
                        {
                            ThreadHelper.AbortAll(collectionThreads, "Thread of collect eventlogs", TimeSpan.FromMinutes(1));
                        }
                    }

                }
                finally
                {
                    // Runs even if the waits throw, so errors already gathered by the regular-log
                    // collection still reach the caller.
                    foreach (var tmpErr in tmpErrors)
                        errors.Add(tmpErr);
                }

                return resultLogs;
            }
        }

        /// <summary>
        /// Collects the regular logs by one of two routes. The .NET route runs only when the option
        /// is on and timeInterval is non-null. Otherwise, including when the option is on but no
        /// interval is given, the remote-activator route is used. Errors are added to errors, and
        /// an empty or partial list comes back instead of an exception, except for cancellation and
        /// thread abort from the .NET route.
        /// </summary>
        private IEnumerable<EventLogFile> EventCollect(
            string machineName,
            IDictionary<string, LastEventInfo> checkPoints,
            string resultFileNamePrefix,
            IErrorListener errors,
            NetworkCredential credential,
            TimeInterval timeInterval,
            INestedCancellationToken cancellation)
        {
            var collectedLogs = new List<EventLogFile>();
            if (_options.UseDotNetToCollectEventLogs)
                if (timeInterval != null)
                {
                    var dotNetCollector = new NewEventLogCollector.DotNetECRunnerForWindows(machineName, _taskInfo,
                        _reallyUseHostName, credential, cancellation, _options.PercentageEventLogSizeToUsePreExport);
                    try
                    {
                        // Cancellation and thread abort are rethrown so the calling thread's
                        // handlers in the public EventCollect can tell them apart from ordinary
                        // failures.
                        return dotNetCollector.EventCollect(timeInterval, checkPoints, resultFileNamePrefix, errors);
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        var s = Resources.EventlogCollectionError;
                        Tracer.TraceFormatInfo("Collecting eventlogs from {0} was canceled by error. error={1}", machineName,
                            ex);
                        errors.Add(new ServerSessions.Error(SeverityLevel.Error, machineName,
                            Funcs.CurrentCultureFormatter(s, new object[] { "", ex.Message })));
                        // On any other failure of the .NET collector the empty collectedLogs is
                        // returned; the remote route is not tried as a fallback.
                        return collectedLogs;
                    }
                }

            RemoteActivatorClient remoteClient = null;
            RemotedLogCollector eventCollector = null;
            ImpersonationToken credentialsHelper = null;

            try
            {
                // This local is always true and is passed as the last constructor argument of the
                // remote collector.
                var reallyUseHostName = true;

                remoteClient = _remoteMngr.GetClient();
                // Wraps the current thread's token so it can be duplicated for the remote side and
                // disposed in the finally block.
                credentialsHelper = new ImpersonationToken(PrivilegeCounter.GetThreadToken());
                // The duplicated handle is passed to the remote object as a 64-bit integer so it
                // can travel in the constructor arguments.
                IntPtr lpTargetTokenHandle = remoteClient.DuplicateAccessTokenForRemoteUsing(credentialsHelper.TokenHandle);

                // The argument array follows the order of the RemotedLogCollector constructor
                // parameters: configuration, task id, host-name flag, token handle, then the final
                // boolean.
                eventCollector
                    = remoteClient.CreateInstance<RemotedLogCollector>(
                        new object[] {_taskInfo, taskId, _reallyUseHostName, lpTargetTokenHandle.ToInt64(), reallyUseHostName});

                // Decided from the credential given to this call and passed per call to the remote
                // EventCollect, separately from the constructor flag.
                var isServiceAccount = ImpersonateHelper.IsServiceAccount(credential);

                ICollection<SCMLib.ServerSessions.Error> errs;

                // The remote call returns its errors through an out collection, not a listener.
                // Each error is traced locally and then forwarded.
                collectedLogs.AddRange(eventCollector.EventCollect(machineName, checkPoints.Values, resultFileNamePrefix,
                    isServiceAccount, out errs));
                foreach (var err in errs)
                {
                    Tracer.TraceInfo(err.ToTraceString());
                    errors.Add(err);
                }
               return collectedLogs;
            }
            catch (Exception ex)
            {
                var s = Resources.EventlogCollectionError;
                Tracer.TraceFormatInfo("Collecting eventlogs from {0} was canceled by error. error={1}", machineName,
                    ex);

                errors.Add(new ServerSessions.Error(SeverityLevel.Error, machineName,
                    Funcs.CurrentCultureFormatter(s, new object[] {"", ex.Message})));
            }
            finally
            {
                // Cleanup runs in reverse order of creation: dispose the remote collector,
                // disconnect it from the client, dispose the client, then release the local token
                // wrapper.
                if (remoteClient != null)
                {
                    if (eventCollector != null)
                    {
                        eventCollector.Dispose();
                        remoteClient.Disconnect(eventCollector);
                    }
                    remoteClient.Dispose();
                }

                if (credentialsHelper != null)
                    credentialsHelper.Dispose();
            }

            // Reached only after an exception was caught; collectedLogs then holds whatever was
            // added before the failure, usually nothing.
            return collectedLogs;
        }

        /// <summary>
        /// Collects events from the event trace session, starting from the checkpoint stored for
        /// the System log on this machine. Any exception is recorded as an Error and an empty list
        /// is returned.
        /// </summary>
        private ICollection<EventLogFile> EventCollect(
            string machineName,
            ICollection<LastEventInfo> checkPoints,
            string resultFileNamePrefix,
            IErrorListener errors)
        {
            var resultLogs
                = new List<EventLogFile>();

            // Only the System-log checkpoint is used, and it is passed to the runner as a
            // one-element array.
            var checkPoint = EcRunnerForWindows.GetLastEvent(checkPoints, machineName, LogNames.System);

            // Rotation size and retention minutes come straight from the processor options.
            var etsCollectionSettings = new EtsCollectionSettings {LogRotationMaxBytes = _options.EtsLogRotationMaxBytes,
                LogRemoveRetentionMinutes = _options.EtsLogRemoveRetentionMinutes};

            var etsCollectoinRunner
                    = new EcRunnerForEventTraceSession(machineName, _reportTempFolder, _reallyUseHostName, etsCollectionSettings);

            try
            {
                resultLogs
                    .AddRange(etsCollectoinRunner.EventCollect(new[] { checkPoint }, resultFileNamePrefix, errors));
            }
            catch (Exception e)
            {
                var s = Resources.EventlogCollectionError;
                Tracer.TraceFormatInfo("Error while collection log from EventTraceSession={0}: {1}", machineName, e);
                errors.Add(new ServerSessions.Error(SeverityLevel.Error, machineName,
                    Funcs.CurrentCultureFormatter(s, new object[] { "", e.Message })));
            }
            return resultLogs;
        }

        /// <summary>
        /// Runs the given collector on an STA thread, creating one when needed, and under
        /// impersonation when a token wrapper is given. A null credentialsHelper means no
        /// impersonation, because a using block over null is allowed and disposes nothing.
        /// </summary>
        private static ICollection<EventLogFile> CollectEventLogs(
            IECRunner eventCollector,
            ICollection<LastEventInfo> checkPoints,
            string resultFileNamePrefix,
            ImpersonationToken credentialsHelper,
            bool isServiceAccount,
            IErrorListener errors)
        {
            ICollection<EventLogFile> collectedLogs = null;
            // Runs inline when the current thread is already STA, or when the service-account flag
            // is set, in which case the apartment state is not checked.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA || isServiceAccount)
            {
                using (credentialsHelper != null ? new ImpersonationContext(credentialsHelper) : null)
                {
                    collectedLogs = eventCollector.EventCollect(checkPoints, resultFileNamePrefix, errors);
                }
            }
            else
            {
                Exception thisEx = null;
                // Starts as an empty list so that an aborted helper thread leaves the caller with
                // no logs instead of null.
                collectedLogs = new List<EventLogFile>();

                // Carried into the helper thread so its trace output keeps the same source id.
                var taskId = Tracer.ThreadLocalSourceId;
                var methodThread = new Thread(() =>
                        {
                            try
                            {
                                Tracer.ThreadLocalSourceId = taskId;
                                using (credentialsHelper != null ? new ImpersonationContext(credentialsHelper) : null)
                                {
                                    collectedLogs = eventCollector.EventCollect(checkPoints, resultFileNamePrefix, errors);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Exceptions cannot cross thread boundaries, so the helper stores
                                // the exception for the calling thread to rethrow after Join.
                                thisEx = ex;
                            }
                        });
                methodThread.SetApartmentState(ApartmentState.STA);
                methodThread.IsBackground = true;
                try
                {
                    methodThread.Start();
                    // Join has no timeout here; it waits as long as the collector runs unless this
                    // thread is aborted.
                    methodThread.Join();
                }
                catch (ThreadAbortException)
                {
                    // If the waiting thread is aborted, the helper is aborted too so it does not
                    // keep running unobserved; the runtime re-raises the abort after this catch
                    // block.
                    methodThread.Abort();
                }

                // The captured failure is rethrown as an EventLogException that keeps the message
                // and wraps the original as its inner exception.
                if (thisEx != null)
                    throw new System.Diagnostics.Eventing.Reader.EventLogException(thisEx.Message, thisEx);
            }
            return collectedLogs;
        }

        /// <summary>
        /// Compares the audit policy configured on the machine with what the configuration needs
        /// and returns warnings for the shortfall. Major version 6 and above are read through the
        /// registry and checked against subcategories; older systems are read through LSA and
        /// checked against legacy categories.
        /// </summary>
        internal static ICollection<SCMLib.ServerSessions.Error> CheckAuditPolicies(
            string computerName,
            Configuration taskInfo,
            bool useHostName,
            bool isNt4,
            bool isServiceAccount)
        {
            var errors = new List<SCMLib.ServerSessions.Error>();

            // When useHostName is set, the machine name is replaced by null for the version and
            // registry calls; the LSA call below still uses computerName.
            var realMachineName = computerName;
            if (useHostName)
                realMachineName = null;

            AuditCategoryMap computerPoliciesMap, requiredPoliciesMap;
            var missingPoliciesMap = new AuditCategoryMap();

            // Keyed by category only through AuditStateComparer, so lookups below find the
            // configured entry for a category whatever its state flags.
            var compPolMap = new SCMLib.Streams.Util.HashSet20<AuditState>(new AuditStateComparer());

            var osVersion
                = Funcs.GetOsVersion(realMachineName);

            if (osVersion.Major >= 6)
            {
                global::LocalPolicyEditor.AuditPolVersion auditPolVersion;
                try
                {
                    auditPolVersion
                        = global::LocalPolicyEditor.AuditPolicyList.GetAuditPolVersion(realMachineName);
                }
                catch (ArgumentOutOfRangeException)
                {
                    // An ArgumentOutOfRangeException from the version lookup becomes an Exception
                    // whose message carries major.minor, for example 10.0 for version 10.0.
                    throw new Exception(
                        string.Format(global::SCMLib.Properties.Resources.InvalidOsVersionForAudit,
                            string.Format("{0}.{1}", osVersion.Major, osVersion.Minor)));
                }
                
                computerPoliciesMap
                    = AuditProspector.GetAuditPolicyViaRegistry(realMachineName, auditPolVersion, isServiceAccount);

                requiredPoliciesMap
                    = GenerateVistaPolicyList(taskInfo, osVersion, isNt4);
            }
            else
            {
                computerPoliciesMap
                    = AuditProspector.GetPolicyViaLsa(computerName);
                requiredPoliciesMap
                    = GenerateLegacyPolicyList(taskInfo, isNt4);
            }

            compPolMap.Put(computerPoliciesMap.Map);

            // A required category missing entirely is added whole. A category that is present but
            // lacks some required flags is added with just the missing flags.
            foreach (var audit in requiredPoliciesMap.Map)
            {
                if (compPolMap.Contains(audit))
                {
                    var policy = compPolMap.Get(audit);
                    // Example: if Success is required and the machine has only Failure, then
                    // Failure & Success is 0, not Success. The missing entry gets Success &
                    // ~Failure, which is Success.
                    if ((policy.State & audit.State) != audit.State)
                    {
                        var issuedFlag = new AuditState();
                        issuedFlag.Category = audit.Category;
                        issuedFlag.State = audit.State & ~policy.State;

                        missingPoliciesMap.Map.Add(issuedFlag);
                    }
                }
                else
                {
                    missingPoliciesMap.Map.Add(audit);
                }
            }

           // Missing entries are turned into warnings by AuditProspector; with nothing missing,
           // the returned list holds only what that call produces for an empty map.
           errors.AddRange(AuditProspector.GenerateWarningForMissingAuditPolicies(computerName, missingPoliciesMap));
           return errors;
        }


        /// <summary>
        /// Works out which event logs the configuration relies on, asks the configurator to check
        /// their settings and returns the problems as Error entries. Log settings are checked for
        /// the whole list at once; the event trace session settings are checked separately when
        /// removable-storage auditing is on.
        /// </summary>
        internal static ICollection<SCMLib.ServerSessions.Error> CheckEventLogSettings(
            string computerName,
            Configuration taskInfo,
            NetworkCredential credentials,
            bool useHostName,
            bool ntApi)
        {
            // As in CheckAuditPolicies, null stands for the machine name when useHostName is set,
            // but the platform lookup and errors use computerName.
            var realMachineName = computerName;
            if (useHostName)
                realMachineName = null;
            var osVersion = Funcs.GetOsVersion(realMachineName);

            var isServiceAccount = ImpersonateHelper.IsServiceAccount(credentials);
            var logInfoList = new List<LogInfo>();

            // Stays 0 and is passed as the size of every LogInfo built here.
            UInt64 logSize = 0;

            var platformInfo = Funcs.GetPlatformInfo(computerName, useHostName);
            var configurator = new EventLogSettingsConfigurator(realMachineName, useHostName, platformInfo,
                isServiceAccount);

            if (osVersion.Major >= 6)
            {
                // Bit flags saying which optional logs were found. Setup is added whenever DNS
                // resource or DHCP configuration auditing is on, whether or not the matching
                // server log exists.
                EventLogs logExistence = EventLogs.None;
                if ((bool)(taskInfo.Audit & (AuditType)ReportFlags.DNSResource))
                {
                    // The && short-circuits, so the DNS-server query runs only if the DNS log
                    // exists as an Etw log.
                    if (EventLogSettingsConfigurator.IsLogExist(realMachineName, LogNames.DNSLog, global::SCMLib.AuditConfigurator.LogType.Etw, platformInfo, isServiceAccount) 
                        && SCMLib.DataCollecting.DNSDataProvider2.IsDnsServer2(computerName, credentials, useHostName))
                        logExistence |= EventLogs.DnsLog;
                    logExistence |= EventLogs.Setup;
                }

                if ((bool)(taskInfo.Audit & (AuditType)ReportFlags.DHCPConfiguration))
                {
                    // Here the order is reversed: the DHCP-server query runs first, and the log
                    // existence check runs only if it succeeds.
                    if (DhcpHelper.IsDhcpServer(computerName, credentials, useHostName) &&
                        EventLogSettingsConfigurator.IsLogExist(realMachineName, LogNames.DHCPLog, global::SCMLib.AuditConfigurator.LogType.Etw, platformInfo, isServiceAccount))
                        logExistence |= EventLogs.DhcpLog;

                    logExistence |= EventLogs.Setup;
                }


                logInfoList.AddRange(GenerateVistaLogInfoList(taskInfo, osVersion,
                    logSize, ntApi, logExistence));
            }
            else
            {
                // Pre-6 systems always get the three classic logs at size 0, whatever the audit
                // flags.
                var classicLogs = new List<string> { LogNames.System, LogNames.Security, LogNames.Application };
                foreach (var logName in classicLogs)
                {
                    var logInfo = new LogInfo();
                    logInfo.LogName = logName;
                    logInfo.LogType = global::SCMLib.AuditConfigurator.LogType.Classic;
                    logInfo.Size = 0;

                    logInfoList.Add(logInfo);
                }
            }


            var errorStringsList = new List<string>();
            var errors = new List<SCMLib.ServerSessions.Error>();
                                
            // The reader fills errorStringsList with problem strings and may also add entries to
            // errors directly.
            configurator.CheckEventLogPolicy(logInfoList, new LogSettingReader(computerName, errorStringsList, errors));
            // All problem strings are merged into one WrongEventLogSettings error, not one error
            // per log.
            if (errorStringsList.Count > 0)
            {
                errors.Add(new SCMLib.ServerSessions.Error(SeverityLevel.Error, computerName, string.Format(Resources.WrongEventLogSettings, AuditProspector.GenerateProblemStringDefault(errorStringsList))));
            }

            if ((bool)(taskInfo.Audit & (AuditType) ReportFlags.RemovableStorage))
            {
                var etwChecker = new EventTraceSessionChecker(computerName, useHostName);
                var errs = etwChecker.CheckSettings();
                errors.AddRange(errs);
            }
            return errors;
        }

        /// <summary>
        /// Turns the audit flags into the logs that must be configured. Each log appears at most
        /// once because each name is added in its own single if block. Every entry gets the same
        /// logSize.
        /// </summary>
        internal static ICollection<LogInfo> GenerateVistaLogInfoList(
            Configuration ti,
            Version osVersion,
            UInt64 logSize,
            bool ntApi,
            EventLogs exist)
        {
            var result
                = new List<LogInfo>();

            // Example of the version test: a Version built from "5.2" has build -1, so 5.2.3790
            // compares greater and qualifies, while exactly 5.2 does not, and 6.1 does.
            if (CTaskInfo.IsRegistryNeed(ti)
                || ti.Audit[ReportFlags.AuditPolicies]
                || (ti.Audit[ReportFlags.FileShares] && osVersion > new Version("5.2"))
                || ti.Audit[ReportFlags.General]
                || (ti.Audit[ReportFlags.LUG] && !ntApi)
                || ti.Audit[ReportFlags.ScheduledTasks]
                )
            {
                var logInfo = new LogInfo();
                logInfo.LogName = LogNames.Security;
                logInfo.LogType = global::SCMLib.AuditConfigurator.LogType.Classic;
                logInfo.Size = logSize;

                result.Add(logInfo);
            }

            if (ti.Audit[ReportFlags.Software])
            {
                var logInfo = new LogInfo();
                logInfo.LogName = LogNames.Application;
                logInfo.LogType = global::SCMLib.AuditConfigurator.LogType.Classic;
                logInfo.Size = logSize;

                result.Add(logInfo);
            }

            if (ti.Audit[ReportFlags.Services] || ti.Audit[ReportFlags.General])
            {
                var logInfo = new LogInfo();
                logInfo.LogName = LogNames.System;
                logInfo.LogType = global::SCMLib.AuditConfigurator.LogType.Classic;
                logInfo.Size = logSize;

                result.Add(logInfo);
            }

            if (ti.Audit[ReportFlags.ScheduledTasks])
            {
                var logInfo = new LogInfo();
                logInfo.LogName = LogNames.TaskScheduler;
                logInfo.LogType = global::SCMLib.AuditConfigurator.LogType.Etw;
                logInfo.Size = logSize;

                result.Add(logInfo);
            }

            // The DNS and DHCP logs are listed only if the existence flags from the caller show
            // they were found on the machine.
            if (CTaskInfo.IsDNSNeed(ti) && (exist & EventLogs.DnsLog) != 0)
            {
                var logInfo = new LogInfo();
                logInfo.LogName = LogNames.DNSLog;
                logInfo.LogType = global::SCMLib.AuditConfigurator.LogType.Etw;
                logInfo.Size = logSize;

                result.Add(logInfo);
            }

            if (ti.Audit[ReportFlags.DHCPConfiguration] && (exist & EventLogs.DhcpLog) != 0)
            {
                var logInfo = new LogInfo();
                logInfo.LogName = LogNames.DHCPLog;
                logInfo.LogType = global::SCMLib.AuditConfigurator.LogType.Etw;
                logInfo.Size = logSize;

                result.Add(logInfo);
            }

            // Setup needs both a DHCP or DNS configuration flag and the Setup bit; the caller sets
            // that bit under DNS resource or DHCP configuration auditing.
            if (ti.Audit[ReportFlags.DHCPConfiguration] || ti.Audit[ReportFlags.DNSConfiguration])
            {
                if ((exist & EventLogs.Setup) != 0)
                {
                    var logInfo = new LogInfo();
                    logInfo.LogName = LogNames.Setup;
                    logInfo.LogType = SCMLib.AuditConfigurator.LogType.Etw;
                    logInfo.Size = logSize;

                    result.Add(logInfo);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the category-level policy needs for pre-6 systems; every entry asks for Success
        /// auditing only.
        /// </summary>
        internal static AuditCategoryMap GenerateLegacyPolicyList(
            Configuration ti, bool isNt4)
        {
            var result = new AuditCategoryMap();
            if (CTaskInfo.IsRegistryNeed(ti) || ti.Audit[ReportFlags.ScheduledTasks])
            {
                var state = new AuditState();
                state.Category = global::LocalPolicyEditor.AuditPolicyList.GetCategoryByCategoryName(global::SCMLib.Properties.Resources.LogonEvents);
                state.State = global::LocalPolicyEditor.AuditEventOption.Success;
                result.Map.Add(state);
            }

            // Privilege-use auditing is skipped for NT4 even when LUG auditing is on.
            if (ti.Audit[ReportFlags.LUG] && !isNt4)
            {
                var state = new AuditState();
                state.Category
                        = global::LocalPolicyEditor.AuditPolicyList.GetCategoryByCategoryName(global::SCMLib.Properties.Resources.PrivilegeUse);
                state.State = global::LocalPolicyEditor.AuditEventOption.Success;
                result.Map.Add(state);
            }

            return result;
        }

        /// <summary>
        /// Builds the subcategory-level policy needs for major version 6 and above. Each enabled
        /// feature adds one or two Success-only entries, looked up by the subcategory names held in
        /// the resources.
        /// </summary>
        internal static AuditCategoryMap GenerateVistaPolicyList(
            Configuration ti,
            Version osVersion,
            bool isNt4)
        {
            var result = new AuditCategoryMap();
            // Registry auditing needs two subcategories, so two separate AuditState objects are
            // added.
            if (CTaskInfo.IsRegistryNeed(ti))
            {
                var state = new AuditState();
                state.Category
                    = global::LocalPolicyEditor.AuditPolicyList.GetSubcategoryBySubcategoryName(global::SCMLib.Properties.Resources.AuditRegistryName);
                state.State = global::LocalPolicyEditor.AuditEventOption.Success;
                result.Map.Add(state);

                state = new AuditState();
                state.Category
                    = global::LocalPolicyEditor.AuditPolicyList.GetSubcategoryBySubcategoryName(global::SCMLib.Properties.Resources.AuditSACName);
                state.State = global::LocalPolicyEditor.AuditEventOption.Success;
                result.Map.Add(state);
            }

            if (ti.Audit[ReportFlags.ScheduledTasks])
            {
                var state = new AuditState();
                state.Category
                    = global::LocalPolicyEditor.AuditPolicyList.GetSubcategoryBySubcategoryName(global::SCMLib.Properties.Resources.LogonLogoffName);
                state.State = global::LocalPolicyEditor.AuditEventOption.Success;
                result.Map.Add(state);
            }

            if (ti.Audit[ReportFlags.LUG] && !isNt4)
            {
                var state = new AuditState();
                state.Category
                    = global::LocalPolicyEditor.AuditPolicyList.GetSubcategoryBySubcategoryName(global::SCMLib.Properties.Resources.SpecialLogonName);
                state.State = global::LocalPolicyEditor.AuditEventOption.Success;
                result.Map.Add(state);

                state = new AuditState();
                state.Category
                    = global::LocalPolicyEditor.AuditPolicyList.GetSubcategoryBySubcategoryName(global::SCMLib.Properties.Resources.AccountManagementName);
                state.State = global::LocalPolicyEditor.AuditEventOption.Success;
                result.Map.Add(state);
            }

            if (ti.Audit[ReportFlags.AuditPolicies])
            {
                var state = new AuditState();
                state.Category
                    = global::LocalPolicyEditor.AuditPolicyList.GetSubcategoryBySubcategoryName(global::SCMLib.Properties.Resources.PolicyChangeName);
                state.State = global::LocalPolicyEditor.AuditEventOption.Success;
                result.Map.Add(state);
            }

            // Same version rule as in GenerateVistaLogInfoList: anything above 5.2, including 5.2
            // with a build number, qualifies.
            if (ti.Audit[ReportFlags.FileShares] && osVersion > new Version("5.2"))
            {
                var state = new AuditState();
                state.Category
                    = global::LocalPolicyEditor.AuditPolicyList.GetSubcategoryBySubcategoryName(global::SCMLib.Properties.Resources.DetailFilesystemName);
                state.State = global::LocalPolicyEditor.AuditEventOption.Success;
                result.Map.Add(state);
            }

            return result;
        }

        /// <summary>
        /// Treats two AuditState values as equal when their Category values compare equal with ==,
        /// ignoring State; the hash uses Category alone to match.
        /// </summary>
        internal class AuditStateComparer : IEqualityComparer<AuditState>
        {
            public bool Equals(AuditState a, AuditState b)
            {
                return a.Category == b.Category;
            }

            public int GetHashCode(AuditState a)
            {
                return a.Category.GetHashCode();
            }
        }

        /// <summary>
        /// Runs inside the process reached through RemoteActivatorClient; deriving from
        /// MarshalByRefObject means callers hold a proxy and each call runs on the remote side. It
        /// owns the impersonation token built from the handle it is given and releases it in
        /// Dispose.
        /// </summary>
        internal class RemotedLogCollector: MarshalByRefObject, IDisposable
        {
            private Configuration _taskInfo;
            private bool _taskReallyUseHostName;
            private string taskId;
            private ImpersonationToken impersonateHelper;
            private bool isServiceAccount;

            /// <summary>
            /// A handle of 0 means no token, so impersonateHelper stays null and collection runs
            /// without impersonation. The final parameter is kept for the apartment decision in
            /// CollectEventLogs.
            /// </summary>
            public RemotedLogCollector(Configuration taskInfo, string taskId, bool taskIdreallyUseHostName, long lpTokenHandle, bool isServiceAccount)
            {
                _taskInfo = taskInfo;
                _taskReallyUseHostName = taskIdreallyUseHostName;
                this.taskId = taskId;
                if (lpTokenHandle != 0)
                impersonateHelper = new ImpersonationToken(new IntPtr(lpTokenHandle));
                this.isServiceAccount = isServiceAccount;
            }

            /// <summary>
            /// The isServiceAccount parameter configures the Windows runner, while the field set in
            /// the constructor decides whether CollectEventLogs runs inline or on a new STA thread.
            /// Errors come back through the new list assigned to the out parameter.
            /// </summary>
            public ICollection<EventLogFile> EventCollect(string machineName, ICollection<LastEventInfo> checkPoints, string resultFileNamePrefix, bool isServiceAccount, out ICollection<SCMLib.ServerSessions.Error> errors)
            {
                errors = new List<SCMLib.ServerSessions.Error>();

                var ecRunner = new EcRunnerForWindows(machineName, taskId, _taskInfo, _taskReallyUseHostName, true, isServiceAccount);

                var collectedLogs
                    = SecurityLogCollector.CollectEventLogs(ecRunner, checkPoints, resultFileNamePrefix, impersonateHelper, this.isServiceAccount, new ErrorsToList3(errors));

                return collectedLogs;
            }

            /// <summary>
            /// Releases only the token wrapper; the runner built in EventCollect is not kept
            /// between calls.
            /// </summary>
            public void Dispose()
            {
                if (impersonateHelper != null)
                impersonateHelper.Dispose();
            }
        }
    }
}
