/*
 * Collects audited SQL changes from servers a derived notifier supplies, drops those matched by
 * omit rules, turns each remaining change into an activity-record node for a change processor, and
 * can queue a copy for recipient notification. Run keeps a fixed order: InitDataProcessing builds
 * the processor, OnStarting runs, DoNotifyRecipients buffers and flushes the records, DoGetChanges
 * has the processor write them to the audit archive, and OnFinished runs last. Wildcard lists read
 * from two local files and the task's omit settings decide whether a change is skipped or kept as
 * archive-only. Cancellation raised in the two processing phases propagates; other failures there
 * are logged and Run moves to its next step.
 */
using CancellationToken = Ellavan.Spa.Common.CancellationToken;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;
using Ellavan.Common.AuditCore.AuditArchive.Models;
using Ellavan.SQLA.Collector.Omits;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Common.Utils;
using Ellavan.SQLA.Helper.CS.ChangeProcessing;
using Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces;
using Ellavan.SQLA.Helper.CS.Configuration;
using Ellavan.SQLA.Library;
using Ellavan.SQLA.Library.Common;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.Helpers;
using Ellavan.SQLA.Library.ServerSessions.Version2;

/// <summary>
/// Derived notifiers supply servers, their changes, a temp folder and the omit action; this base
/// owns filtering, record building and the processing order.
/// </summary>
internal abstract class ChangeNotifierBase : INotifier
{
    #region Abstract

    protected abstract IEnumerable<IServer> GetServers();
    /// <summary>
    /// Called by Run after the processor is built and before the start time is taken.
    /// </summary>
    protected abstract void OnStarting();
    /// <summary>
    /// Called once per Run; the folder is handed to the ChangeProcessor constructor.
    /// </summary>
    protected abstract string CreateTempFolderPath();
    /// <summary>
    /// Each yielded context needs a change, server name and item info, as CreateItem sets them,
    /// because DoNotifyRecipients reads all three.
    /// </summary>
    protected abstract IEnumerable<ChangeContext> GetChangeDetails(IServer server);
    /// <summary>
    /// Key into both the include and exclude lists of the task's UI omit settings.
    /// </summary>
    protected abstract OmitActionType GetOmitAction();

    /// <summary>
    /// The constructor reads this to create the event writer, so the derived getter runs before any
    /// derived constructor body.
    /// </summary>
    public abstract string NotifierId
    {
        get;
    }

    #endregion

    #region Protected Fields

    protected readonly TaskInfo Task;

    protected readonly EventWriter Events;

    protected readonly ConnectionFactory Connections;

    protected readonly CancellationToken CancelToken;

    #endregion

    #region Private Fields

    /// <summary>
    /// Passed to every ChangeProcessor that InitDataProcessing creates.
    /// </summary>
    private INodePatcher changeProcessor_;

    /// <summary>
    /// Created at the start of each Run; DoNotifyRecipients adds records to it and DoGetChanges has
    /// it write them out.
    /// </summary>
    private IChangeProcessor nodeHostService;

    private readonly AuditNodeBuffer arNotificationInfoWriter;

    /// <summary>
    /// Wildcards matched against a change's object type; any match makes the change archive-only.
    /// </summary>
    private List<string> affectedAttributesWildcards;

    /// <summary>
    /// Used two ways: a whole entry is matched against the object path, and entries with three
    /// colon-separated parts also exclude single properties in FilterSQLChangeDetails.
    /// </summary>
    private List<string> excludeAttributesWildcards;

    /// <summary>
    /// Omit elements aimed at all managed objects or at this task's one, checked by
    /// FilterSQLChangeRetention.
    /// </summary>
    private List<OmitElement> resultOmitList;

    private readonly IList<IACNode> changes_ = new List<IACNode>();

    #endregion

    #region Constructor

    protected ChangeNotifierBase(
        TaskInfo task,
        IHealthProvider logger,
        AuditNodeBuffer arNotificationInfoWriter,
        ConnectionFactory connectionFactory,
        INodePatcher dataPatcher,
        IEnumerable<OmitElement> omitInfoList,
        CancellationToken token)
    {
        // Task and Events are assigned before InitGetChangesMethod, which reads
        // Task.ManagmentObjectName and reports failures through Events.
        Task = task;
        Events = EventWriter.GetEventWriter(
            logger, task.ManagedObjectGuid, task.ManagmentObjectName, task.ScopeProvider, NotifierId);
        CancelToken = token;
        Connections = connectionFactory;

        changeProcessor_ = dataPatcher;
        this.arNotificationInfoWriter = arNotificationInfoWriter;
        InitGetChangesMethod(omitInfoList);
    }

    #endregion

    #region Protected

    /// <summary>
    /// With NotifierId "Sql" this returns "Sql_change_processor", the id given to the
    /// ChangeProcessor.
    /// </summary>
    protected virtual string GetProcessorId()
    {
        var value = $@"{NotifierId}_change_processor";

        return value;
    }

    /// <summary>
    /// Runs only when nothing escaped OnStarting and both processing phases.
    /// </summary>
    protected virtual void OnFinished()
    {
    }

    /// <summary>
    /// Runs inside DoNotifyRecipients after the buffers flush, and is skipped if the change loop
    /// throws.
    /// </summary>
    protected virtual void OnAfterRunning()
    {
    }

    /// <summary>
    /// Pairs a change with its server's name and the scope item looked up for that server.
    /// </summary>
    protected ChangeContext CreateItem(IServer server, SQLChange change)
    {
        var value = new ChangeContext();

        value.SetServerName(server.Name);
        value.SetItemInfo(Task.ScopeProvider.GetItem(server));
        value.SetChange(change);

        return value;
    }

    #endregion

    #region INotifier

    public void Run()
    {
        Trace.TraceInformation("{0} {1} Task Starting", Log.DataCollectingProcessing, NotifierId);
        // Its own failures are logged inside, so Run goes on even without a new processor.
        InitDataProcessing();

        try
        {
            OnStarting();

            // Taken once, so every activity record built in this run carries the same start time.
            var startDateTime = DateTime.UtcNow;

            DoNotifyRecipients(startDateTime);

            // Runs after the buffers were flushed, so the records added in this run are available
            // to archive.
            DoGetChanges();

            OnFinished();
        }
        finally
        {
            Trace.TraceInformation("{0} {1} Task Stopped", Log.DataCollectingProcessing, NotifierId);
        }
    }

    #endregion

    #region DoGetChanges

    private void DoGetChanges()
    {
        try
        {
            Trace.TraceInformation("{0} {1} Task Body Processing", Log.DataCollectingProcessing, NotifierId);

            var archiveWriter = AuditArchiveWriterFactory.GetInstance();

            nodeHostService.ProcessActivityRecords(archiveWriter);

            Trace.TraceInformation("{0} {1} Task Body Processed", Log.DataCollectingProcessing, NotifierId);
        }
        catch (OperationCanceledException)
        {
            // Cancellation stops Run; any other error is only logged, so OnFinished still runs.
            throw;
        }
        catch (Exception ex)
        {
            Events.WriteErrorEvent("Processing task body failed", ex);
        }
    }

    #endregion

    #region DoNotifyRecipients

    private void DoNotifyRecipients(DateTime starDateTime)
    {
        Trace.TraceInformation("{0} {1} Begin processing changes", Log.DataCollectingProcessing, NotifierId);

        try
        {
            // The builders are created once per call and reused for every change; the per-change
            // values are assigned before each Create.
            var nodeFactory = new NodeFactory();
            var attributesBuilder = new ActivityRecordNodeExcludeAttributesBuilder();
            var activityRecordNodeBuilder = new ActivityRecordNodeBuilder(nodeFactory)
            {
                ProductId = 5,
                AttributesBuilder = attributesBuilder
            };

            foreach (var server in GetServers())
            {
                foreach (var dataInfo in GetChangeDetails(server))
                {
                    var sqlChange = dataInfo.GetChange();

                    // A change dropped by the UI omit or retention rules produces no record and no
                    // notification.
                    var filtered = FilterSQLChangeOmits(sqlChange, dataInfo.GetServerName());

                    if (filtered)
                    {
                        continue;
                    }

                    // Archive-only when the object type matches an affected wildcard or the
                    // unescaped path matches a whole exclude entry; FilterSQLChangeDetails may
                    // still raise this to true but never lowers it.
                    var isArOnlyNotificate = FilterSQLChangeOmitAffectedAttrs(sqlChange)
                                             || FilterSQLChangeOmitExcludeAttr(sqlChange.strObjectPath);

                    ArrayList relevantDetails;
                    ArrayList omittedDetails;
                    ArrayList filteredDetails;
                    FilterSQLChangeDetails(sqlChange, out relevantDetails, out omittedDetails, out filteredDetails,
                        ref isArOnlyNotificate);

                    // GetDetail builds recordDetails from the kept and omitted details; its three
                    // lists feed the attribute builder below.
                    var activityRecord = ARHelpers.GetActivityRecord(
                        sqlChange, dataInfo.GetServerName(), starDateTime,
                        ARHelpers.GetDetail(relevantDetails, omittedDetails, out var recordDetails, sqlChange,
                            dataInfo.GetItemInfo()),
                        new Guid(Task.ManagedObjectGuid), Task.ManagmentObjectName, dataInfo.GetItemInfo());

                    attributesBuilder.IsArchiveOnlyPropertyChanges =
                        recordDetails.Changes.Cast<IReadOnlyPropertyChange>();
                    attributesBuilder.IsArchiveOnlyPropertyMultipleChanges =
                        recordDetails.MultipleChanges.Cast<IReadOnlyPropertyMultipleChange>();
                    attributesBuilder.IsArchiveOnlyPropertyValues =
                        recordDetails.Properties.Cast<IReadOnlyPropertyValue>();

                    if (isArOnlyNotificate)
                    {
                        attributesBuilder.IsArchiveOnlyRecords = new[] {activityRecord};
                    }

                    activityRecordNodeBuilder.ActivityRecord = activityRecord;
                    activityRecordNodeBuilder.NodeTime = activityRecord.Time;

                    var change = activityRecordNodeBuilder.Create();
                    // Every surviving record reaches the processor; only the notification copy
                    // depends on the archive-only flag.
                    nodeHostService.AddActivityRecord(change);

                    // Only records that are not archive-only, on tasks with recipients, are queued
                    // as a deep clone for notification.
                    if (isArOnlyNotificate == false && Task.HasRecipients)
                    {
                        arNotificationInfoWriter.AddNode(change.CloneNode(true));
                    }
                }
            }

            // Reached only when the whole loop completed; an exception on one change skips the
            // remaining servers, the flush and OnAfterRunning.
            nodeHostService.FlushBuffers();
            OnAfterRunning();
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            Trace.TraceError("{0} {1} An error ocured while sending notifications: {2}",
                Log.DataCollectingProcessing, NotifierId, ex);
            Events.WriteErrorEvent("Processing task body failed", ex);
        }

        Trace.TraceInformation("{0} {1} Changes processed", Log.DataCollectingProcessing, NotifierId);
    }

    #endregion

    #region Filter

    /// <summary>
    /// Every detail starts as relevant and filtered; three-part exclude rules move matching
    /// properties to omitted and out of filtered, while relevant keeps them all.
    /// </summary>
    private void FilterSQLChangeDetails(
        SQLChange sqlChange,
        out ArrayList relevantDetails,
        out ArrayList omittedDetails,
        out ArrayList filteredDetails,
        ref bool isArOnlyNotificate)
    {
        relevantDetails = new ArrayList();
        omittedDetails = new ArrayList();
        filteredDetails = new ArrayList();

        foreach (SQLChangeDetail detail in sqlChange.arrDetails)
        {
            filteredDetails.Add(detail);
            relevantDetails.Add(detail);
        }

        var unescapePath = AD_Utils.UnescapeString(sqlChange.strObjectPath);
        foreach (var entry in excludeAttributesWildcards)
        {
            try
            {
                // Entry "S1:Db*:Col*" gives path pattern "S1\Db*" and property pattern "Col*";
                // entries without exactly three parts are skipped here.
                var elems = entry.Split(':');
                if (elems.Length != 3)
                {
                    continue;
                }

                var serverPathPattern = $@"{elems[0]}\{elems[1]}";
                if (!AD_Utils.IsInWildcards(unescapePath, serverPathPattern))
                {
                    continue;
                }

                foreach (SQLChangeDetail prop in sqlChange.arrDetails)
                {
                    if (!AD_Utils.IsInWildcards(prop.strPropName, elems[2]))
                    {
                        continue;
                    }

                    omittedDetails.Add(prop);
                    filteredDetails.Remove(prop);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("{0} {1} An error ocured while processing excluding rule '{2}': {3}",
                    Log.DataCollectingProcessing, NotifierId, 0, ex);
            }
        }

        // With three details and all three omitted the change becomes archive-only; a change with
        // no details never does, since both counts are zero.
        var allDetailsMatched = omittedDetails.Count == relevantDetails.Count &&
                                omittedDetails.Count != 0;
        if (allDetailsMatched)
        {
            isArOnlyNotificate = true;
        }
    }

    private void InitGetChangesMethod(IEnumerable<OmitElement> list)
    {
        try
        {
            // Created first so the filter methods see empty lists when a file is missing.
            affectedAttributesWildcards = new List<string>();
            excludeAttributesWildcards = new List<string>();

            var affectedAttributesFilePath =
                Funcs.GetLocalFilePath(LocalizedMessages.GetMessageOne());
            if (File.Exists(affectedAttributesFilePath))
            {
                var fileStream = new StreamReader(affectedAttributesFilePath, Encoding.Default);
                do
                {
                    var line = fileStream.ReadLine();

                    // The "#" test runs before trimming, so "  #x" is kept as "#x"; the null
                    // returned for an empty file is skipped too.
                    if (!string.IsNullOrEmpty(line) && !line.StartsWith("#"))
                    {
                        affectedAttributesWildcards.Add(line.Trim());
                    }
                } while (!fileStream.EndOfStream);

                fileStream.Close();
            }

            var excludeAttributesFilePath =
                Funcs.GetLocalFilePath(LocalizedMessages.GetMessageTwo());

            if (File.Exists(excludeAttributesFilePath))
            {
                var fileStream = new StreamReader(excludeAttributesFilePath, Encoding.Default);
                do
                {
                    var line = fileStream.ReadLine();

                    if (!string.IsNullOrEmpty(line) && !line.StartsWith("#"))
                    {
                        excludeAttributesWildcards.Add(line.Trim());
                    }
                } while (!fileStream.EndOfStream);

                fileStream.Close();
            }

            var comparer = StringComparer.InvariantCultureIgnoreCase;

            // Keeps, case-insensitively, elements aimed at all managed objects or at this task's
            // one.
            resultOmitList = list
                .Where(parameter =>
                    comparer.Equals(parameter.MoName, MANAGING_OBJECTS.AllMOName) ||
                    comparer.Equals(parameter.MoName, Task.ManagmentObjectName))
                .ToList();
        }
        catch (Exception ex)
        {
            // Parse errors only log a warning; lists filled before the failure stay as they are.
            Trace.TraceWarning("{0} {1} An error ocured while parsing omits info: {2}",
                Log.DataCollectingProcessing, NotifierId, 0, ex);
            Events.WriteWarningEvent("Unnable to parse some NDC data.", ex);
        }
    }

    /// <summary>
    /// False when the list is empty.
    /// </summary>
    private bool FilterSQLChangeOmitAffectedAttrs(SQLChange sqlChange)
    {
        var filtered = affectedAttributesWildcards.Any(entry =>
            AD_Utils.IsInWildcards(sqlChange.strObjectType, entry));

        return filtered;
    }

    /// <summary>
    /// The caller passes the change's object path, which is unescaped before matching.
    /// </summary>
    private bool FilterSQLChangeOmitExcludeAttr(string parentServerId)
    {
        var mapped = AD_Utils.UnescapeString(parentServerId);
        var filtered = excludeAttributesWildcards.Any(entry =>
            AD_Utils.IsInWildcards(mapped, entry));

        return filtered;
    }

    /// <summary>
    /// A true result from NotFilteredSQLChange drops the change outright; otherwise the retention
    /// omit list decides.
    /// </summary>
    private bool FilterSQLChangeOmits(SQLChange sqlChange, string serverName)
    {
        var filtered = !NotFilteredSQLChange(sqlChange)
            ? FilterSQLChangeRetention(sqlChange, serverName)
            : true;

        return filtered;
    }

    /// <summary>
    /// Returns true when the UI omit settings drop the change.
    /// </summary>
    private bool NotFilteredSQLChange(SQLChange sqlChange)
    {
        var notFiltered = false;
        var omitList = Task.UIOmit;

        // An include item matches when none of its three helper checks returns true; with include
        // on, a change matching no item, including when this action's list is empty, is dropped.
        if (omitList.UseInclude)
        {
            notFiltered = false;

            foreach (var item in omitList.IncludeList[GetOmitAction()])
            {
                notFiltered = true;
                notFiltered &= !OmitsHelper.FilterNullOmitValue(sqlChange.ApplicationName, item.Application);
                notFiltered &= !OmitsHelper.FilterWhoValue(sqlChange.ChangedBy, item.Who);
                notFiltered &= !OmitsHelper.FilterNullOmitValue(sqlChange.Workstation, item.Workstation);

                if (notFiltered)
                {
                    break;
                }
            }

            if (!notFiltered)
            {
                return true;
            }
        }

        // An exclude item whose three checks all return false matches the change, and that match
        // drops it.
        if (omitList.UseExclude)
        {
            foreach (var item in omitList.ExcludeList[GetOmitAction()])
            {
                var filtered = false;
                filtered |= OmitsHelper.FilterNullOmitValue(sqlChange.ApplicationName, item.Application);
                filtered |= OmitsHelper.FilterWhoValue(sqlChange.ChangedBy, item.Who);
                filtered |= OmitsHelper.FilterNullOmitValue(sqlChange.Workstation, item.Workstation);

                if (!filtered)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns true, dropping the change, at the first element none of whose five checks returns
    /// true; the context's server name is compared with the element's Server.
    /// </summary>
    private bool FilterSQLChangeRetention(SQLChange sqlChange, string managedObjectName)
    {
        foreach (var item in resultOmitList)
        {
            var filtered = false;
            filtered |= OmitsHelper.FilterNotNullOmitValue(managedObjectName, item.Server);
            filtered |= OmitsHelper.FilterNotNullOmitValue(sqlChange.strObjectType, item.Event);
            filtered |= OmitsHelper.FilterNullOmitValue(sqlChange.ApplicationName, item.ApplicationName);
            filtered |= OmitsHelper.FilterWhoValue(sqlChange.ChangedBy, item.Account);
            filtered |= OmitsHelper.FilterNullOmitValue(sqlChange.Workstation, item.Workstation);

            if (filtered)
            {
                continue;
            }

            return true;
        }

        return false;
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Any failure is logged and not rethrown, leaving nodeHostService as it was before the call.
    /// </summary>
    private void InitDataProcessing()
    {
        try
        {
            var tempPath = CreateTempFolderPath();
            var errorHandler = new StorageErrorReporter(Events);
            nodeHostService = new ChangeProcessor(tempPath, Task.ManagedObjectGuid, errorHandler, Task.MaxBatchSize,
                GetProcessorId(), changeProcessor_, CancelToken);
        }
        catch (Exception ex)
        {
            Trace.TraceError("{0} {1} Error initializing Data Processing Manager:\r\n{2}",
                Log.DataCollectingProcessing, NotifierId, ex);

            Events?.WriteErrorEvent("Error initializing Data Processing Manager.",
                ex);
        }
    }

    #endregion

    #region Nested Types

    /// <summary>
    /// Holds the server name, scope item and change for one change yielded by GetChangeDetails.
    /// </summary>
    protected sealed class ChangeContext
    {
        private string serverName;

        private IItemInfo itemInfo;

        private SQLChange change;

        public string GetServerName()
        {
            return serverName;
        }

        public void SetServerName(string value)
        {
            serverName = value;
        }

        public IItemInfo GetItemInfo()
        {
            return itemInfo;
        }

        public void SetItemInfo(IItemInfo value)
        {
            itemInfo = value;
        }

        public SQLChange GetChange()
        {
            return change;
        }

        public void SetChange(SQLChange value)
        {
            change = value;
        }
    }

    #endregion
}
