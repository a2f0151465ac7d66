/*
 * Runs one scan of one server in phases. First it either auto-configures audit or, if requested,
 * checks the current audit and event log settings. Next it takes a system snapshot into a temp
 * folder and moves it into the session folder. Last it collects event logs from the last known
 * positions and saves the session. The constructor works out the local, WMI-local, service-account
 * and domain-controller flags once, and later calls use them to choose between a null and a real
 * credential or server name. Failures in the audit and snapshot phases become Error entries
 * instead of exceptions, while OperationCanceledException always propagates. Each phase is wrapped
 * in an EnterSection/ExitSection pair inside try/finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.DirectoryServices;
using System.IO;
using System.Net;
using System.Collections;
using System.Management;
using System.Globalization;
using SCMLib.Agent;
using SCMLib.ServerSessions;
using SCMLib.ServerAnalysis;
using SCMLib.AuditConfigurator;
using SCMLib.Impersonation;
using SCMLib.DataCollecting;
using SCMLib.DataCollectors.EventLog;
using SCMLib.EventAnalysis.Rules;
using SCMLib.EventAnalysis.Filters.Comparers;
using SCMLib.TaskInfo.Version3;
using SCMLib.Omits;
using SCMLib.UsageStatistics;
using SCMLib.HostImpl;
using SCMLib.Properties;
using Ellavan.WSA.Common;

namespace SCMLib.Impl
{
    /// <summary>
    /// Класс агрегация WMISnapshot, EventCollector, SecurityLogCollector для сбора информации на сервере
    /// </summary>
    internal class ServerInfoCollector
    {
        #region Private fields
        /// <summary>
        /// Имя сервера
        /// </summary>
        private readonly string serverName;
        /// <summary>
        /// Признак того, что Сервер опрашивается **локально** (запущен с правами администратора и опрашивает сам себя)
        /// </summary>
        private readonly bool isLocal;
        /// <summary>
        /// Признак того, что ReportCenter запущен локально на опрашиваемом сервере, но пользователь не администратор
        /// (для таких случаев нам не требуется доп. аутентификация)
        /// </summary>
        private readonly bool isWmiLocal;
        /// <summary>
        /// Признак того, что аудит был запущен от учетной записи, под которой работает сервер ReportCenter. Т.е. нужно возметь сессию System
        /// </summary>
        private readonly bool isServiceAccount;
        /// <summary>
        /// Признак того, что сервер - контроллер домена
        /// </summary>
        private readonly bool isDomainController;
        /// <summary>
        /// Supplies the temp directory, the audit Configuration and the switches that pick which
        /// phases run and how event logs are collected.
        /// </summary>
        private readonly ServerProcessorOptions scanOptions;
        /// <summary>
        /// Supplies the omit list and the custom registry keys. When the key count for this server
        /// is zero, registry auditing is removed from the configuration used.
        /// </summary>
        private readonly IOmitListProvider omitListProvider;
        /// <summary>
        /// Аккаунт для удаленного подключения
        /// </summary>
        private readonly NetworkCredential credential;
        /// <summary>
        /// Used only to build the SecurityLogCollector during event collection.
        /// </summary>
        private readonly remotinghost.RemoteActivatorManager remoteActivatorManager;
        /// <summary>
        /// Сборщик записей обработанных без ошибок
        /// </summary>
        private readonly SCMLib.ServerSessions.Listeners.IErrorListener logError;
        /// <summary>
        /// Сборщик записей обработанных с ошибками
        /// </summary>
        private readonly SCMLib.ServerSessions.Listeners.IErrorListener errorListener;
        /// <summary>
        /// Класс для работы с разделами
        /// </summary>
        private ISectionTracker sectionTracker;
        /// <summary>
        /// Агрегированый класс для сохранения необходимых данных
        /// </summary>
        private DataSaver dataSaver;
        #endregion

        #region Contructors
        /// <summary>
        /// Конструктор ServerInfoCollector
        /// </summary>
        /// <param name="credential">Аккаунт для удаленного подключения</param>
        public ServerInfoCollector(DataSaver dataSaver, ServerProcessorOptions scanOptions, NetworkCredential credential, remotinghost.RemoteActivatorManager remoteActivatorManager, ISectionTracker sectionTracker, IOmitListProvider omitListProvider, ServerSessions.Listeners.IErrorListener inputLogError, ServerSessions.Listeners.IErrorListener inputErrorListener)
        {
            // The server name is taken from the DataSaver, so traces, errors and saved data all
            // use the same name.
            this.serverName = dataSaver.ServerName;
            this.dataSaver = dataSaver;
            this.scanOptions = scanOptions;
            this.sectionTracker = sectionTracker;
            this.omitListProvider = omitListProvider;
            this.credential = credential;
            this.remoteActivatorManager = remoteActivatorManager;
            this.logError = inputLogError;
            this.errorListener = inputErrorListener;
            // When this is true, the snapshot asks for SeBackupPrivilege only in agent mode. It is
            // also passed on to the audit policy check.
            this.isServiceAccount = SCMLib.Impersonation.ImpersonateHelper.IsServiceAccount(this.credential);
            // When this is true, ConfigureAudit and CheckEventLogSettings pass a null credential
            // instead of the stored one.
            this.isWmiLocal = ServerHelper.CheckWmiLocalHost(dataSaver.ServerName, credential);
            // Either the options force local mode or the node is recognised as the local host.
            // Local mode passes a null server name to several helpers and gives a zero clock
            // difference.
            this.isLocal = scanOptions.IsLocal || ServerHelper.CheckLocalHost(dataSaver.Node);
            this.isDomainController = dataSaver.SessionCopy.Node.ServerData.IsDomainController;
        }
        #endregion

        #region CollectInfo
        /// <summary>
        /// Метод, проделывающий полный цикл работы с сервером (аудит, снимок, event logs)
        /// </summary>
        /// <param name="translator">Переводчик имен из id</param>
        public void CollectInfo(SidTranslator translator, ICancellationToken cancellationToken)
        {
            // Everything in the audit phase is inside this try, so a failure is reported as
            // AuditAutoconfigFailed in logError and the scan still goes on to the snapshot.
            try
            {
                // Auto-configuration wins: CheckAudit is only looked at when ConfigureAuditAuto is
                // false.
                if (scanOptions.ConfigureAuditAuto)
                {
                    Tracer.TraceFormatInfo(SCMLib.Properties.Resources.AuditAutoconfigStartedForServer, serverName);
                    try
                    {
                        // ConfigureAudit catches errors from the configurator itself. Failures
                        // before that point, such as reading the OS version or building the
                        // configuration lists, reach the outer catch here.
                        sectionTracker.EnterSection(Section.AgentMode);
                        ConfigureAudit();
                    }
                    finally
                    {
                        sectionTracker.ExitSection(Section.AgentMode);
                    }
                    Tracer.TraceFormatInfo(SCMLib.Properties.Resources.AuditAutoconfigCompletedForServer, serverName);
                }
                else if (scanOptions.CheckAudit)
                {
                    Tracer.TraceFormatInfo(SCMLib.Properties.Resources.GettingAuditCurrentSettings, serverName);

                    // When the server has no custom registry keys, both checks below use a copy of
                    // the configuration without the RegistryGeneral flag.
                    Configuration lastConfiguration = PatchConfigurationForCustomRegistryValues(scanOptions.Config, omitListProvider.GetCustomRegistryKeysList().GetRegistryKeys(serverName).Count);
                    {
                        // Each check catches its own exceptions and adds them to logError, so a
                        // failing policy check does not stop the event log settings check.
                        CheckAuditPolicies(lastConfiguration);
                        CheckEventLogSettings(lastConfiguration);
                    }
                    Tracer.TraceFormatInfo(SCMLib.Properties.Resources.GettingAuditCurrentSettingsFinished, serverName);
                }
            }
            catch (Exception e)
            {
                string msg = Resources.AuditAutoconfigFailed;
                Tracer.TraceFormatInfo(msg, serverName, e);
                logError.Add(new SCMLib.ServerSessions.Error(SeverityLevel.Error, serverName, Funcs.Formatter(msg, serverName, e.Message)));
            }

            // Audit errors are swallowed above, but a cancellation requested meanwhile still stops
            // the scan before the snapshot.
            cancellationToken.ThrowIfCancellationRequested();

            // The start and end times surround the whole snapshot attempt. CollectSnapshotCore
            // swallows every failure except cancellation, so the end time is set even when the
            // snapshot fails.
            dataSaver.SnapshotCollectingTime.Start = DateTime.UtcNow;

            CollectSnapshotCore(scanOptions.Config.Audit, AuditSet.GetAuditSet(), omitListProvider.GetOmitCollectList(), omitListProvider.GetCustomRegistryKeysList(), translator, cancellationToken);

            dataSaver.SnapshotCollectingTime.End = DateTime.UtcNow;

            cancellationToken.ThrowIfCancellationRequested();

            // A failure in event collection is only traced and is not added to any error listener.
            // Cancellation is rethrown so the caller sees it.
            try
            {
                try
                {
                    sectionTracker.EnterSection(Section.EventCollection);
                    Tracer.TraceFormatInfo(SCMLib.Properties.Resources.EventCollectionStartedForSrver, serverName);
                    dataSaver.EventLogsCollectingTime.Start = DateTime.UtcNow;

                    CollectEvents(cancellationToken);

                    // The end time is set only when CollectEvents returns normally. On failure
                    // only the start time is recorded.
                    dataSaver.EventLogsCollectingTime.End = DateTime.UtcNow;
                    Tracer.TraceFormatInfo(SCMLib.Properties.Resources.EventCollectionCompleteForServer, serverName);

                }
                finally
                {
                    sectionTracker.ExitSection(Section.EventCollection);
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e1)
            {
                Tracer.TraceFormatInfo("EventCollection failed for server {0}{1}", serverName, e1);
            }

            // Final save, passing true. CollectEvents has already saved once with false in its
            // finally block.
            dataSaver.SaveSession(true);
        }
        #endregion

        #region CollectSnapshot
        /// <summary>
        /// Метод, получающий снимок в режиме агента
        /// </summary>
        /// <param name="translator">Переводчик имен из id</param>
        public void CollectSnapshot(AuditType audit, AuditSet auditSet, OmitCollectList omitCollectList, CustomRegistryKeyList customRegistryKeyList, SidTranslator translator, ICancellationToken cancellationToken)
        {
            // Agent-mode entry point. It runs only the snapshot phase with the audit set and lists
            // given by the caller, then saves the session.
            CollectSnapshotCore(audit, auditSet, omitCollectList, customRegistryKeyList, translator, cancellationToken);
            dataSaver.SaveSession(true);
        }

        /// <summary>
        /// Метод, собирающий снимок при запуске в режиме агента
        /// </summary>
        private void CollectSnapshotCore(AuditType audit, AuditSet auditSet,
            OmitCollectList omitCollectList, CustomRegistryKeyList customRegistryKeyList,
            SidTranslator translator, ICancellationToken cancellationToken)
        {
            // Any exception other than cancellation is traced and added to logError as
            // DataAnalysisErrors, so the caller carries on without a snapshot.
            try
            {
                Tracer.TraceFormatInfo("CollectSnapshot for server {0} with settings IsLocal {1} IsWmiLocal {2} CheckAudit {3} ConfigureAudit {4}",
                    serverName, isLocal, isWmiLocal, scanOptions.CheckAudit, scanOptions.ConfigureAuditAuto);

                // A random subfolder of TempDir holds the snapshot while it is built. The cleaner
                // is disposed when the using block ends, whether the snapshot succeeded or failed.
                using (TempPathCleaner tempPathCleaner = new TempPathCleaner(Funcs.Combine(scanOptions.TempDir, Path.GetRandomFileName())))
                {
                    Directory.CreateDirectory(tempPathCleaner.TempDirectoryPath);

                    // The file name comes from the current UTC time plus ".snp". The same object
                    // is later registered with the DataSaver.
                    SystemSnapshotFile systemSnapshotFile = new SystemSnapshotFile(GetSnapshotFile(DateTime.UtcNow), 1);
                    string snapshotFile = Funcs.Combine(tempPathCleaner.TempDirectoryPath, systemSnapshotFile.FileName);
                    // The snapshot is written to the temp folder first. It is moved to the session
                    // folder only after SaveSnapshot returns.
                    WMISnapShot wmiSnapShot = new WMISnapShot(snapshotFile, dataSaver.Node, audit, credential, omitCollectList, customRegistryKeyList, logError, errorListener);

                    wmiSnapShot.Options.IsLocal = isLocal;
                    wmiSnapShot.Options.IsWmiLocal = isWmiLocal;
                    wmiSnapShot.Options.IdentityTranslator = translator;
                    wmiSnapShot.Options.TempPath = tempPathCleaner.TempDirectoryPath;
                    // The snapshot options are copied from this collector's flags and the scan
                    // options before saving starts.
                    wmiSnapShot.Options.IsMultiThreaded = true;
                    wmiSnapShot.Options.ConfigureObjectAudit = scanOptions.ConfigureAuditAuto;
                    wmiSnapShot.Options.CheckObjectAudit = scanOptions.CheckAudit;
                    wmiSnapShot.Options.SoftwareProviderSettings = scanOptions.SoftwareProviderSettings;
                    wmiSnapShot.Options.AuditSetValue = auditSet;

                    // SeBackupPrivilege is requested only when the privilege test passes and
                    // either the credential is not the service account or the process runs as
                    // agent. A local scan passes a null server name to the test.
                    if ((!isServiceAccount || HostImpl.ServerProcessor.IsAgent) && AuditProspector.TestBackupPrivilege2(isLocal ? null : serverName, Funcs.GetPlatformInfo(serverName, isLocal)))
                        wmiSnapShot.Options.Privileges = new List<string>(new string[] { "SeBackupPrivilege" });

                    try
                    {
                        sectionTracker.EnterSection(Section.ShapshotCollection);
                        wmiSnapShot.SaveSnapshot(cancellationToken);
                    }
                    finally
                    {
                        sectionTracker.ExitSection(Section.ShapshotCollection);
                    }

                    // The snapshot is registered before the move. If File.Move throws, the record
                    // stays in the DataSaver and the exception goes to the catch below.
                    dataSaver.AddSystemSnapshot(systemSnapshotFile);
                    File.Move(snapshotFile, Funcs.Combine(dataSaver.SaveToDir, systemSnapshotFile.FileName));
                }
                Tracer.TraceFormatInfo("CollectSnapshot completed for server {0}", serverName);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                string msg = Resources.DataAnalysisErrors;
                Tracer.TraceFormatInfo(msg, serverName, e);
                logError.Add(new SCMLib.ServerSessions.Error(SeverityLevel.Error, serverName, string.Format(msg, serverName, e.Message)));
            }

        }
        #endregion CollectSnapshot

        #region CollectEvents
        /// <summary>
        /// Метод, собирающий event log с сервера
        /// </summary>
        private void CollectEvents(ICancellationToken cancellationToken)
        {
            // Declared outside the try so the finally block can dispose it. The null check covers
            // a failure in its constructor.
            TempPathCleaner tempPathCleaner = null;
            try
            {
                tempPathCleaner = new TempPathCleaner(Funcs.Combine(scanOptions.TempDir, Path.GetRandomFileName()));
                // Two separate random subfolders: one is the download folder given to
                // SecurityLogCollector, the other is the work folder where collected files appear
                // and are moved from.
                string tempDownloadDir = Funcs.Combine(tempPathCleaner.TempDirectoryPath, Path.GetRandomFileName());
                Directory.CreateDirectory(tempDownloadDir);
                string tempWorkDir = Funcs.Combine(tempPathCleaner.TempDirectoryPath, Path.GetRandomFileName());
                Directory.CreateDirectory(tempWorkDir);

                // The same registry patch as in the audit check: with no custom keys for this
                // server, RegistryGeneral is cleared on a copy.
                Configuration lastConfiguration = PatchConfigurationForCustomRegistryValues(scanOptions.Config, omitListProvider.GetCustomRegistryKeysList().GetRegistryKeys(serverName).Count);

                SecurityLogCollector securityLogCollector = new SecurityLogCollector(scanOptions, lastConfiguration,
                  SCDefaults.LogDisabledEvents, remoteActivatorManager, isLocal, tempDownloadDir);

                // Holds one start position per log name. The collector continues from these
                // positions.
                IDictionary<string, LastEventInfo> collectDictionary = GetDictionaryBeforeCollect();
                ICollection<EventLogFile> eventLogFileResult;
                // The .NET path also computes the clock deviation and session timings and passes
                // the credential and EventCollectionTime. The other path passes null for both.
                if (scanOptions.UseDotNetToCollectEventLogs)
                {
                    //заполнение TimeBetweenEventCollectionAndAnalyze для kpiData
                    var previousSession = ServerSessionHelper.GetPreviousSession(dataSaver.SaveToDir, dataSaver.SessionCopy);
                    TimeSpan timeDifferenceForTimeReference = GetTimeDifference(serverName, credential);

                    // The difference is non-zero only for a remote server whose last restart time
                    // could be read.
                    if (timeDifferenceForTimeReference != TimeSpan.Zero)
                    {
                        Tracer.TraceInfo(string.Format("Computing clock was deviated from time reference for {0}.", timeDifferenceForTimeReference));
                    }
                    dataSaver.SetSessionEventCollectionAndAnalyzeTimings(previousSession, timeDifferenceForTimeReference);

                    //сбор эвентлогов
                    eventLogFileResult = securityLogCollector.EventCollect(serverName, collectDictionary,
                        tempWorkDir, logError, cancellationToken, credential, dataSaver.EventCollectionTime);
                }
                else
                {
                    eventLogFileResult = securityLogCollector.EventCollect(serverName, collectDictionary,
                        tempWorkDir, logError, cancellationToken, null, null);
                }

                // Each collected file is handled on its own, so a failure with one file is only
                // traced and does not stop the others.
                foreach (EventLogFile elogFile in eventLogFileResult)
                {
                    string sourceFile = Funcs.Combine(tempWorkDir, elogFile.FileName);
                    string targetFile = Funcs.Combine(dataSaver.SaveToDir, elogFile.FileName);

                    try
                    {
                        // The file is registered before the move, so a failed move leaves the
                        // record in the DataSaver while the file stays in the work folder.
                        dataSaver.AddExistingEventLogFile(elogFile);
                        File.Move(sourceFile, targetFile);

                    }
                    catch (IOException)
                    {
                        // An IOException is traced as possible corruption of the log file rather
                        // than as a failed move.
                        Tracer.TraceFormatInfo(Tracer.Level.Level50, "Event log file: " + elogFile.FileName + " can be corrupted, because log " + elogFile.LogName + " was access in read/write mode", new object[] { });
                    }
                    catch (Exception exception)
                    {
                        Tracer.TraceFormatInfo("Moving {0} to {1} failed with the following exception: {2}", sourceFile, targetFile, exception);
                    }
                }
            }
            finally
            {
                // Runs even on failure or cancellation: the temp folder is disposed and the
                // session is saved with false.
                tempPathCleaner?.Dispose();
                dataSaver.SaveSession(false);
            }
        }

        /// <summary>
        /// Метод, получающий состояние логов до сбора словаря для сборщика эвентлогов
        /// </summary>
        /// <returns>Cловарь Name лога, LastEventInfo</returns>
        private IDictionary<string, LastEventInfo> GetDictionaryBeforeCollect()
        {
            // A fixed list of eight log names to collect; each becomes one key in the
            // start-position dictionary.
            string[] logNamesToCollect = new string[] { "Application", "Security", "System", "WAAgent", "Setup", LogNames.Dns, WmiHelper.EventLog.LogNames.Etw, LogNames.Dhcp };
            string[] logNames = logNamesToCollect;

            // Uses the positions stored in the session copy, plus the sessions found in the save
            // folder.
            IDictionary<string, LastEventInfo> collectDictionary = GetDictionaryBeforeCollect(serverName, dataSaver.SessionCopy.LastEventLogPositions, logNames, dataSaver.SaveToDir);
            return collectDictionary;
        }

        /// <summary>
        /// Метод, получающий состояние логов до сбора словаря для сборщика эвентлогов
        /// </summary>
        /// <param name="serverName">Имя сервера</param>
        /// <param name="prevKnownState">Запись об окончании чтения логов в прошлой сессии</param>
        /// <param name="logNames">Массив имен логов, которые необходимо собрать</param>
        /// <param name="previosSessionDirPath">Путь к сохраненной сессии</param>
        /// <returns>Cловарь Name лога, LastEventInfo</returns>
        private IDictionary<string, LastEventInfo> GetDictionaryBeforeCollect
            (string serverName, ICollection<LastEventInfo> prevKnownState, ICollection<string> logNames, string previosSessionDirPath)
        {
            // Each log starts from its initial info. If a previous session has a file for it, the
            // last event in that file replaces the initial info. A matching entry in
            // prevKnownState then overrides both. Example: a Security file ending at LastRN 100
            // and a stored state of LastRN 120 gives 120.
            var collectDictionary = new Dictionary<string, LastEventInfo>();
            // Previous sessions are read once and reused for every log name.
            var serverSessions = new List<ServerSessions.Version4.ServerSession>(ServerSessionHelper.GetServerSessions(previosSessionDirPath));
            foreach (string logName in logNames)
            {
                // If no previous file and no stored state exist for a log, this initial info is
                // what is returned for it.
                LastEventInfo lastEventInfo = LastEventInfo.GetInitialEventInfo(logName, serverName);
                EventLogFile firstEventLog = EventCollectorHelper.GetLastEventLog(serverSessions, serverName, logName);

                if (firstEventLog != null)
                {
                    lastEventInfo = EventCollectorHelper.GetLastEvent(firstEventLog);
                    LogTime(serverName, lastEventInfo);
                }

                foreach (LastEventInfo prevLogState in prevKnownState)
                {
                    if (StringComparer.OrdinalIgnoreCase.Equals(prevLogState.LogName, logName) &&
                        StringComparer.OrdinalIgnoreCase.Equals(prevLogState.ServerName, serverName))
                    {
                        // The stored state is traced only when it differs from the position taken
                        // from the file. In either case the stored state is used.
                        if (lastEventInfo.LastRN != prevLogState.LastRN || lastEventInfo.LastTW != prevLogState.LastTW)
                            LogTime(serverName, prevLogState);
                        lastEventInfo = prevLogState;
                        break;
                    }
                }

                // Dictionary.Add throws if logNames holds the same name twice.
                collectDictionary.Add(logName, lastEventInfo);
            }

            return collectDictionary;
        }

        /// <summary>
        /// Метод, пишет в Tracer времена последних эвентлогов
        /// </summary>
        /// <param name="serverName">Имя сервера</param>
        /// <param name="logState">Состояние лога после сбора</param>
        void LogTime(string serverName, LastEventInfo logState)
        {
            // Traces only when .NET collection is off, or for the ETW log.
            if (!scanOptions.UseDotNetToCollectEventLogs || logState.LogName == WmiHelper.EventLog.LogNames.Etw)
            {
                // LastTW goes through FileTimeToUtc and is then shown in local time in the
                // invariant format MM/dd/yyyy HH:mm:ss.
                DateTime time = FileTimeToUtc((uint)(logState != null ? (int)logState.LastTW : 0));
                time = time.ToLocalTime();
                Tracer.TraceFormatInfo(Tracer.Level.Level50, "GetDictionaryBeforeCollect for {0} has last event for log {1} with RN {2} TW {3}", serverName, logState.LogName, logState?.LastRN, time.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Returns zero for a local scan, or when the last restart time could not be read
        /// (DateTime.MinValue). Otherwise it returns the current UTC time, truncated to seconds,
        /// minus the last restart time.
        /// </summary>
        private TimeSpan GetTimeDifference(string serverName, NetworkCredential credential)
        {
            if (isLocal) return TimeSpan.Zero;

            DateTime timeOfLastRestart = GetTimeOfLastRestart(serverName, credential);
            DateTime currentDateTime = SameSecondComparer.MakeAccurateToSeconds(DateTime.UtcNow);

            if (timeOfLastRestart != DateTime.MinValue)
                return currentDateTime - timeOfLastRestart;
            else
                return TimeSpan.Zero;
        }

        #endregion CollectEvents

        #region AuditConfigurator
        /// <summary>
        /// Метод, создающий настройки аудита
        /// </summary>
        private static ConfigurationList GenerateConfigurationList(string serverName, Version sysVer, Configuration cfg, bool writeEventLogs, NetworkCredential credential, bool isLocal)
        {
            // Builds the audit policy map and log settings from one Configuration. Major version 6
            // or higher uses the Vista-style lists, which may include the DNS and DHCP ETW logs.
            // Older systems get the legacy policy list and a fixed size for the Security,
            // Application and System classic logs.
            ConfigurationList configurationList = new ConfigurationList();

            // Worked out from the credential passed in, which ConfigureAudit sets to null when WMI
            // is local.
            bool isServiceAccount = SCMLib.Impersonation.ImpersonateHelper.IsServiceAccount(credential);
            ulong logFileSizeLimitAdjustment;

            if (sysVer.Major >= 6)
            {
                // This fixed size adjustment is passed to the Vista log list builder.
                logFileSizeLimitAdjustment = 0xFFFF0000;
                configurationList.AuditSettings = SecurityLogCollector.GenerateVistaPolicyList(cfg, sysVer, writeEventLogs).Map;
                EventLogs eventLogs = EventLogs.None;

                // The DNS log is added only when DNSResource is in the audit flags, the ETW log
                // exists and the server is a DNS server. Because the ifs are nested, neither
                // helper is called when the flag is missing.
                if ((bool)(cfg.Audit & (AuditType)ReportFlags.DNSResource))
                    if (EventLogSettingsConfigurator.IsLogExist(isLocal ? null : serverName, LogNames.Dns, LogType.Etw, Funcs.GetPlatformInfo(serverName, isLocal), isServiceAccount)
                        && DataCollecting.DNSDataProvider2.IsDnsServer2(serverName, credential, isLocal))
                    {
                        eventLogs |= EventLogs.DnsLog;
                    }
                // The same three-step test for DHCP: the audit flag, the log exists, and the
                // server is a DHCP server.
                if ((bool)(cfg.Audit & (AuditType)ReportFlags.DHCPConfiguration))
                    if (EventLogSettingsConfigurator.IsLogExist(isLocal ? null : serverName, LogNames.Dhcp, LogType.Etw, Funcs.GetPlatformInfo(serverName, isLocal), isServiceAccount)
                        && DataCollecting.DHCP.DhcpHelper.IsDhcpServer(serverName, credential, isLocal))
                    {
                        eventLogs |= EventLogs.DhcpLog;
                    }

                configurationList.LogSettings = SecurityLogCollector.GenerateVistaLogInfoList(
                  cfg, sysVer, logFileSizeLimitAdjustment, writeEventLogs, eventLogs);
            }
            else
            {
                // For the legacy path, each of the three classic logs gets a LogInfo with this
                // fixed size.
                configurationList.AuditSettings = SecurityLogCollector.GenerateLegacyPolicyList(cfg, writeEventLogs).Map;
                logFileSizeLimitAdjustment = 0x124F0000;

                foreach (string logName in new List<string> { LogNames.Security, LogNames.Application, LogNames.System })
                {
                    LogInfo logInfo = new LogInfo();
                    logInfo.LogName = logName;
                    logInfo.LogType = LogType.Classic;
                    logInfo.Size = logFileSizeLimitAdjustment;
                    configurationList.LogSettings.Add(logInfo);
                }
            }
            return configurationList;
        }

        /// <summary>
        /// Метод, исключающий аудит реестра из конфигурации, если для сервера не заданы пользовательские ключи реестра
        /// </summary>
        /// <param name="configuration">Исходная конфигурация</param>
        /// <param name="customRegistryKeysCount">Количество пользовательских ключей реестра</param>
        /// <returns>Конфигурация для сервера</returns>
        private static Configuration PatchConfigurationForCustomRegistryValues(Configuration configuration, int customRegistryKeysCount)
        {
            // With at least one custom key the original instance is returned. Otherwise a deep
            // copy is changed, so the shared scanOptions.Config is not modified. Example: a count
            // of 0 returns a copy without RegistryGeneral; a count of 3 returns the same object.
            if (customRegistryKeysCount != 0)
                return configuration;

            Configuration patchedConfiguration = Funcs.DeepCopy<Configuration>(configuration);
            patchedConfiguration.Audit = patchedConfiguration.Audit & ~(AuditType)ReportFlags.RegistryGeneral;
            return patchedConfiguration;
        }
        #endregion AuditConfigurator

        #region Funcs

        /// <summary>
        /// Метод, получающий имя файла снимка
        /// </summary>
        /// <param name="timeStamp">Время создания снимка</param>
        /// <returns>Имя файла снимка</returns>
        private static string GetSnapshotFile(DateTime timeStamp)
        {
            // The name is the timestamp-based name from SCSnapFunctions with ".snp" added.
            DateTime snapshotFileDateTime = timeStamp;
            string result = SCSnapFunctions.GetSnapshotFileNameWoExt(snapshotFileDateTime) + ".snp";
            return result;
        }

        /// <summary>
        /// Метод, получающий время последней перезагрузки сервера
        /// </summary>
        /// <param name="serverName">Имя сервера</param>
        /// <param name="credential">Кредэншлы для подключения</param>
        private static DateTime GetTimeOfLastRestart(string serverName, NetworkCredential credential)
        {
            // Connects to root\cimv2 with a domain-qualified credential, reads fields of
            // Win32_OperatingSystem, formats them into one string and parses it in the invariant
            // culture as UTC. Any exception from the connection, the casts or the parse is traced,
            // and DateTime.MinValue is returned to mean unknown.
            try
            {
                ManagementScope managementScope = WMIHelper.CreateConnectedManagementScope(serverName, GetCredentialsForWmiConnection(credential), @"\\root\cimv2", false);
                ManagementObject managementObject = WMIHelper.GetWMIClass(managementScope, "Win32_OperatingSystem");
                uint minute, hour;
                using (managementObject)
                {
                    minute = (uint)managementObject["LastBootUpTime"];
                    hour = (uint)managementObject["LocalDateTime"];

                    uint year = (uint)managementObject["Year"];
                    uint month = (uint)managementObject["Month"];
                    uint day = (uint)managementObject["Day"];
                    uint second = (uint)managementObject["Microseconds"];
                    DateTime LastBootUpTime =
                        DateTime.Parse(string.Format("{4}/{5}/{0} {1}:{2}:{3}", minute, hour, year, month, day, second), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);

                    return LastBootUpTime.ToUniversalTime();
                }
            }
            catch (Exception e)
            {
                Tracer.TraceInfo("Can not get time of last server restart from " + serverName + ". " + e.Message);
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Метод, выполняющий автоматическую настройку аудита для сервера
        /// </summary>
        private void ConfigureAudit()
        {
            // The major version chooses the Vista-style or legacy configuration path and is also
            // passed to the configurator.
            Version osVersion = Funcs.GetOsVersion(dataSaver.SessionCopy.Node.ServerData.ServerName);
            // The new list is built from the current scan options. The last list is built from the
            // previous session's configuration and custom registry keys. Each applies the registry
            // patch using its own key count, so the configurator can compare the previous and the
            // desired settings.
            ConfigurationList newConfigurationList = GenerateConfigurationList(serverName, osVersion,
                PatchConfigurationForCustomRegistryValues(scanOptions.Config, omitListProvider.GetCustomRegistryKeysList().GetRegistryKeys(serverName).Count),
                isDomainController, isWmiLocal ? null : credential, isLocal);
            ConfigurationList lastConfigurationList = GenerateConfigurationList(serverName, osVersion,
                PatchConfigurationForCustomRegistryValues(dataSaver.LastConfiguration, CustomRegistryKeyList.ReadLines(dataSaver.LastCustomRegistryKeys, new DummyExceptionListener()).Count),
                isDomainController, isWmiLocal ? null : credential, isLocal);
            bool isVistaOrLater = osVersion.Major >= 6;
            // ETS configuration follows the RemovableStorage flag, read separately for the current
            // and the previous configuration.
            newConfigurationList.ConfigureEts = (bool)(scanOptions.Config.Audit & (AuditType)ReportFlags.RemovableStorage);
            lastConfigurationList.ConfigureEts = (bool)(dataSaver.LastConfiguration.Audit & (AuditType)ReportFlags.RemovableStorage);

            try
            {
                AuditPolicyAutoConfigurator configurator = new AuditPolicyAutoConfigurator(serverName, newConfigurationList, lastConfigurationList, isLocal, isWmiLocal ? null : credential);
                List<Error> errors = new List<Error>();
                // The configurator collects its errors in this list, which are then sent to
                // errorListener rather than logError.
                configurator.DoAutoConfiguration(isDomainController, isVistaOrLater, errors);
                foreach (Error error in errors)
                {
                    errorListener.Add(error);
                }

                // ETS settings are applied only when the new configuration asks for them. The
                // checker is told whether the previous one did too.
                if (newConfigurationList.ConfigureEts)
                {
                    EventTraceSessionChecker eventTraceSessionChecker = new EventTraceSessionChecker(serverName, isLocal);
                    foreach (Error error in eventTraceSessionChecker.ConfigureSettings(lastConfigurationList.ConfigureEts))
                    {
                        errorListener.Add(error);
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo(Resources.AuditAutoconfigFailed, serverName, e);
                errorListener.Add(new SCMLib.ServerSessions.Error(SeverityLevel.Error, serverName, Funcs.CurrentCultureFormatter(Resources.AuditAutoconfigFailed, serverName, e.Message)));
            }
        }

        /// <summary>
        /// Метод, считывающий настройки аудита для сервера
        /// </summary>
        private void CheckAuditPolicies(Configuration lastConfiguration)
        {
            // If the check throws, a single AuditDetectionFailed error is added. Otherwise each
            // returned error is traced and added to logError.
            List<Error> errors = new List<Error>();
            try
            {
                errors.AddRange(SecurityLogCollector.CheckAuditPolicies(serverName, lastConfiguration, isLocal, isDomainController, isServiceAccount));
            }
            catch (Exception e)
            {
                string msg = Resources.AuditDetectionFailed;
                Tracer.TraceFormatInfo(msg, serverName, e);
                logError.Add(new SCMLib.ServerSessions.Error(SeverityLevel.Error, serverName, string.Format(msg, serverName, e.Message)));
            }
            foreach (var error in errors)
            {
                Tracer.TraceInfo(error.ToTraceString());
                logError.Add(error);
            }
        }

        /// <summary>
        /// Метод, считывающий настройки event log
        /// </summary>
        private void CheckEventLogSettings(Configuration lastConfiguration)
        {
            List<Error> errors = new List<Error>();

            try
            {
                // Passes a null credential when WMI is local. Any exception becomes one
                // EventLogSettingsDetectionFailed error.
                errors.AddRange(SecurityLogCollector.CheckEventLogSettings(serverName, lastConfiguration, isWmiLocal ? null : credential, isLocal, isDomainController));
            }
            catch (Exception e)
            {
                string msg = Resources.EventLogSettingsDetectionFailed;
                Tracer.TraceFormatInfo(msg, serverName, e);
                logError.Add(new SCMLib.ServerSessions.Error(SeverityLevel.Error, serverName, string.Format(msg, serverName, e.Message)));
            }
            foreach (var error in errors)
            {
                Tracer.TraceInfo(error.ToTraceString());
                logError.Add(error);
            }
        }

        internal static NetworkCredential GetCredentialsForWmiConnection(NetworkCredential Credential)
        {
            if (Credential == null || String.IsNullOrEmpty(Credential.Domain) || Credential.UserName.Contains("\\"))
            {
                return Credential;
            }
            else
            {
                return new NetworkCredential(Credential.Domain + "\\" + Credential.UserName, Credential.SecurePassword);
            }
        }

        /// <summary>
        /// Treats the value as whole seconds. It is multiplied by 10,000,000 in long arithmetic, so
        /// a uint cannot overflow, and shifted by a fixed tick offset. Example: 1 gives one second
        /// later than 0. A result outside DateTime's range returns DateTime.MinValue.
        /// </summary>
        internal static DateTime FileTimeToUtc(uint fileTime)
        {
            try
            {
                var result = DateTime.FromFileTimeUtc((fileTime * 10000000L) + 116444736000000000L);
                return result;
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        #endregion Funcs
    }
}
