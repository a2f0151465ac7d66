/*
 * Registers event processors with a trace collector and collects restore and backup history for
 * every server that the task's scope provider returns. EventTraceRegistrar loads omit files once,
 * then builds one processor for each pair of server and configured event processor. For the
 * database read-access type it builds one processor per readable database instead. Each processor
 * gets a filter, omit values, a buffer chosen by merge interval, and task identity before
 * registration. RestoreHistoryCollector keeps one history collector per server, runs their
 * collection with bounded parallelism, and saves every collector's position after a run.
 * CollectionHelper rejects null collections instead of treating them as empty.
 */
using CancellationToken = Ellavan.Spa.Common.CancellationToken;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.SQLA.Collector.Omits;
using Ellavan.SQLA.EventsLibrary.Event.Processors;
using Ellavan.SQLA.EventsLibrary.Trace;
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.Helpers;
using Ellavan.SQLA.Library.ServerSessions.Version2;
using Ellavan.SQLA.Library.SQLHistory;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Helper.CS.Configuration;
using Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Library.CollectConfig;

/// <summary>
/// Started through IStartable; all processor construction and trace registration happen in Start,
/// not in the constructor.
/// </summary>
internal sealed class EventTraceRegistrar : IStartable
{
    private readonly TaskInfo _taskInfo;
    private readonly ITraceCollector _traceCollector;
    private readonly DatabaseScopeScanner _scopeScanner;
    private readonly OmitResolver _omitResolver;
    private readonly EventFilterBuilder _filterBuilder;
    private readonly ConnectionFactory _connectionFactory;
    private readonly EventWriter _er;
    private readonly CancellationToken _cancellationToken;

    public EventTraceRegistrar(TaskInfo a_taskInfo, ITraceCollector a_traceCollector, EventWriter a_er, ConnectionFactory a_connectionFactory, 
            CancellationToken a_cancellationToken)
    {
        _er = a_er;
        _taskInfo = a_taskInfo;
        _traceCollector = a_traceCollector;
        _connectionFactory = a_connectionFactory;
        _cancellationToken = a_cancellationToken;

        _scopeScanner = new DatabaseScopeScanner(a_taskInfo.ScopeProvider);
        _omitResolver = new OmitResolver(a_taskInfo);
        // Omit files are loaded here, before the filter builder receives the resolver and before
        // any processor asks it for omit values by type.
        _omitResolver.LoadAllOmitFiles();

        _filterBuilder = new EventFilterBuilder(a_taskInfo, _omitResolver, a_er);
    }

    public void Start()
    {
        Trace.TraceInformation("Tracing...");
        var servers = _taskInfo.ScopeProvider.GetAllServers();

        foreach (var server in servers)
        {
            foreach (var eventprocessor in _taskInfo.EventProcessors)
            {
                // The cancellation check sits outside the try block, so a requested cancellation
                // leaves Start immediately rather than being logged as a per-server failure.
                _cancellationToken.ThrowIfCancellationRequested();
                // A failure for one pair of server and event processor is reported and logged, and
                // the loop moves on to the next pair. In the per-database branch, processors
                // registered before the failure stay registered.
                try
                {
                    bool isLogginEventProcessor = IsLogginEventProcessor(eventprocessor);
                    if (isLogginEventProcessor)
                    {
                        var eventFilterProcessors = CreateLogginEventProcessors(eventprocessor, server);
                        foreach (var processor in eventFilterProcessors)
                        {
                            _traceCollector.RegisterTrace(server, processor, _connectionFactory);
                        }
                    }
                    else
                    {
                        IEventProcessor processor = CreateEventProcessor(eventprocessor, server);
                        _traceCollector.RegisterTrace(server, processor, _connectionFactory);
                    }
                    
                }
                catch (Exception ex)
                {
                    TraceEventErrors.WriteTargetErrorEvent(0, server, ex, _er, server.Name);
                    // This message is logged for any exception caught here, including those raised
                    // by Enum.Parse, ToDictionary, the Guid constructor or the unsupported-type
                    // throws below.
                    Trace.TraceError(string.Format("Unable to start tracing {0} {1}: {2}", 
                        server, 
                        eventprocessor.EventType, 
                        ex));
                }
            }
        }
        // This line is reached even when every registration above failed, since those errors are
        // caught inside the loop.
        Trace.TraceInformation("Tracing supposedly started...");
    }

    private IEventProcessor CreateEventProcessor(Ellavan.SQLA.Helper.CS.Configuration.EventProcessor processor, Ellavan.SQLA.Common.ScopeProvider.IServer server)
    {
        List<int> objects;
        IEventProcessor eventProcessor;

        // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is not an
        // EventType member, which Start catches.
        var eventType = (EventType)Enum.Parse(typeof(EventType), processor.EventType);
        bool enabled = processor.Enabled;
        int mergeInterval = processor.MergeInterval;

        eventProcessor = null;

        switch (eventType)
        {
            case EventType.NtLogon:
                // The list holds the GetPriority values of scanned entries whose GetEnabled is
                // false; entries with GetEnabled true are left out.
                objects = _scopeScanner
                    .FilterAvailableDatabases(server, _connectionFactory, processor)
                    .Where(e => !e.GetEnabled())
                    .Select(e => e.GetPriority())
                    .ToList();

                eventProcessor = new NtLogonEventProcessor(objects) { Enabled = enabled };
                // Only a negative configured interval is replaced: for example, -1 becomes 60000
                // ms. The failed-logon cases below use 300000 ms (five minutes) instead.
                AlignMergeInterval(ref mergeInterval, (int)TimeSpan.FromMinutes(1).TotalMilliseconds);
                break;
            case EventType.SqlLogon:
                objects = _scopeScanner
                    .FilterAvailableDatabases(server, _connectionFactory, processor)
                    .Where(e => !e.GetEnabled())
                    .Select(e => e.GetPriority())
                    .ToList();
                eventProcessor = new SqlLogonEventProcessor(objects) { Enabled = enabled };
                AlignMergeInterval(ref mergeInterval, (int)TimeSpan.FromMinutes(1).TotalMilliseconds);
                break;
            case EventType.NtFailedLogon:
                objects = _scopeScanner
                    .FilterAvailableDatabases(server, _connectionFactory, processor)
                    .Where(e => !e.GetEnabled())
                    .Select(e => e.GetPriority())
                    .ToList();

                eventProcessor = new NtFailedLogonEventProcessor(objects) { Enabled = enabled };
                AlignMergeInterval(ref mergeInterval, (int)TimeSpan.FromMinutes(5).TotalMilliseconds);
                break;
            case EventType.SqlFailedLogon:
                objects = _scopeScanner
                    .FilterAvailableDatabases(server, _connectionFactory, processor)
                    .Where(e => !e.GetEnabled())
                    .Select(e => e.GetPriority())
                    .ToList();

                eventProcessor = new SqlFailedLogonEventProcessor(objects) { Enabled = enabled };
                AlignMergeInterval(ref mergeInterval, (int)TimeSpan.FromMinutes(5).TotalMilliseconds);
                break;
            case EventType.ReadAccessSrv:
                {
                    // When reads are disabled, the else branch builds a disabled processor with
                    // empty inputs and skips AlignMergeInterval. The configured interval then
                    // reaches the buffer choice unchanged.
                    if (_taskInfo.ReadsConfig.Enabled)
                    {
                        var readEvent = _scopeScanner.GetReadableDatabases(
                        server,
                        _connectionFactory,
                        _taskInfo.ReadsConfig);
                        objects = readEvent.Where(e => !e.GetEnabled()).Select(e => e.GetPriority()).ToList();

                        // The processor is enabled only if the configuration enables it and at
                        // least one scanned entry has GetEnabled true.
                        bool loginTracingEnabled = readEvent.Any(i => i.GetEnabled());

                        eventProcessor = new ReadAccessSrvEventProcessor(objects, _omitResolver.GetOmitValuesByType(server, eventType))
                        {
                            Enabled = enabled && loginTracingEnabled
                        };
                        AlignMergeInterval(ref mergeInterval, (int)TimeSpan.FromMinutes(1).TotalMilliseconds);
                    }
                    else
                    {
                        eventProcessor = new ReadAccessSrvEventProcessor(new List<int>(),
                                                                         new Dictionary<OmitType, List<string>>())
                                             { Enabled = false };
                    }
                }
                break;

            case EventType.Dml:
                {
                    // As with reads, a disabled processor with empty collections is still created
                    // and configured when this check is false, so registration always receives a
                    // processor.
                    if ( Ellavan.SQLA.Library.Helpers.TaskInfoHelper.IsTriggerlessEnabled(_taskInfo) )
                    {
                        var dmlEvents = _scopeScanner.GetDmlResults(server,
                                                                    _connectionFactory,
                                                                    _taskInfo.DmlConfig);

                        var databaseIds = dmlEvents.Where(e => !e.GetEnabled()).Select(e => e.GetPriority()).ToList();

                        // ToDictionary throws ArgumentException if two enabled entries share a
                        // GetPriority value; Start catches it, and no processor is registered for
                        // this pair.
                        var tablesDictionary = dmlEvents.Where(i => i.GetEnabled())
                            .ToDictionary(k => k.GetPriority(), v => v.GetObjectNames());

                        // Enabled requires at least one entry in the dictionary, meaning at least
                        // one scanned entry with GetEnabled true.
                        bool loginTracingEnabled = tablesDictionary.Any();

                        eventProcessor = new DmlEventProcessor(databaseIds, 
                                                               tablesDictionary,
                            _omitResolver.GetOmitValuesByType(server, eventType))
                        {
                            Enabled = enabled && loginTracingEnabled
                        };
                        AlignMergeInterval(ref mergeInterval, (int)TimeSpan.FromMinutes(1).TotalMilliseconds);
                    }
                    else
                    {

                        eventProcessor = new DmlEventProcessor(
                            new List<int>(),
                            new Dictionary<int, HashSet<string>>(),
                            new Dictionary<OmitType, List<string>>()) {Enabled = false};
                    }
                }
                break;

            default:
                // Any type without a case here, including values that only the per-database path
                // handles, throws; Start catches the exception and logs it.
                throw new ArgumentException(string.Format("Invalid event type {0}", eventType));
        }

        // The interval decides the buffer type: 0 ms gives a simple buffer, while 60000 ms gives a
        // one-minute merge buffer.
        TimeSpan interval = TimeSpan.FromMilliseconds(mergeInterval);
        IEventBuffer buffer = CreateBuffer(interval);
        // The Guid constructor throws FormatException if ManagedObjectGuid is not a valid GUID
        // string; Start catches it like other failures.
        eventProcessor.Configure(new Guid(_taskInfo.ManagedObjectGuid),
                                 _filterBuilder.CreateFilter(processor, server),
                                 buffer,
                                 server,
                                 _taskInfo.ManagmentObjectName,
                                 _taskInfo.ScopeProvider.GetItem(server),
                                 mergeInterval);
        Trace.TraceInformation(string.Format("Event processor created. type - {0} server - {1}, mergeInterval - {2}", eventType, server, interval));

        return eventProcessor;
    }

    /// <summary>
    /// Returns true if the event type needs one processor per database
    /// (database read access).
    /// </summary>
    /// <param name="processor"></param>
    /// <returns>True, if a processor per database is created.</returns>
    private bool IsLogginEventProcessor(Ellavan.SQLA.Helper.CS.Configuration.EventProcessor processor)
    {
        // This is an exact string comparison against the enum member name, so a differently cased
        // configuration value takes the single-processor path.
        return processor.EventType == EventType.ReadAccessDb.ToString();
    }

    /// <summary>
    /// This function is executed only in the case of 'collect logging'
    /// (only the case of database read access).
    /// </summary>
    /// <param name="processor">The 'abstract' processor to be instantiated into concrete processors</param>
    /// <param name="server">The server that's being collected</param>
    /// <returns>A list of constructed concrete processors</returns>
    private List<IEventProcessor> CreateLogginEventProcessors(Ellavan.SQLA.Helper.CS.Configuration.EventProcessor processor, 
        Ellavan.SQLA.Common.ScopeProvider.IServer server)
    {
        EventType eventType = (EventType)Enum.Parse(typeof(EventType), processor.EventType);
        IEventProcessor eventProcessor;

        var listEvents = new List<IEventProcessor>();

        bool enabled = processor.Enabled;
        int mergeInterval = processor.MergeInterval;
        // The interval is fixed here, before the loop, and shared by every buffer created for this
        // call.
        AlignMergeInterval(ref mergeInterval, (int)TimeSpan.FromMinutes(1).TotalMilliseconds);
        TimeSpan interval = TimeSpan.FromMilliseconds(mergeInterval);

        //
        // In this case, we only accept collect logging only for database read access
        //
        var readEvent = _scopeScanner.GetReadableDatabases(server, _connectionFactory, _taskInfo.ReadsConfig);
        // An empty scan result produces an empty list, so Start registers nothing for this server
        // and event type.
        foreach (var item in readEvent)
        {
            switch (eventType)
            {
                case EventType.ReadAccessDb:
                    // With reads disabled, the processor still follows the configured Enabled flag
                    // but receives no omit values.
                    if (_taskInfo.ReadsConfig.Enabled)
                    {
                        eventProcessor = new ReadAccessDbEventProcessor(
                            item.GetPriority(),
                            _omitResolver.GetOmitValuesByType(server, eventType))
                        {
                            Enabled = enabled && item.GetEnabled()
                        };
                        AlignMergeInterval(ref mergeInterval, (int)TimeSpan.FromMinutes(1).TotalMilliseconds);
                    }
                    else
                    {
                        eventProcessor = new ReadAccessDbEventProcessor(
                            item.GetPriority(),
                            new Dictionary<OmitType, List<string>>())
                        {
                            Enabled = enabled
                        };
                    }
                    break;
                default:
                    throw new ArgumentException(string.Format("Invalid event type for logging {0}", eventType));
            }
            // Each database processor gets its own buffer; buffers are never shared between
            // processors.
            IEventBuffer buffer = CreateBuffer(interval);

            eventProcessor.Configure(    new Guid(_taskInfo.ManagedObjectGuid),
                                        _filterBuilder.CreateFilter(processor, server),
                                         buffer,
                                         server,
                                         _taskInfo.ManagmentObjectName,
                                         _taskInfo.ScopeProvider.GetItem(server),
                                         mergeInterval);

            Trace.TraceInformation(string.Format("Event processor created. type {0} server {1} database {2} object id {3} interval {4}", eventType, server, item.GetTitle(), item.GetPriority(), interval));
            listEvents.Add(eventProcessor);
        }
        return listEvents;
    }


    /// <summary>
    /// Zero is kept as it is, because zero selects the unmerged buffer in CreateBuffer. For
    /// example, -5 with default 60000 becomes 60000, while 0 stays 0.
    /// </summary>
    private void AlignMergeInterval(ref int mergeInterval, int defaultInterval)
    {
        if (mergeInterval < 0)
        {
            mergeInterval = defaultInterval;
        }
    }

    private IEventBuffer CreateBuffer(TimeSpan interval)
    {
        // Only an exactly zero interval selects SimpleEventBuffer; every other value, including
        // negative ones, selects MergeEventBuffer with SqlEventEqualityComparer.
        return interval == TimeSpan.Zero 
                   ? (IEventBuffer) new SimpleEventBuffer()
                   : new MergeEventBuffer(interval, new SqlEventEqualityComparer());
    }
}

/// <summary>
/// Supplies the server list, temp folder, omit action, notifier id and change items to
/// ChangeNotifierBase, backed by one RestoreBackupCollector per server.
/// </summary>
internal sealed class RestoreHistoryCollector : ChangeNotifierBase
{
    private readonly Dictionary<Ellavan.SQLA.Common.ScopeProvider.IServer, RestoreBackupCollector> _restoreBackupCollectors 
        = new Dictionary<Ellavan.SQLA.Common.ScopeProvider.IServer, RestoreBackupCollector>();

    public RestoreHistoryCollector(TaskInfo taskInfo, IHealthProvider healthProvider, AuditNodeBuffer auditNodeBuffer, ConnectionFactory connFactory, INodePatcher nodePatcher, IEnumerable<OmitElement> omits, CancellationToken token)
        : base(taskInfo, healthProvider, auditNodeBuffer, connFactory, nodePatcher, omits, token)
    {
        var servers = taskInfo.ScopeProvider.GetAllServers();
        var collectInfoProvider = new HistoryCollectInfoProvider(taskInfo);
        foreach (var server in servers)
        {
            // Dictionary.Add throws if the scope provider returns two servers that compare equal,
            // which would stop construction. All collectors share one HistoryCollectInfoProvider
            // and the base class's Events.
            _restoreBackupCollectors.Add(server, new RestoreBackupCollector(server, taskInfo, collectInfoProvider, Events, connFactory, token));
        }
    }

    protected override IEnumerable<Ellavan.SQLA.Common.ScopeProvider.IServer> GetServers()
    {
        return _restoreBackupCollectors.Keys;
    }

    protected override string CreateTempFolderPath()
    {
        // Buffer files for this collector go into a "History" subfolder of the task's buffers
        // path.
        return Path.Combine(Task.GetBuffersPath(), "History");
    }

    protected override OmitActionType GetOmitAction()
    {
        return OmitActionType.Backup;
    }

    /// <summary>
    /// The same constant is returned by NotifierId and is public, so other code can refer to this
    /// notifier by id.
    /// </summary>
    public const string TaskId = "HistoryWatcher";

    public override string NotifierId
    {
        get { return TaskId; }
    }

    /// <summary>
    /// This method blocks until every server's HistoryCollect has completed, polling once per
    /// second.
    /// </summary>
    protected override void OnStarting()
    {
        var tasks = new HashSet<IAsyncResult>();
        var queue = new Queue<Ellavan.SQLA.Common.ScopeProvider.IServer>(_restoreBackupCollectors.Keys);
        const int MaxParallelism = 10;

        while (queue.Any() || tasks.Any())
        {
            // The loop bound is re-evaluated after each start, as tasks.Count rises and
            // queue.Count falls. With 25 servers queued and none running, the first pass starts 5
            // (i reaches 5 when min(10-5, 20) is 5). Later passes fill the remaining slots until
            // at most 10 run together.
            for (var i = 0; i < Math.Min(MaxParallelism - tasks.Count, queue.Count); i++)
            {
                var server = queue.Dequeue();
                var currentTask = new Action(_restoreBackupCollectors[server].HistoryCollect);
                // The call runs asynchronously through the delegate; the IAsyncResult is tracked
                // only to test completion.
                tasks.Add(currentTask.BeginInvoke(null, null));
            }

            System.Threading.Thread.Sleep(1000);
            // IsCompleted becomes true whether HistoryCollect returned normally or threw, so
            // either outcome frees a slot.
            tasks.RemoveWhere(t => t.IsCompleted);
        }
    }

    protected override IEnumerable<ChangeContext> GetChangeDetails(Ellavan.SQLA.Common.ScopeProvider.IServer server)
    {
        // The Select is lazy: CreateItem runs for each change only when the caller enumerates the
        // result.
        return _restoreBackupCollectors[server].GetHistoryChanges().Select(change => CreateItem(server, change));
    }

    protected override void OnAfterRunning()
    {
        // Every server's collector saves its position after a run, including servers that reported
        // no changes.
        foreach (var collector in _restoreBackupCollectors.Values)
        {
            collector.SavePosition();
        }
    }
}

/// <summary>
/// Each method returns true only for a non-empty collection and throws ArgumentNullException for
/// null.
/// </summary>
static class CollectionHelper
{
    internal static bool HasListItems<T>(List<T> aList)
    {
        if (aList == null)
            throw new ArgumentNullException();
        return aList.Count != 0;
    }

    internal static bool HasArrayItems<T>(T[] arr)
    {
        if (arr == null)
            throw new ArgumentNullException();
        return arr.Length != 0;
    }
}
