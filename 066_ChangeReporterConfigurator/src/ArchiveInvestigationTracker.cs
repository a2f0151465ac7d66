/*
 * Reads and writes status attributes on child nodes of the archive investigation node in the
 * configuration server. The constructor caches the parent node at
 * /auditobject/archiveinvestigation and starts a SettingsChangeSubscription that stays active
 * until Dispose. TryGetInvestigation finds a child of that cached parent by name and lets the node
 * handler process it. It then maps the child's attributes into an ArchiveInvestigationStatus. The
 * setter methods write a status string and a cookie directly onto the node they are given, and
 * LoadArchiveNode can be called again to refresh the cached parent.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.CommonHelper;

internal sealed class ArchiveInvestigationTracker : IDisposable
{
    private SettingsChangeSubscription _subscription;
    private INodeHandler _nodeHandler;
    private readonly IConfigServer _configServer;
    /// <summary>
    /// Maps the raw "stat" attribute text to the enum by exact, case-sensitive key, so any other
    /// text makes the indexer in TryGetInvestigation throw KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<string, ArchiveInvestigationStatus.State> _stateMap;
    private IACNode _parentNode;

    public ArchiveInvestigationTracker(INodeHandler nodeHandler, IExpressionInvoker invoker, IACNode rootNode, IConfigServer configServer)
    {
        _nodeHandler = nodeHandler;
        _configServer = configServer;
        // Must run before any TryGetInvestigation call, because GetNode dereferences _parentNode.
        LoadArchiveNode();
        _stateMap = new Dictionary<string, ArchiveInvestigationStatus.State>
        {
            {"progress", ArchiveInvestigationStatus.State.InProgress},
            {"completed", ArchiveInvestigationStatus.State.Completed},
            {"failed", ArchiveInvestigationStatus.State.Failed},
            {"partial completed", ArchiveInvestigationStatus.State.PartialCompleted}
        };

        SetSubscription(new SettingsChangeSubscription());
        // The subscription is created and subscribed here and is released only in Dispose, so the
        // owner must dispose this tracker to end it.
        GetSubscription().Subscribe();
    }

    public SettingsChangeSubscription GetSubscription()
    {
        return _subscription;
    }

    private void SetSubscription(SettingsChangeSubscription subscription)
    {
        _subscription = subscription;
    }

    public bool TryGetInvestigation(IACNode archInvNode, out ArchiveInvestigationStatus archivingStatus)
    {
        // Assigned before the early return so the out value is never null, even when false is
        // returned.
        archivingStatus = new ArchiveInvestigationStatus();
        IACNode node = GetNode(archInvNode);
        if (node == null) return false;
        _nodeHandler.Handle(node);

        archivingStatus.Progress = node.GetAttributeInt32("progress");
        archivingStatus.ProgressMax = node.GetAttributeInt32("progress-max");
        archivingStatus.Cookie = node.GetAttributeGuid("Cookie");
        archivingStatus.Status = _stateMap[node.GetAttributeString("stat")];
        archivingStatus.ErrorDescription = node.GetAttributeString("erorr-descr", string.Empty);
        archivingStatus.Description = node.GetAttributeString("description", string.Empty);
        string sTimeStamp = node.GetAttributeString("status-time", string.Empty);
        // An absent or empty status-time yields null and no parsing happens; otherwise the ISO
        // text is parsed and converted to local time.
        archivingStatus.StatusDateTime = string.IsNullOrEmpty(sTimeStamp)? (DateTime?) null: ConvertDateTime(sTimeStamp);
        return true;
    }

    public void SetRunningStatus(IACNode node, Guid cookie)
    {
        SetStatus(node, "cancel-requested", cookie);
    }

    public void SetStoppingStatus(IACNode node, Guid cookie)
    {
        SetStatus(node, "creation-time", cookie);
    }

    public void SetRestartingStatus(IACNode node, Guid cookie)
    {
        SetStatus(node, "time-started", cookie);
    }

    private static void SetStatus(IACNode node, string status, Guid cookie)
    {
        node.SetAttribute("stat", status);
        node.SetAttribute("Cookie", cookie);
    }

    private IACNode GetNode(IACNode node)
    {
        // Matches by name only: the given node's name is looked up among the cached parent's
        // children, so any node carrying the same name resolves to the child here, and null comes
        // back when none exists.
        return _parentNode.CheckChildByName(node.GetName());
    }

    private DateTime ConvertDateTime(string dateTime)
    {
        return IsoDateTimeParser.Parse(dateTime).ToLocalTime();
    }

    public void LoadArchiveNode()
    {
        _parentNode = _configServer.RetrieveByPath(@"/auditobject/archiveinvestigation");
    }

    public void Dispose()
    {
        GetSubscription().Dispose();
    }
}
