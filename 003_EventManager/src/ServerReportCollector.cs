/*
 * Runs one collection pass for a task profile and records its outcome. RunReport turns the task's
 * shared objects into a de-duplicated server list, minus wildcard exceptions, and builds
 * per-server filters for an event collector. It then imports the collected files, prunes old
 * repository events and stores the per-report results as a hidden session. Unresolvable sources
 * and filter-building errors travel through the shared _early_errors list and are appended to the
 * collector's results. At the configured daily time, or when forced, Create83Attachments archives
 * logs per host and event log on the thread pool and merges recent hidden sessions into one
 * visible summary session. It also emails the report and writes the notifier state file back,
 * while health records gathered along the way decide the summary's status.
 */
using PrivaLio;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using EventCollectorLib;
using ELMLib;
using ELMLib.Configuration;
using ELMLib.Helpers;
using ELMLib.Impersonation;
using IImpersonator = Ellavan.UAVR.Common.Impersonation.IImpersonator;
using LogEventLevel = Ellavan.UAVR.Common.EventLog.LogEventLevel;
using Filter = ELMLib.Filter;
using EventManager;
using RepositoryLib;
using sessioninterfaces;
using sessioninterfaces.ComputerCollectionTypes;

/// <summary>
/// Holds one task's state for a RunReport call, so the filter counters, _sub_repos and
/// _early_errors fill up as the pass goes on and are read by later steps.
/// </summary>
internal sealed class ServerReportCollector
{
    #region Private variables
    /// <summary>
    /// Supplies the profile name, repository path, rules, shared objects, SMTP settings, daily
    /// report time and archiving options used throughout.
    /// </summary>
    private readonly TaskInfo _task;
    /// <summary>
    /// Filled by HandleSharedObjects for sources that cannot be expanded, and handed to each
    /// RuleFilterBuilder. CollectLogs either returns it alone when no servers remain, or appends it
    /// to the collector's results.
    /// </summary>
    private readonly List<CollectReportEx> _early_errors = new List<CollectReportEx>();
    /// <summary>
    /// Incremented by GetFilters for enabled including filters whose event log is not the special
    /// name. CollectLogs gives up with a single error report when this stays zero while servers
    /// exist.
    /// </summary>
    private int _enabled_filters_count;
    /// <summary>
    /// Counts enabled including filters that target the special event log name, which
    /// GetIncludedRulecopyList disables in the rule copies; it is only traced.
    /// </summary>
    private int _include_filters_count;
    /// <summary>
    /// Hidden session filled by SaveReports and RunReport, then persisted by SaveSession before the
    /// summary step reads the session store.
    /// </summary>
    private readonly Session _session = new Session();
    /// <summary>
    /// Distinct server names in sorted order; the position of each name is passed to
    /// RuleFilterBuilder as its index.
    /// </summary>
    private readonly List<string> _sub_repos = new List<string>();
    /// <summary>
    /// Wildcard patterns of servers to skip, rebuilt by LoadExceptions; an empty set excludes
    /// nothing.
    /// </summary>
    private System.Collections.Generic.HashSet<string> _wildcard_exception_patterns = new System.Collections.Generic.HashSet<string>();
    /// <summary>
    /// Per-server log bookkeeping rooted at the repository path. It is loaded per server in
    /// CollectLogs, trimmed by RemoveMissingLogs, saved after pruning and asked for old file names
    /// in PackReports.
    /// </summary>
    private readonly LogsInfoManager _logs_info_manager;
    /// <summary>
    /// Receives every health error and warning record, and its daily and current summaries decide
    /// the final status in ChangeSessionStatus.
    /// </summary>
    private readonly IHealthDataProvider _healhDataProvider;
    /// <summary>
    /// When true, the daily summary in Create83Attachments runs regardless of the last notification
    /// time or the report hour.
    /// </summary>
    private readonly bool _isNotifierForceSending;
    private readonly ConfigServerCommonConfiguration _config_server_settings;
    /// <summary>
    /// Serialises calls to collector.AddServer in CollectLogs.
    /// </summary>
    private readonly object locker = new object();
    #endregion

    #region Constructors
    /// <summary>
    /// The exceptions file is read before anything else, so GetExceptionServers can filter servers
    /// as soon as RunReport starts. The logs info manager is created once per task and shares the
    /// health provider.
    /// </summary>
    public ServerReportCollector( TaskInfo task, ConfigServerCommonConfiguration config_server_settings, IHealthDataProvider healhDataProvider, bool isNotifierForceSending )
    {
        _task = task;
        string wildcard_exceptions_file_name = GetModulePath( );
        LoadExceptions( wildcard_exceptions_file_name );
        _logs_info_manager = new LogsInfoManager( task.FullRepositoryPath, healhDataProvider );
        _healhDataProvider = healhDataProvider;
        _isNotifierForceSending = isNotifierForceSending;
        _config_server_settings = config_server_settings;
    }
    #endregion

    #region GetModulePath implementation
    /// <summary>
    /// Builds the path of the wildcard exceptions file in the same directory as the executing
    /// assembly.
    /// </summary>
    private static string GetModulePath( )
    {
        Assembly assembly = Assembly.GetExecutingAssembly( );
        string wildcard_exceptions_file_name = Path.Combine( Path.GetDirectoryName( assembly.Location ), EncodedStringTable.GetString( -1020375116 ) );
        return wildcard_exceptions_file_name;
    }
    #endregion

    #region RemoveDbImportErrors implementation
    /// <summary>
    /// Opens the database import error list for the profile under the import directory taken from
    /// the registry. It raises one health warning per stored error and then clears the list; any
    /// failure here is only traced, so RunReport goes on.
    /// </summary>
    private void RemoveDbImportErrors( )
    {
        try
        {
            // The boolean tells the registry helper whether the process runs as 64-bit, because
            // IntPtr is 8 bytes only in a 64-bit process.
            string registryPath = RegistryHelper.GetImportToDbPath( IntPtr.Size == 8 );
            string dir = registryPath;
            using ( DBImportErrors errorlist = new DBImportErrors( _task.Profile, Path.Combine( dir, _task.Profile ), true ) )
            {
                foreach ( DBImportError e in errorlist.Errors )
                {
                    // Each stored error raises a separate warning, so three import errors mean
                    // three SetWarning calls.
                    _healhDataProvider.SetWarning( );
                }
                // Cleared inside the using block, before the error list is disposed.
                errorlist.Errors.Clear( );
            }
        }
        catch ( Exception ex )
        {
            Trace.TraceWarning( EncodedStringTable.GetString( -1020375121 ), ex );
        }
    }
    #endregion

    #region SaveReports
    /// <summary>
    /// Stamps the hidden session, adds one record per report and derives its status from the error
    /// codes. For example, four reports with codes 0, 7710, 5 and 5 give one junk and two failed
    /// servers; since failed (2) is not equal to the count (4), the status is warning. If all four
    /// had non-junk, non-zero codes, it would be error.
    /// </summary>
    private void SaveReports( ICollection<CollectReportEx> reports )
    {
        Trace.TraceInformation( EncodedStringTable.GetString( -1020366740 ) );

        // Generation time is kept in UTC; Create83Attachments compares it with the last
        // notification time in UTC.
        _session.DateTimeGenerated = DateTime.Now.ToUniversalTime( );
        _session.ManagedObjectName = _task.Profile;
        // Marks the session as hidden, so the summary step later merges it and then deletes it.
        _session.IsHiddenSession = true;

        int failed_servers;
        int junk_servers;
        if ( reports.Count > 0 )
        {
            failed_servers = 0;
            junk_servers = 0;
            foreach ( CollectReportEx report in reports )
            {
                _session.AddRecord( report.m_strEventFileName, report.m_strErrorText, report.m_strServer, report.m_strEventLog, report.m_iErrorCode );
                bool isError = report.m_iErrorCode != 0;
                if ( isError )
                {
                    // Codes from 7700 up to 7999 are counted apart from other failures. A run
                    // where every report is in this range therefore ends as warning, never error.
                    bool eventCollectErrCode = report.m_iErrorCode >= 7700 && report.m_iErrorCode < 8000;
                    if ( eventCollectErrCode )
                    {
                        ++junk_servers;
                    }
                    else
                    {
                        ++failed_servers;
                    }
                }
            }

            bool success = failed_servers == 0 && junk_servers == 0;
            if ( success )
            {
                _session.Status = SessionStatus.ssSuccess;
            }
            else
            {
                // Error only when every report failed with a code outside the junk range.
                bool error = failed_servers == reports.Count;
                if ( error )
                {
                    _session.Status = SessionStatus.ssError;
                }
                else
                {
                    _session.Status = SessionStatus.ssWarning;
                }
            }

            if ( _session.Status != SessionStatus.ssSuccess )
            {
                // Any non-success outcome gets the same generic error text.
                _session.ErrorText = ResourceStrings.GetString10( );
            }
        }
        // when ( reports.Count == 0 )
        else
        {
            // An empty report list is recorded as no data, with its own text and no records.
            _session.ErrorText = EncodedStringTable.GetString( -1020366773 );
            _session.Status = SessionStatus.ssNoData;
        }

        Trace.TraceInformation( EncodedStringTable.GetString( -1020366828 ) );
    }
    #endregion

    #region GetMachineNameFromFilePath
    /// <summary>
    /// Maps an archive file name kept in the notifier state to its full path under the repository.
    /// When TryParse4 splits the name, its first part is the computer name and one separator
    /// character after it is skipped. For example, parts starting with "srv1" for "srv1\x.evt"
    /// leave "x.evt", giving repository\srv1\x.evt. Otherwise the computer name comes from the
    /// repository's log-name parsing and the whole name is appended.
    /// </summary>
    private string GetMachineNameFromFilePath( string filePath )
    {
        string repPath = _task.FullRepositoryPath;

        string computerName;

        string[] parsedPath = SafeRepository.TryParse4( filePath );
        bool strFilePathNotNull = parsedPath != null;
        if ( strFilePathNotNull )
        {
            computerName = parsedPath[0];
            filePath = filePath.Substring( parsedPath[0].Length + 1 );
        }
        else
            computerName = Repository.GetComputerNameFromLogName( filePath );

        repPath = Path.Combine( repPath, computerName );
        repPath = Path.Combine( repPath, filePath );

        return repPath;
    }
    #endregion

    #region Create83Attachments
    /// <summary>
    /// Runs the daily summary step. The notifier state file lives under the profile's configuration
    /// folder, and archives are written under the repository path plus a fixed suffix. Whenever the
    /// state was changed, or did not load in the current format, it is written back at the end even
    /// if the summary does not run.
    /// </summary>
    private void Create83Attachments( IEnumerable<CollectReportEx> reports, IImpersonationToken _impersonationToken )
    {
        string profileDir = Path.Combine( Path.Combine( ProductInfo.GetProductInfo( ).ConfigurationStorage, _task.Profile ), EncodedStringTable.GetString( -1020366606 ) );

        string sofiDir = _task.FullRepositoryPath + EncodedStringTable.GetString( -1020372286 );
        bool isLoadedOldFormat;
        StatesOfNotifier old_states = LoadNotifierState( profileDir, out isLoadedOldFormat );

        // Drops state entries whose archive files no longer exist, iterating backwards so RemoveAt
        // does not shift unvisited items. Any removal forces the state to be rewritten.
        for ( int i = old_states.last_arc_files.Count - 1; i >= 0; --i )
        {
            string path = GetMachineNameFromFilePath( old_states.last_arc_files[i] );
            bool physFileExists = File.Exists( path );
            if ( !physFileExists )
            {
                old_states.last_arc_files.RemoveAt( i );
                isLoadedOldFormat = true;
            }
        }

        // Last notification time as stored in the state, in UTC.
        DateTime notifier3Tm = Notifier3amLastTime( old_states );
        // && binds tighter than ||, so forcing alone is enough. Otherwise the last notification
        // must fall on an earlier local day and the current time must be past DailyReportTime.
        // With a report time of 03:00 and a notification from a previous day, a run at 02:00 skips
        // and one at 03:10 proceeds.
        if ( _isNotifierForceSending || notifier3Tm.ToLocalTime( ).Date < DateTime.Now.Date && DateTime.Now.TimeOfDay >= _task.DailyReportTime )
        {
            Tracer.TraceInfo( 0, EncodedStringTable.GetString( -1020366616 ) + ( _isNotifierForceSending ? EncodedStringTable.GetString( -1020366682 ) : EncodedStringTable.GetString( -1020366659 ) ) );
            Tracer.TraceInfo( 3, string.Format( EncodedStringTable.GetString( -1020366704 ),
                notifier3Tm.ToLocalTime( ).Date,
                DateTime.Now.Date,
                DateTime.Now.TimeOfDay,
                _task.DailyReportTime ) );

            // On a scheduled run with an existing time, the state is stamped now. A MinValue time
            // is left for the end of the method, which sets it to today's report hour instead.
            bool notifier_job_time = !_isNotifierForceSending && old_states.isToday3amNotificationCompl != DateTime.MinValue;
            if ( notifier_job_time )
                old_states.isToday3amNotificationCompl = DateTime.Now.ToUniversalTime();

            // The state is always rewritten after a summary run.
            isLoadedOldFormat = true;

            #region new evets archiving
            // Hosts come from every report, but event logs only from reports with code 0 or 7700.
            // Every listed log is then archived for every listed host.
            List<String> hostList = new List<string>( );
            List<String> eventLogList = new List<string>( );
            foreach ( CollectReportEx report in reports )
            {
                bool hostNameConstraint = !hostList.Contains( report.m_strServer );
                if ( hostNameConstraint )
                    hostList.Add( report.m_strServer );

                // list of eventLogs with no errors - for this logs will be archived original files
                bool eventLogNameConstraint = !eventLogList.Contains( report.m_strEventLog ) && 
                    ( report.m_iErrorCode == 0 || report.m_iErrorCode == 7700 );
                if ( eventLogNameConstraint )
                    eventLogList.Add( report.m_strEventLog );
            }

            #endregion

            #region removing nonexisting litter files from state of notificator\sofi folder

            // Repeats the existence check on the archive list just before it is searched for
            // previous results.
            for ( int i = old_states.last_arc_files.Count - 1; i >= 0; --i )
            {
                string path = GetMachineNameFromFilePath( old_states.last_arc_files[i] );
                bool physFileExists = File.Exists( path );
                if ( !physFileExists )
                {
                    old_states.last_arc_files.RemoveAt( i );
                }
            }
            #endregion

            // One archiver and one event per host and event log pair, so 2 hosts and 3 logs queue
            // 6 work items.
            List<SmallDumpsArchiver> archivers = new List<SmallDumpsArchiver>();
            List<AutoResetEvent> eventsForArchiveProcessing = new List<AutoResetEvent>();
            foreach (string hostName in hostList)
            {
                foreach (string eventLogName in eventLogList)
                {
                    try
                    {
                        // Finds the previous archive for this pair by the log name's hash fragment
                        // and the host name as substrings; resName is null when there is none.
                        string resName = old_states.last_arc_files.Find( x => x.Contains( ELMLib.LogsInfoManager.LogsInfo.GetHashCode( eventLogName ) ) && x.Contains( hostName ) );
                        SmallDumpsArchiver archiver = new SmallDumpsArchiver( sofiDir, hostName, eventLogName, resName, _impersonationToken );
                        AutoResetEvent resetEvent = new AutoResetEvent(false);
                        ThreadPool.SetMaxThreads(10, 10);
                        ThreadPool.SetMinThreads(5, 5);
                        // The event is passed as the work item's state. The wait below returns
                        // only after each event is signalled, so Run must set the event it
                        // receives.
                        ThreadPool.QueueUserWorkItem(archiver.Run, resetEvent);
                        archivers.Add( archiver );
                        eventsForArchiveProcessing.Add(resetEvent);

                        // A previous archive entry is removed because the new archiver's result
                        // name replaces it after the wait.
                        bool resultStateAlreadyExists = !string.IsNullOrEmpty( resName );
                        if ( resultStateAlreadyExists )
                            old_states.last_arc_files.Remove( resName ); // this result state will be actual while creating of new archive , so we removed old    
                    }
                    catch ( Exception e )
                    {
                        Trace.TraceWarning( EncodedStringTable.GetString( -1020366498 ) + e.Message );
                    }
                }
            }
            
            #region waiting of packing all files for Archiver
            // Waits on each event in turn, so the block ends only once every queued archiver has
            // signalled.
            bool bWaitingNotifier = eventsForArchiveProcessing.Count > 0;
            if (bWaitingNotifier)
            {
                foreach (AutoResetEvent resetEvent in eventsForArchiveProcessing)
                {
                    WaitHandle.WaitAny( new WaitHandle[] { resetEvent } );
                }
            }
            #endregion

            // Result names are read only after all waits, when each archiver has finished.
            foreach (SmallDumpsArchiver archiver in archivers)
                old_states.last_arc_files.Add( archiver.ResultFileName );// result file name was transferred to the event message

            // Dump files for each host are deleted under the supplied impersonation token.
            using ( ImpersonationContext context = new ImpersonationContext( _impersonationToken ) )
            {
                RemoveSmallDumpsFiles( hostList, sofiDir );
            }

            // Opens the session store for the profile in the short-term path, the same store
            // SaveSession writes to.
            SessionProvider sp = new SessionProvider( );
            sp.Initialize( ProductInfo.GetProductInfo( ).ShortTermPath, _task.Profile, eSessionProvider.tpSessionsManDirectory );

            List<ComputerEntry> allSessionContexts = new List<ComputerEntry>( );
            List<Session> prevSessions = new List<Session>( );
            Tracer.TraceInfo( 0, EncodedStringTable.GetString( -1020366533 ) );
            // Every hidden session is queued for deletion. Only those generated after the last
            // notification add entries; older ones are traced and dropped without contributing.
            foreach ( IChangeReporterSession session in sp.AllSessions )
            {
                Session hiddenSession = ( Session ) session;
                if ( hiddenSession.IsHiddenSession )
                {
                    DateTime sessionCreationTime = hiddenSession.DateTimeGenerated;
                    if (sessionCreationTime.ToUniversalTime() > notifier3Tm.ToUniversalTime() )
                    {
                        Tracer.TraceInfo( 50, string.Format( EncodedStringTable.GetString( -1020366567 ), hiddenSession.DateTimeGenerated.ToUniversalTime() ) );
                        // Flattens each computer's logs into one entry per log, stamped with the
                        // session's generation time.
                        allSessionContexts.AddRange( hiddenSession.Computers.SelectMany( x => x.LogsList,
                            ( computer, log ) => new ComputerEntry
                                                     {
                                                         computerName = computer.Name,
                                                         computerDescription = computer.Description,
                                                         logStatus = log,
                                                         generatedTime = hiddenSession.DateTimeGenerated,
                                                     } ) );
                    }
                    else
                        Tracer.TraceInfo( 0, EncodedStringTable.GetString( -1020366343 ) + string.Format( EncodedStringTable.GetString( -1020366411 ), hiddenSession.DateTimeGenerated.ToUniversalTime(), notifier3Tm.ToUniversalTime() ) );

                    //delete source session
                    prevSessions.Add( hiddenSession );
                }
            }
            // Deletion runs after the enumeration, so AllSessions is not changed while it is being
            // read.
            foreach ( Session session in prevSessions )
                sp.DeleteSession( string.Empty, string.Empty, session );
            // Trims the visible sessions before the new summary is added.
            DeleteSnapshots( sp );

            // Sort orders entries by generatedTime ascending, and Reverse makes the list newest
            // first. The first entry kept for each key is therefore the newest.
            allSessionContexts.Sort();
            allSessionContexts.Reverse();
            List<ComputerEntry> filteredSessionsContext = new List<ComputerEntry>( );
            foreach ( ComputerEntry con in allSessionContexts )
            {
                // Entries count as duplicates when computer name, log name and error text all
                // match; only the first, newest one is kept.
                ComputerEntry existingContext = filteredSessionsContext.Find( x => x.computerName == con.computerName && con.logStatus.Name == x.logStatus.Name && x.logStatus.ErrorText == con.logStatus.ErrorText );
                if ( existingContext == null )
                    filteredSessionsContext.Add( con );
                else if ( !string.IsNullOrEmpty( existingContext.computerName ) && 
                    existingContext.logStatus.ErrorText == ResourceStrings.GetString24( ) && con.logStatus.ErrorText != ResourceStrings.GetString24( ) )
                        existingContext.logStatus.ErrorText = con.logStatus.ErrorText;
            }

            // Groups the kept entries into one Computer per name, with logs in newest-first order.
            Dictionary<string, Computer> temp_dictionary = new Dictionary<string, Computer>( );
            foreach ( ComputerEntry session in filteredSessionsContext )
            {
                if ( temp_dictionary.ContainsKey( session.computerName ) )
                    temp_dictionary[session.computerName].LogsList.Add( session.logStatus );
                else
                {
                    Computer c = new Computer
                                     {
                                         Name = session.computerName,
                                         Description = session.computerDescription,
                                         LogsList = new List<LogStatusString>( ) { session.logStatus },
                                     };                       
                    temp_dictionary.Add( c.Name, c );
                }
            }
            // Old database events are pruned and the email report is sent before the visible
            // summary session is built.
            DeleteOldDatabaseEvents( );
            SmtpErrorsSend( );
            
            // The visible summary starts from the current hidden session's error text. Its status
            // and text are then recomputed below.
            Session summary_session = new Session {IsHiddenSession = false, DateTimeGenerated = DateTime.Now.ToUniversalTime(), ErrorText = _session.ErrorText};
            foreach ( Computer computer in temp_dictionary.Values )
                summary_session.Computers.Add( computer );
            // UpdateComputerStatuses sets the status from the merged logs, then
            // ChangeSessionStatus overwrites status and text from the health summaries. The health
            // data therefore decides the final result.
            UpdateComputerStatuses( summary_session );
            ChangeSessionStatus( summary_session );

            sp.AddSession( summary_session );

            Tracer.TraceInfo( 0, EncodedStringTable.GetString( -1020366437 ) );
        }

        // A state file that was missing, legacy, pruned or used by a summary run is written back.
        if ( isLoadedOldFormat )
        {
            // A MinValue time becomes today's report hour in UTC; only the hour is used, so a
            // report time of 03:30 stores today 03:00 local.
            if ( old_states.isToday3amNotificationCompl == DateTime.MinValue )
                old_states.isToday3amNotificationCompl = DateTime.Now.Date.AddHours( _task.DailyReportTime.Hours ).ToUniversalTime( );
            string states_xml = XmlUtility.Obj2XmlStr( old_states );
            XmlUtility.WriteToFile( states_xml, profileDir );
            Tracer.TraceInfo( 0, string.Format( EncodedStringTable.GetString( -1020366235 ), old_states.isToday3amNotificationCompl.ToLocalTime( ) ) );
        }
    }
    #endregion

    #region SmtpErrorsSend
    /// <summary>
    /// Emails the report built from the health provider to the task's recipients.
    /// CommonWarningException is swallowed silently; any other failure is traced and recorded as a
    /// health warning, so it never stops the summary step.
    /// </summary>
    private void SmtpErrorsSend()
    {
        try
        {
            SmtpMailer mailer = new SmtpMailer( _task );
            ELMLib.EmailSender email_sender = new ELMLib.EmailSender( mailer );
            new EmailReportHelper( _task.SmtpSettings.From, email_sender, _task.SmtpSettings.Emails, Shared_Methods.ConvertEncodedManObjNameToNormal( _task.Profile ),
                Funcs.GetServerWhereGeneratedString( ), Launcher.GetLicenseManager( ) ).SendReport( _healhDataProvider );
        }
        catch (CommonWarningException)
        { }
        catch ( Exception ex )
        {
            string errMsg = string.Format( EncodedStringTable.GetString( -1020366288 ), ex.Message );
            Trace.TraceWarning( errMsg );
            _healhDataProvider.AppendRecord( EventsHelper.GetCommonWarningWithoutTargetEvent( errMsg ) );
        }
    }
    #endregion

    #region DeleteSnapshots
    /// <summary>
    /// Deletes all non-hidden sessions except the last one in the order AllSessions returns them;
    /// with three visible sessions, the first two are deleted.
    /// </summary>
    private static void DeleteSnapshots(SessionProvider sp)
    {
        List<Session> snapshots = new List<Session>();
        List<IChangeReporterSession> all_sessions = sp.AllSessions;
        all_sessions.Sort((x, y) => x.DateTimeGenerated.CompareTo(y.DateTimeGenerated));
        snapshots.AddRange(sp.AllSessions.Cast<Session>().Where(x => !x.IsHiddenSession));
        if (snapshots.Count > 1)
        {
            for (int i = 0; i < snapshots.Count - 1; i++)
                sp.DeleteSession(string.Empty, string.Empty, snapshots[i]);
        }
    }//so we leave only the last snapshot
    #endregion

    #region ChangeSessionStatus
    /// <summary>
    /// Sets the status and text from the health summaries. A fatal entry in the daily summary means
    /// error. A daily warning with neither fatal nor warning in the current summary means success.
    /// Otherwise a current fatal means error, a current warning means warning, and anything else
    /// success. For example, a daily warning with an empty current summary gives success with empty
    /// text.
    /// </summary>
    private void ChangeSessionStatus(Session session)
    {
        bool critical = _healhDataProvider.GetDailyLogEventsSummary().ContainsKey(LogEventLevel.Fatal);
        if (critical)
        {
            session.Status = SessionStatus.ssError;
            session.ErrorText = ResourceStrings.GetString10();
        }
        else
        {
            bool inactive = _healhDataProvider.GetDailyLogEventsSummary().ContainsKey(LogEventLevel.Warn)
                && (_healhDataProvider.GetLogEventsSummary().ContainsKey(LogEventLevel.Fatal) == false)
                && (_healhDataProvider.GetLogEventsSummary().ContainsKey(LogEventLevel.Warn) == false);
            if (inactive)
            {
                session.Status = SessionStatus.ssSuccess;
                session.ErrorText = String.Empty;
            }
            else
            {
                bool isHealthStatusCriticalExisted = _healhDataProvider.GetLogEventsSummary().ContainsKey(LogEventLevel.Fatal);
                if (isHealthStatusCriticalExisted)
                {
                    session.Status = SessionStatus.ssError;
                    session.ErrorText = ResourceStrings.GetString10();
                }
                else
                {
                    bool isHealthStatusWarningExisted = _healhDataProvider.GetLogEventsSummary().ContainsKey(LogEventLevel.Warn);
                    if (isHealthStatusWarningExisted)
                    {
                        session.Status = SessionStatus.ssWarning;
                        session.ErrorText = ResourceStrings.GetString10();
                    }
                    else
                    {
                        session.Status = SessionStatus.ssSuccess;
                        session.ErrorText = String.Empty;
                    }
                }
            }
        }
    }
    #endregion

    #region RemoveSmallDumps
    /// <summary>
    /// For each host's folder under the archive directory, deletes two kinds of custom dump files
    /// through SmallDumpsArchiver.
    /// </summary>
    private static void RemoveSmallDumpsFiles( IEnumerable<string> hostList, string sofiDir )
    {
        Tracer.TraceInfo( 0, EncodedStringTable.GetString( -1020366092 ) );

        IEnumerable<string> directories = hostList.Select( x => Path.Combine( sofiDir, x ) );
        foreach (string fileName in directories)
        {
            bool dirNotExists = !Directory.Exists( fileName );
            if ( dirNotExists )
                return;

            SmallDumpsArchiver.DeleteCustomFiles( fileName, EncodedStringTable.GetString( -1020366103 ) );
            SmallDumpsArchiver.DeleteCustomFiles( fileName, EncodedStringTable.GetString( -1020366117 ) );
        }
    }
    #endregion

    #region DeleteOldDatabaseEvents
    /// <summary>
    /// Prunes old rows in the reporting database only when import is enabled for the profile, the
    /// product is the full version and SQL reporting is configured and enabled. Deletion runs under
    /// a database impersonator built from integrated security or the stored user and password.
    /// Failures become a health warning and a trace, not an exception.
    /// </summary>
    private void DeleteOldDatabaseEvents( )
    {
        bool useNativeSqlExportModule = RegistryHelper.DatabaseImportingEnabled( IntPtr.Size == 8, _task.Profile ) && ProductInfo.GetProductInfo( ).IsFullVersion;
        if ( useNativeSqlExportModule )
        {
            try
            {
                SQLReportingSettings sqlReportingSettings = ConfigurationHelper.GetSqlReportingSettings( );
                bool sqlReportingEnabled = sqlReportingSettings != null && sqlReportingSettings.Enabled;
                if ( sqlReportingEnabled )
                {
                    DbHelper dbHelper = new DbHelper( _task.Profile, sqlReportingSettings );
                    ImpersonatorFactory factory = new ImpersonatorFactory( );
                    using ( IImpersonator impersonator = factory.CreateDataBaseImpersonator( sqlReportingSettings.IsIntegratedSecurityEnabled, sqlReportingSettings.User,
                        SecureStringServices.StringToSecureString( sqlReportingSettings.Password ) ) )
                    {
                        dbHelper.DeleteOldEvents( );
                    }
                }
            }
            catch ( Exception ex )
            {
                _healhDataProvider.AppendRecord( EventsHelper.GetCommonWarningWithoutTargetEvent( string.Format( ResourceStrings.GetString40( ), ex.Message ) ) );
                Trace.TraceError( ResourceStrings.GetString40( ), ex.Message );
            }
        }
    }
    #endregion

    #region LoadNotifierState
    /// <summary>
    /// Loads the notifier state in three tiers: the current format first, then the legacy format
    /// converted field by field, then a fresh empty state. isLoadedOldFormat is false only when the
    /// current format parsed, which tells callers to rewrite the file.
    /// </summary>
    public static StatesOfNotifier LoadNotifierState( string path, out bool isLoadedOldFormat )
    {
        StatesOfNotifier states;
        if ( File.Exists( path ) )
        {
            try
            {
                string content = File.ReadAllText( path );
                states = XmlUtility.XmlStr2Obj<StatesOfNotifier>( content );
                isLoadedOldFormat = false;
            }
            catch ( Exception )
            {
                try
                {
                    string oldContent = File.ReadAllText( path );
                    // The legacy state keeps the notification time and archive list, and
                    // LastJunkMerge starts at MinValue.
                    states_of_notifier old_states = XmlUtility.XmlStr2Obj<states_of_notifier>( oldContent );
                    states = new StatesOfNotifier
                                 {
                                     isToday3amNotificationCompl = old_states.is_today_3am_notification_compl,
                                     last_arc_files = old_states.last_arc_files,
                                     LastJunkMerge = DateTime.MinValue
                                 };
                    isLoadedOldFormat = true;
                    Trace.TraceInformation( EncodedStringTable.GetString( -1020366155 ) );
                }
                catch ( Exception ex )
                {
                    isLoadedOldFormat = true;
                    states = new StatesOfNotifier
                                 {
                                     isToday3amNotificationCompl = DateTime.MinValue,
                                     last_arc_files = new List<string>( ),
                                     LastJunkMerge = DateTime.MinValue
                                 };
                    // Both reads failed, so the state is reset and the caller rewrites the file in
                    // the current format.
                    Trace.TraceError( EncodedStringTable.GetString( -1020366181 ), ex.ToString( ) );
                }
            }
        }
        else
        {
            isLoadedOldFormat = true;
            // A missing file gives MinValue as the notification time, and Create83Attachments then
            // stamps today's report hour.
            states = new StatesOfNotifier
                         {
                             isToday3amNotificationCompl = DateTime.MinValue,
                             last_arc_files = new List<string>( ),
                             LastJunkMerge = DateTime.MinValue
                         };
        }
        Trace.TraceInformation( EncodedStringTable.GetString( -1020366010 ), states.isToday3amNotificationCompl.ToLocalTime( ) );
        return states;
    }
    #endregion

    #region Notifier3amLastTime
    /// <summary>
    /// Returns the stored time unchanged, in UTC as it was written.
    /// </summary>
    private DateTime Notifier3amLastTime( StatesOfNotifier states )
    {
        return states.isToday3amNotificationCompl;
    }
    #endregion

    #region UpdateComputerStatuses
    /// <summary>
    /// Rates each computer from its logs, then the session from its computers. Warning logs count
    /// as warnings, error or no-data logs as failures. A computer is success when it has neither,
    /// error when every log failed, and warning otherwise; three logs with one error, one warning
    /// and one success give warning. A computer or session with nothing in it counts as success.
    /// </summary>
    private void UpdateComputerStatuses( Session session )
    {
        int failed_computers = 0;
        int warning_computers = 0;
        foreach ( Computer computer in session.Computers )
        {
            int failed_logs = 0;
            int warning_logs = 0;
            foreach ( LogStatusString log in computer.LogsList )
            {
                if ( log.Status == SessionStatus.ssWarning )
                    ++warning_logs;
                else if ( log.Status == SessionStatus.ssError || log.Status == SessionStatus.ssNoData )
                    ++failed_logs;
            }

            if ( failed_logs == 0 && warning_logs == 0 )
                computer.Status = SessionStatus.ssSuccess;
            else if ( failed_logs >= computer.LogsList.Count )
            {
                computer.Status = SessionStatus.ssError;
                ++failed_computers;
            }
            else
            {
                computer.Status = SessionStatus.ssWarning;
                ++warning_computers;
            }
        }

        if ( failed_computers == 0 && warning_computers == 0 )
            session.Status = SessionStatus.ssSuccess;
        else if ( failed_computers >= session.Computers.Count )
            session.Status = SessionStatus.ssError;
        else
            session.Status = SessionStatus.ssWarning;
    }
    #endregion

    #region IsWildcardException
    /// <summary>
    /// True when the server matches any loaded pattern via AD_Utils.IsInWildcards; with no
    /// patterns, nothing matches.
    /// </summary>
    private bool IsWildcardException( string server )
    {
        return _wildcard_exception_patterns.Any( pattern => AD_Utils.IsInWildcards( server, pattern ) );
    }
    #endregion

    #region GetFilters
    /// <summary>
    /// Counts enabled including filters of enabled rules, splitting them by whether their event log
    /// equals the special name. The two counters only grow, and CollectLogs reads
    /// _enabled_filters_count right after this.
    /// </summary>
    private void GetFilters( )
    {
        foreach ( Filter filter in _task.RuleCollection.Where( x => x.Enabled ).SelectMany( x => x.IncludingFilters ) )
        {
            if ( filter.Enabled && filter.EventLog == EncodedStringTable.GetString( -1020377617 ) )
                ++_include_filters_count;
            else if ( filter.Enabled )
                ++_enabled_filters_count;
        }
        Tracer.TraceInfo( 3, EncodedStringTable.GetString( -1020366064 ) + _include_filters_count.ToString( ) + EncodedStringTable.GetString( -1020365854 ) + _enabled_filters_count.ToString( ) );
    }
    #endregion

    #region RunReport
    /// <summary>
    /// Runs the pass in a fixed order: filter counts, collection, health records, pruning and
    /// saving of log info under impersonation, import and packing, last-record times, the hidden
    /// session, and finally the summary step. The hidden session is saved before
    /// Create83Attachments reads the same session store, so it can be merged into the summary.
    /// </summary>
    public void RunReport( IImpersonationToken _tableImpersonationToken, IImpersonationToken _impersonationToken, string _repPath )
    {
        Tracer.TraceInfo( 0, _task.ToString( ) );
        GetFilters( );
        List<CollectReportEx> report = CollectLogs( _tableImpersonationToken, _impersonationToken, _repPath );

        ManageIncomingReports(report);

        // Declared here but assigned only after PackReports.
        string profileDir;
        {
            IImpersonationToken token = _impersonationToken;
            // Disposed in finally, so impersonation ends even when pruning or saving throws.
            ImpersonationContext ic = new ImpersonationContext( token );
            try
            {
                RemoveOldEvents( );
                _logs_info_manager.SaveAll( );
            }
            finally
            {
                ic.Dispose( );
            }
        }

        List<LastError> error_list = new List<LastError>( );
        Dictionary<string, DateTime> lastRecordsTimesForUpdatedLogs = new Dictionary<string, DateTime>( );
        // PackReports can rewrite codes and texts in the report entries. SaveReports below
        // therefore judges the rewritten values.
        PackReports( ref report, ref lastRecordsTimesForUpdatedLogs, ref error_list, _impersonationToken );

        profileDir = Path.Combine( ProductInfo.GetProductInfo( ).ConfigurationStorage, _task.Profile );
        // Merges this run's newest first-record time per log into the stored values in the profile
        // folder.
        LastTimeAlertKeeper.Save( lastRecordsTimesForUpdatedLogs, LastTimeAlertKeeper.Load( profileDir ), profileDir );

        SaveReports( report );
        // Any mail errors recorded by EmailSender add a profile-level record and lower a success
        // status to warning; an error status stays error.
        if ( EventManager.EmailSender.SendMailErrors.Count > 0 )
        {
            _session.AddRecord( string.Empty, ResourceStrings.GetString10( ), Shared_Methods.ConvertEncodedManObjNameToNormal( _task.Profile ), EncodedStringTable.GetString( -1020378180 ), -1 );
            _session.ErrorText = ResourceStrings.GetString10( );
            if ( _session.Status != SessionStatus.ssError )
				_session.Status = SessionStatus.ssWarning;
        }

        // Import errors recorded for the profile turn into health warnings before the summary step
        // reads the health data.
        RemoveDbImportErrors( );

        SaveSession( _session );
        Create83Attachments(report, _impersonationToken);

        Tracer.TraceInfo( 0, EncodedStringTable.GetString( -1020365864 ) );
    }
    #endregion

    #region SendLicenseExpiredNotice
    /// <summary>
    /// Sends the license-expired notice, then in finally stamps today's report hour into the
    /// notifier state. Because Create83Attachments runs only when that date is before today, the
    /// daily summary is skipped for the rest of the day unless forced. Exceptions other than
    /// CommonWarningException propagate after the state is written.
    /// </summary>
    public void SendLicenseExpiredNotice( )
    {
        Trace.TraceInformation( EncodedStringTable.GetString( -1020365899 ) );
        string profileDir;
        try
        {
            SmtpMailer mailer = new SmtpMailer(_task);
            ELMLib.EmailSender email_sender = new ELMLib.EmailSender(mailer);
            new EmailReportHelper( _task.SmtpSettings.From, email_sender, _task.SmtpSettings.Emails, Shared_Methods.ConvertEncodedManObjNameToNormal( _task.Profile ),
                Funcs.GetServerWhereGeneratedString(), Launcher.GetLicenseManager( ) ).SendLicenseExpired( _healhDataProvider );
        }
        catch ( CommonWarningException )
        {
        }
        finally
        {
            profileDir = Path.Combine( Path.Combine( ProductInfo.GetProductInfo( ).ConfigurationStorage, _task.Profile ), EncodedStringTable.GetString( -1020366606 ) );
            bool isLoadedOldFormat;
            StatesOfNotifier lastRMTime = LoadNotifierState( profileDir, out isLoadedOldFormat );
            lastRMTime.isToday3amNotificationCompl = DateTime.Now.Date.AddHours( _task.DailyReportTime.Hours ).ToUniversalTime( );
            string old_format = XmlUtility.Obj2XmlStr( lastRMTime );
            XmlUtility.WriteToFile( old_format, profileDir );
        }
    }
    #endregion

    #region SaveSession
    /// <summary>
    /// Adds the hidden session to the profile's session store; a failure is only traced, so
    /// RunReport still goes on to the summary step.
    /// </summary>
    private void SaveSession( Session _session )
    {
        try
        {
            SessionProvider sp = new SessionProvider( );
            sp.Initialize( ProductInfo.GetProductInfo( ).ShortTermPath, _task.Profile, eSessionProvider.tpSessionsManDirectory );
            sp.AddSession( _session );
        }
        catch ( Exception ex )
        {
            string err = string.Format( EncodedStringTable.GetString( -1020365934 ), ex );
            Trace.TraceError( err );
        }
    }
    #endregion

    #region GetExceptionServers
    /// <summary>
    /// Keeps servers that match no exception pattern, dropping repeats while keeping first-seen
    /// order. For example, ["a","b","a"] with a pattern matching "b" gives ["a"], and each skipped
    /// name is traced.
    /// </summary>
    private List<string> GetExceptionServers(IEnumerable<string> all_servers)
    {
        List<string> res = new List<string>( );
        foreach ( string server in all_servers )
        {
            bool canBeAdded = !IsWildcardException( server ) && !res.Contains( server );
            if ( canBeAdded )
                res.Add( server );
            else
                Tracer.TraceInfo( 3, EncodedStringTable.GetString( -1020365743 ) + server );
        }
        return res;
    }
    #endregion

    #region CollectLogs
    /// <summary>
    /// Resolves servers under the table impersonation token and records them in _sub_repos. It then
    /// builds one filter set per server and runs the collector once for all of them. Any exception
    /// raised before the collector result is assigned yields the empty list, plus a health error.
    /// </summary>
    private List<CollectReportEx> CollectLogs( IImpersonationToken _tableImpersonationToken, IImpersonationToken _impersonationToken, string _repPath )
    {
        Tracer.TraceInfo( 0, EncodedStringTable.GetString( -1020365746 ) );
        List<CollectReportEx> report = new List<CollectReportEx>( );
        string curRepPath = null;
        try
        {
            List<string> sharedObjList;
            ImpersonationContext context;

            // Server resolution may query the directory, so it runs under the table token; the
            // finally disposes the context even on failure.
            context = new ImpersonationContext( _tableImpersonationToken );
            try
            {
                sharedObjList = GetExceptionServers( HandleSharedObjects( _task.SharedObjectList, true ) );
            }
            finally
            {
                if ( context != null )
                    context.Dispose( );
            }

            // Sorting fixes the order, and so the indexes, that _sub_repos gives to
            // RuleFilterBuilder.
            sharedObjList.Sort( );
            foreach ( string server in sharedObjList )
            {
                curRepPath = server;
                bool serverIsNotExplored = !_sub_repos.Contains(curRepPath);
                if ( serverIsNotExplored )
                {
                    _sub_repos.Add( curRepPath );
                }
            }
            // With servers but no usable filters, a single report with code -1 and the marker
            // server and log names stands for the whole run.
            if ( sharedObjList.Count > 0 && _enabled_filters_count == 0 )
            {
                Tracer.TraceWarning( 0, EncodedStringTable.GetString( -1020365790 ) );
                CollectReportEx rep = new CollectReportEx( );
                rep.m_bLastEventFound = false;
                rep.m_iErrorCode = -1;
                rep.m_strErrorText = ResourceStrings.GetString08( );
                rep.m_strEventLog = EncodedStringTable.GetString( -1020378180 );
                rep.m_strServer = EncodedStringTable.GetString( -1020378180 );
                rep.m_tm = DateTime.Now;
                report.Add( rep );
                return report;
            }
            else if ( sharedObjList.Count == 0 )
            {
                report.AddRange( _early_errors );
                return report;
            }

            // Cache location is the repository root path, then the product's data root name, then
            // the profile.
            string eventCachePath = Path.Combine( Path.Combine( _repPath, ProductInfo.GetProductInfo( ).DataRootName ), _task.Profile );

            // Rules are copied once with the special filters disabled. Each server then gets its
            // own clones, so changes RuleFilterBuilder makes for one server do not reach the next.
            List<Rule> rules = GetIncludedRulecopyList( _task.RuleCollection );

            EventCollectorEx collector = new EventCollectorEx( _task.FullRepositoryPath, eventCachePath, _tableImpersonationToken,
                   _impersonationToken, 100 );

            for (int i = 0; i < _sub_repos.Count; i++)
            {
                using (ImpersonationContext logsContext = new ImpersonationContext(_impersonationToken))
                {
                    // Log bookkeeping for the server is loaded under the impersonation token
                    // before its filters are built.
                    _logs_info_manager.Load(_sub_repos[i]);
                }
                List<Rule> rules_copy = rules.Select( r => ( Rule ) r.Clone( ) ).ToList( );

                RuleFilterBuilder worker = new RuleFilterBuilder( rules_copy, _sub_repos[i], i, _task.UseAgents, _task.Profile, _logs_info_manager, _early_errors, _tableImpersonationToken );
                Filters filt;

                try
                {
                    filt = worker.BuildFilters();
                    // AddServer is called under locker; a null filter set means the server is not
                    // collected.
                    lock ( locker )
                    {
                        if ( filt != null )
                            collector.AddServer( _sub_repos[i], _task.UseAgents, filt );
                    }
                }
                catch ( Exception ex )
                {
                    Tracer.TraceError( 0, EncodedStringTable.GetString( -1020365577 ) + ex.ToString( ) );
                }
            }
            report = collector.Collect();
            // Early errors, including any RuleFilterBuilder added, follow the collected reports.
            report.AddRange(_early_errors);
        }

        catch ( Exception e )
        {
            _healhDataProvider.AppendRecord( EventsHelper.GetCommonErrorWithoutTargetEvent( string.Format( ResourceStrings.GetString46( ), e.Message ) ) );
            Tracer.TraceError( 0, string.Format( ResourceStrings.GetString46( ), e.Message ) );
        }

        Tracer.TraceInfo( 0, EncodedStringTable.GetString( -1020365605 ) );
        return report;
    }
    #endregion

    #region ManageEarlyReportReports
    /// <summary>
    /// Turns failed and warned reports into health records. A failed report with a real server and
    /// log name gives a log-level error plus a server error; with the marker server it gives an
    /// untargeted error instead. A failed report's warning is never logged. Reports with code 0 and
    /// warning text follow the same pattern with warning records.
    /// </summary>
    private void ManageIncomingReports(IEnumerable<CollectReportEx> incomingReports)
    {
        foreach ( CollectReportEx report in incomingReports )
        {
            #region Logging unexpected errors to HealthCheck
            bool isReportFailed = report.m_iErrorCode != 0;
            
            if ( isReportFailed )
            {
                // The compared value is the same encoded marker string CollectLogs and
                // CreateCollectReportEx put into synthetic reports.
                bool logAndServerNameChecking = report.m_strServer != EncodedStringTable.GetString( -1020378180 ) 
                    && report.m_strEventLog != EncodedStringTable.GetString( -1020378180 );

                if ( logAndServerNameChecking )
                    _healhDataProvider.AppendRecord( EventsHelper.GetCommonErrorEvent( string.Format( ResourceStrings.GetString38( ), report.m_strEventLog,report.m_strErrorText ), report.m_strServer ) );

                _healhDataProvider.AppendRecord( ( report.m_strServer != EncodedStringTable.GetString( -1020378180 ) )
                        ? EventsHelper.GetCommonErrorEvent( report.m_strErrorText, report.m_strServer )
                        : EventsHelper.GetCommonErrorWithoutTargetEvent( report.m_strErrorText ) );
                continue;
            }
            #endregion
            bool isValidWarningExist = !string.IsNullOrEmpty( report.m_strWarning );
            if ( isValidWarningExist )
            {
                bool logAndServerNameWarnChecking = report.m_strServer != EncodedStringTable.GetString( -1020378180 ) &&
                                                    report.m_strEventLog != EncodedStringTable.GetString( -1020378180 );
                if ( logAndServerNameWarnChecking )
                    _healhDataProvider.AppendRecord( EventsHelper.GetCommonWarningEvent( string.Format( ResourceStrings.GetString38( ), report.m_strEventLog, report.m_strWarning ),report.m_strServer ) );
                
                _healhDataProvider.AppendRecord( (report.m_strServer != EncodedStringTable.GetString( -1020378180 ))
                    ? EventsHelper.GetCommonWarningEvent(report.m_strWarning, report.m_strServer)
                    : EventsHelper.GetCommonWarningWithoutTargetEvent(report.m_strWarning));
            }
        }
    }
    #endregion

    #region ManageOldEvents
    /// <summary>
    /// Creates the repository if absent, then for every matching top-level server folder removes
    /// events older than the threshold. It also drops bookkeeping entries for logs that no longer
    /// remain. A failing folder adds a health warning, and the other folders are still processed.
    /// </summary>
    private void ManageOldEvents( DateTime threshold )
    {
        bool repositoryNotExists = !Directory.Exists( _task.FullRepositoryPath );
        if ( repositoryNotExists )
            Directory.CreateDirectory( _task.FullRepositoryPath );

        string[] serverDirectories = Directory.GetDirectories( _task.FullRepositoryPath, EncodedStringTable.GetString( -1020378339 ), SearchOption.TopDirectoryOnly );
        foreach ( string serverDirectory in serverDirectories )
        {
            try
            {
                List<string> remainingLogs = Repository.ManageOldEvents( serverDirectory, threshold, true );
                string serverName = Path.GetFileName( serverDirectory );
                RemoveMissingLogs( serverName, remainingLogs );
            }
            catch ( Exception ex )
            {
                _healhDataProvider.AppendRecord( EventsHelper.GetCommonWarningWithoutTargetEvent( string.Format( ResourceStrings.GetString41( ), ex.Message ) ) );
                Tracer.TraceError( 0, string.Format( ResourceStrings.GetString41( ), ex.Message ) );
            }
        }
    }
    #endregion

    #region RemoveMissingLogs
    /// <summary>
    /// Removes bookkeeping keys for the server that are absent from remainingLogs; with keys k1, k2
    /// and k3 and remaining k1 and k3, only k2 is removed. ToList materialises the keys first, so
    /// the dictionary is not changed while it is being enumerated.
    /// </summary>
    private void RemoveMissingLogs( string serverName, IEnumerable<string> remainingLogs )
    {
        IEnumerable<Pair2<KeyValuePair<string, LogsInfoManager.Pair>, bool>> logPairs = _logs_info_manager.GetInfo( serverName ).Logs
            .Select( log => new Pair2<KeyValuePair<string, LogsInfoManager.Pair>, bool>( log, remainingLogs.All( key => log.Key != key ) ) );
        List<string> missingKeys = logPairs.Where( x => x.GetSecond( ) ).Select( x => x.GetFirst( ).Key ).ToList( );
        foreach ( string key in missingKeys )
        {
            Tracer.TraceInfo( 0, string.Format( EncodedStringTable.GetString( -1020365653 ), _logs_info_manager.GetInfo( serverName ).Logs[key].LogName, key ) );
            _logs_info_manager.GetInfo( serverName ).Logs.Remove( key );
        }
    }
    #endregion

    #region RemoveOldEvents
    private void RemoveOldEvents( )
    {
        // Long archiving on the full version keeps LongArchivingPeriod months, so a period of 6
        // sets the threshold six months back; otherwise one month.
        DateTime threshold = DateTime.Now.AddMonths( _task.UseLongArchiving && ProductInfo.GetProductInfo( ).IsFullVersion ? -_task.LongArchivingPeriod : -1 );
        try
        {
            Tracer.TraceInfo( 0, EncodedStringTable.GetString( -1020365451 ) );
            ManageOldEvents( threshold );
        }
        catch ( Exception ex )
        {
            // Any pruning failure is traced, so RunReport still saves the log bookkeeping.
            Trace.TraceError( ResourceStrings.GetString27( ), ex.ToString( ) );
        }
    }
    #endregion

    #region GetIncludedRulesCopy
    /// <summary>
    /// Clones each enabled rule and disables, on the clone, the including filters for the special
    /// event log name counted by GetFilters.
    /// </summary>
    private static List<Rule> GetIncludedRulecopyList( IEnumerable<Rule> ruleCollection )
    {
        List<Rule> collection = new List<Rule>( );
        
        foreach (Rule rule in ruleCollection.Where(x => x.Enabled).Select(x => (Rule) x.Clone()))
        {
            collection.Add(rule);
            foreach (Filter filter in rule.IncludingFilters.Where(x => x.EventLog == EncodedStringTable.GetString( -1020377617 )))
            {
                filter.Enabled = false;
            }
        }
        
        return collection;
    }
    #endregion

    #region HandleSharedObjects
    /// <summary>
    /// Expands shared objects into server names, selecting those whose platform ID is 4 when
    /// internalObjects is true and those with other IDs otherwise. IP ranges give every address and
    /// computer-name sources give their name. AD containers give their computers, while plain AD
    /// sources become early errors. File sources give each trimmed line that matches one of two
    /// patterns. Sources of any other type add nothing.
    /// </summary>
    private IEnumerable<string> HandleSharedObjects( IEnumerable<DiscoverySharedObject> discoverySharedObjs, bool internalObjects )
    {
        // A null collection throws at once and is caught by CollectLogs' outer handler.
        if ( discoverySharedObjs == null ) // to avoid NullPointerException
            throw new ArgumentNullException( EncodedStringTable.GetString( -1020365460 ) );

        List<string> servers = new List<string>( );

        foreach ( DiscoverySharedObject discoverySharedObj in discoverySharedObjs.Where(x => ((x.Platform.ID == 4) == internalObjects) ) )
        {
            IPRangeSource ip_range_object = discoverySharedObj.Source as IPRangeSource;
            if ( ip_range_object != null )
            {
                long i = 0;
                foreach ( IP address in IPRangeSource.GetAllAddresses( ip_range_object ) )
                {
                    servers.Add( address.ToString( ) );
                    // Post-increment makes i zero on the first address, so the message loop is
                    // pumped at the 1st, 101st and 201st address and so on during long ranges.
                    if ( ( ( i++ ) % 100 ) == 0 )
                        Application.DoEvents( );
                }
                continue;
            }

            ComputerNameSource cs_source = discoverySharedObj.Source as ComputerNameSource;
            if ( cs_source != null )
            {
                servers.Add( cs_source.Name );

                continue;
            }

            if ( discoverySharedObj.Source is ADSource )
            {
                // AD sources are not expanded here; they become early reports with code 0, so
                // their text is handled as a warning later.
                CollectReportEx er = CreateCollectReportEx( GetNameFromPlatform( Messages.GetMessage024( ), ResourceStrings.GetString01( ) ),
                    string.Format( EncodedStringTable.GetString( -1020365487 ), discoverySharedObj.Source, Messages.GetMessage024( ) ), 0 );
                _early_errors.Add( er );

                Trace.TraceError( ResourceStrings.GetString01( ) );

                continue;
            }
            ADContainerSource ad_container = discoverySharedObj.Source as ADContainerSource;

            if ( ad_container != null )
            {
                try
                {
                    // A container query failure is recorded as an untargeted health error, and the
                    // remaining shared objects are still processed.
                    servers.AddRange( ad_container.GetComputers( ) );
                }
                catch ( Exception ex )
                {
                    Trace.TraceError( string.Format( ResourceStrings.GetString45( ), ex.Message ) );
                    _healhDataProvider.AppendRecord( EventsHelper.GetCommonErrorWithoutTargetEvent( string.Format( ResourceStrings.GetString45( ), ex.Message ) ) );
                }
                continue;
            }
            FilePathSource source = discoverySharedObj.Source as FilePathSource;

            if ( source != null )
            {

                // Built only for its warning text, which is reported when the file is missing or
                // cannot be read.
                CollectReportEx fileParsingErrorReport = CreateCollectReportEx( string.Format( ResourceStrings.GetString43( ), Path.GetFileName( source.Path ) ), source.Path, 0 );
                if ( File.Exists( source.Path ) )
                {
                    //each string line contains one computer-name or ip.

                    try
                    {
                        string[] lines = File.ReadAllLines( source.Path );
                        foreach ( string item in lines )
                        {
                            if ( Regex.IsMatch( item.Trim( ), EncodedStringTable.GetString( -1020365503 ) ) || Regex.IsMatch( item.Trim( ), EncodedStringTable.GetString( -1020365353 ) ) )
                            {
                                servers.Add( item.Trim( ) );
                            }
                            else
                            {
                                // Lines matching neither pattern are traced and skipped.
                                Trace.TraceWarning( EncodedStringTable.GetString( -1020365373 ), item );
                            }
                        }
                    }
                    catch ( Exception ex )
                    {
                        Trace.TraceError( ex.ToString( ) );

                        _healhDataProvider.AppendRecord( EventsHelper.GetCommonErrorWithoutTargetEvent( fileParsingErrorReport.m_strWarning ) );
                    }
                }
                else
                {
                    Trace.TraceError( EncodedStringTable.GetString( -1020365424 ), source.Path );
                    _healhDataProvider.AppendRecord( EventsHelper.GetCommonErrorWithoutTargetEvent( fileParsingErrorReport.m_strWarning ) );
                }
            }
        }

        return servers;
    }
    #endregion

    #region CreateCollectReportEx
    /// <summary>
    /// The first argument becomes m_strWarning and the third m_iErrorCode, with the event log set
    /// to the marker string. Callers pass 0, so these reports take the warning path in
    /// ManageIncomingReports and PackReports.
    /// </summary>
    private static CollectReportEx CreateCollectReportEx( string errorCode, string serverName, int wornCode )
    {
        CollectReportEx reportEx = new CollectReportEx();

        reportEx.m_bLastEventFound = false;
        reportEx.m_iErrorCode = wornCode;
        reportEx.m_strWarning = errorCode;
        reportEx.m_strEventLog = EncodedStringTable.GetString( -1020378180 );
        reportEx.m_strServer = serverName;
        reportEx.m_tm = DateTime.Now;

        return reportEx;
    }
    #endregion

    #region GetNameFromPlatform
	/// <summary>
	/// Returns platformName unless platformId equals one of three message values. For each match, a
	/// formatted name from one of two resource formats replaces it, and the first two matches apply
	/// only when platformName differs from the GetString12 text.
	/// </summary>
	private static string GetNameFromPlatform(string platformId, string platformName)
	{
		string name = platformName;

        bool isWindowsPlatform = platformId == Messages.GetMessage024( ) && platformName != ResourceStrings.GetString12( );
		if ( isWindowsPlatform )
			name = string.Format( ResourceStrings.GetString13( ), Messages.GetMessage024( ) );
        else
        {
            bool isLightsOutPlatform = platformId == Messages.GetMessage023( ) && platformName != ResourceStrings.GetString12( );
            if(isLightsOutPlatform)
                name = string.Format( ResourceStrings.GetString13( ), Messages.GetMessage023( ) );
            else
            {
                bool isAllPlatform = platformId == Messages.GetMessage022( );
                if(isAllPlatform)
                 name = string.Format( ResourceStrings.GetString12( ), Messages.GetMessage023( ) );
            }
        }

        return name;
	}
    #endregion

    #region PackReports
    /// <summary>
    /// Normalises each report, applies the omission list, imports the event files of error-free
    /// reports under impersonation and records the newest first-record time per log. It builds an
    /// error entry for reports that still carry an error, a warning or an import failure. After the
    /// loop it may start the external database import module.
    /// </summary>
    private void PackReports(ref List<CollectReportEx> report, ref Dictionary<string, DateTime> lastRecTs, ref List<LastError> error_list, IImpersonationToken impersonationToken)
    {
        CollectReportEx currentReport = null;
        string omissionPath = string.Empty;
        // GetEntryAssembly can return null when not called from a managed entry point; the
        // omission list is then given an empty path.
        Assembly entryAssembly = Assembly.GetEntryAssembly();
        if (entryAssembly != null)
        {
            omissionPath = Path.GetDirectoryName(entryAssembly.Location);
            omissionPath = Path.Combine(omissionPath, EncodedStringTable.GetString( -1020365199 ));
        }
        Omission omission = new Omission(omissionPath);

        foreach (CollectReportEx r in report)
        {
            currentReport = r;
            //agent error means that there are some server got errors and auditarch shouldn't delete all records of fine
            //servers becouse of that.
            bool agentErrorsExistence = false;
            string errorText = string.Empty;

            // Null texts become empty, so the Trim and EndsWith calls below cannot hit null.
            if (currentReport.m_strErrorText == null)
                currentReport.m_strErrorText = string.Empty;
            if (currentReport.m_strWarning == null)
                currentReport.m_strWarning = string.Empty;

            string collectingError = currentReport.m_strErrorText.Trim();
            string collectingWarning = currentReport.m_strWarning.Trim();

            // Evaluated before the code is reset or omissions applied, so it reflects the
            // collector's original values.
            bool errorTestedOut = !string.IsNullOrEmpty(collectingError) & currentReport.m_iErrorCode == 0 ;
            bool warningTestedOut = string.IsNullOrEmpty(collectingWarning);
            
            // A report with neither error nor warning text is treated as successful whatever code
            // it carried.
            bool checksum = string.IsNullOrEmpty(collectingError) && string.IsNullOrEmpty(collectingWarning);
            if (checksum)
                currentReport.m_iErrorCode = 0;

            // A warning or error matching the omission list is erased and the code zeroed, so that
            // report can still be imported.
            if (omission.IsOmitErrOrWarning(currentReport.m_strWarning) )
            {
                Trace.TraceInformation(EncodedStringTable.GetString( -1020365208 ));
                currentReport.m_strWarning = string.Empty;
                currentReport.m_iErrorCode = 0;
            }

            if ( omission.IsOmitErrOrWarning( currentReport.m_strErrorText ) )
            {
                Trace.TraceInformation( EncodedStringTable.GetString( -1020365251 ) );
                currentReport.m_strErrorText = string.Empty;
                currentReport.m_iErrorCode = 0;
            }

            if (currentReport.m_iErrorCode == 0)
            {
                // Only reports with an event file name are imported; the old file name from the
                // bookkeeping is used when known, otherwise the new path.
                if (!string.IsNullOrEmpty(currentReport.m_strEventFileName))
                {
                    string repPath = Path.Combine(_task.FullRepositoryPath, currentReport.m_strServer);
                    repPath = Path.Combine(repPath, currentReport.m_strEventFileName);

                    string oldFileName = Path.GetFileName(repPath);
                    oldFileName = _logs_info_manager.GetOldFileName(oldFileName, currentReport.m_strServer);
                    
                    bool isOldFileNameEmpty = string.IsNullOrEmpty(oldFileName);
                    if (isOldFileNameEmpty)
                        oldFileName = repPath;
                    EventImporter fpath = new EventImporter(_healhDataProvider, repPath, oldFileName, _task, currentReport.m_strServer, currentReport.m_osInfo);
                    try
                    {
                        using (ImpersonationContext context = new ImpersonationContext(impersonationToken))
                        {
                            fpath.ImportEvents();
                        }
                    }
                    catch (Exception e)
                    {
                        agentErrorsExistence = true;
                        errorText = e.Message;
                    }
                    // Keeps the latest first-record time per log name, even when the import
                    // failed. For example, two reports of one log with 10:00 and 11:00 keep 11:00.
                    if (!lastRecTs.ContainsKey(fpath.GetLogName()))
                    {
                        lastRecTs.Add(fpath.GetLogName(), fpath.GetFirstRecordTime());
                    }
                    else
                    {
                        if (lastRecTs[fpath.GetLogName()] < fpath.GetFirstRecordTime())
                        {
                            lastRecTs[fpath.GetLogName()] = fpath.GetFirstRecordTime();
                        }
                    }
                }
            }
            // Non-short-circuit | keeps the result unchanged here. A report enters when its code
            // is non-zero, it has a warning, or its import failed.
            bool needToProcessWarning = (currentReport.m_iErrorCode != 0 || !warningTestedOut) | agentErrorsExistence;
            if (needToProcessWarning)
            {
                LastError err = new LastError {logname = currentReport.m_strEventLog, err_code = currentReport.m_iErrorCode, server = currentReport.m_strServer };
                // An import failure on a report whose code is still zero gives it code 380 and a
                // fixed error text.
                if (agentErrorsExistence && currentReport.m_iErrorCode == 0)
                {
                    currentReport.m_iErrorCode = 380;
                    currentReport.m_strErrorText = EncodedStringTable.GetString( -1020365308 );
                }

                // Chooses the error text. Code 5 with error "x" and warning "w" uses the combined
                // format. Code 0 with error "x" and warning "w" takes the warning alone. Code 5
                // with only "x" takes the error.
                bool bothErrorAndWarning = !errorTestedOut && !warningTestedOut;
                if ( bothErrorAndWarning )
                {
                    string logCollectionFailed = EncodedStringTable.GetString( -1020365077 );
                    bool finishedCollecting = collectingError.EndsWith(EncodedStringTable.GetString( -1020365096 ));
                    if (finishedCollecting)
                        logCollectionFailed = EncodedStringTable.GetString( -1020365120 );

                    err.err_text = string.Format(logCollectionFailed, collectingError, collectingWarning);
                }
                else
                {
                    bool criticalExistance =  errorTestedOut && !warningTestedOut;
                    if (criticalExistance)
                        err.err_text = collectingWarning;
                    else if( !errorTestedOut )
                        err.err_text = collectingError;
                }
                // The import exception message is appended to both the error entry and the
                // report's own error text. The separator depends on whether the existing text ends
                // with a given suffix or is merely non-empty.
                if (agentErrorsExistence)
                {
                    if (err.err_text == null)
                        err.err_text = string.Empty;

                    if (err.err_text.EndsWith(EncodedStringTable.GetString( -1020365096 )))
                        err.err_text += EncodedStringTable.GetString( -1020365130 );
                    else if (err.err_text.Length > 0)
                        err.err_text += EncodedStringTable.GetString( -1020365122 );

                    err.err_text += errorText;

                    if (currentReport.m_strErrorText.EndsWith(EncodedStringTable.GetString( -1020365096 )))
                        currentReport.m_strErrorText += EncodedStringTable.GetString( -1020365130 );
                    else if (currentReport.m_strErrorText.Length > 0)
                        currentReport.m_strErrorText += EncodedStringTable.GetString( -1020365122 );

                    if (currentReport.m_strErrorText == null)
                        currentReport.m_strErrorText = string.Empty;

                    currentReport.m_strErrorText = currentReport.m_strErrorText + EncodedStringTable.GetString( -1020365151 ) + err.err_text;
                }
                // New entries start with a zero notification date.
                err.date_notif = 0;
                error_list.Add(err);

                // Only reports left with error text are traced, with the warning added when
                // present.
                if (currentReport.m_strErrorText.Length > 0) //minor error had occuried
                {
                    string task_error_string = string.Format(EncodedStringTable.GetString( -1020365168 ), new object[]{Convert.ToString(currentReport.m_tm), 
                                                                                                                    currentReport.m_strServer, 
                                                                                                                    currentReport.m_strEventLog, 
                                                                                                                    currentReport.m_strErrorText, 
                                                                                                                    currentReport.m_iErrorCode, 
                                                                                                                    (string.IsNullOrEmpty(currentReport.m_strWarning.Trim())
                                                                                                                    ? string.Empty :
                                                                                                                    string.Format(EncodedStringTable.GetString( -1020364933 ), currentReport.m_strWarning.Trim())) });
                    Trace.TraceError(string.Format(EncodedStringTable.GetString( -1020364945 ), task_error_string));
                }

            }
        }
        
       
        bool useNativeSqlExportModule = RegistryHelper.DatabaseImportingEnabled(IntPtr.Size == 8, _task.Profile) && ProductInfo.GetProductInfo().IsFullVersion;
        
        SQLReportingSettings sqlReportingSettings = ConfigurationHelper.GetSqlReportingSettings();
        if (useNativeSqlExportModule && sqlReportingSettings != null && sqlReportingSettings.Enabled)
        {
            // The import module is started as a separate process and not waited on, so PackReports
            // returns while it runs.
            Trace.TraceInformation(EncodedStringTable.GetString( -1020364980 ));
            //module name formation
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                
            //importing to database module start
            Process.Start(Path.Combine(path, EncodedStringTable.GetString( -1020365037 )));
        }
    }
    #endregion

    #region LoadExceptions
    /// <summary>
    /// Rebuilds the exception set from the file. A missing file leaves the set empty after a
    /// warning, so no server is excluded. Lines are trimmed, and blank lines or lines starting with
    /// a fixed prefix are ignored; the HashSet drops duplicate patterns.
    /// </summary>
    private void LoadExceptions( string wildcard_exceptions_file_name )
    {
        _wildcard_exception_patterns = new System.Collections.Generic.HashSet<string>( ); // exceptions processing
        bool userExceptionFileNotExists = !File.Exists( wildcard_exceptions_file_name );
        if ( userExceptionFileNotExists )
        {
            Trace.TraceWarning( EncodedStringTable.GetString( -1020364812 ) );
            return;
        }

        string[] userExceptions = File.ReadAllLines( wildcard_exceptions_file_name );
        string[] exceptionStrings = userExceptions
                                        .Select( x => x.Trim( ) )
                                        .Where( x => !string.IsNullOrEmpty( x ) )
                                        .Where( x => !x.StartsWith( EncodedStringTable.GetString( -1020377028 ) ) ).ToArray( );

        foreach ( string exceptionString in exceptionStrings )
        {
            _wildcard_exception_patterns.Add( exceptionString );
        }
    }
    #endregion

    #region ComputerEntry
    /// <summary>
    /// One computer-and-log row taken from a hidden session. CompareTo orders rows by generation
    /// time and puts a null row first, which the newest-first sort in Create83Attachments relies
    /// on.
    /// </summary>
    private sealed class ComputerEntry : IComparable<ComputerEntry>
    {
        public string computerDescription;
        public string computerName;
        public DateTime generatedTime;
        public LogStatusString logStatus;

        public int CompareTo( ComputerEntry other )
        {
            if ( other == null )
                return 1;
            return generatedTime.CompareTo( other.generatedTime );
        }
    }
    #endregion
}
