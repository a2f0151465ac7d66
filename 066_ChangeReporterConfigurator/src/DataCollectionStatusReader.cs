/*
 * Reads data-collection status for an agent under an audited system from the
 * auditobject/data-collection-vis-tree node of the configuration server. The tree is two levels
 * deep: children of that node are named by audited-system GUID, their children are named by agent
 * GUID, and the status attributes live on the agent node. There are two ways to look up a node: by
 * a GUID pair, or by the path carried in a subscription event. Both end in GetStatus, which runs
 * the node handler and converts the node's attributes into a DataCollectionStatus. The vis-tree
 * node is fetched from the server on every call and is never cached.
 */
using Ellavan.AuditCore;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.CommonHelper;

internal sealed class DataCollectionStatusReader
{
    private readonly INodeHandler _nodeHandler;
    private readonly IConfigServer _configServer;
    /// <summary>
    /// Exact, case-sensitive text keys; a "stat" value not listed here makes GetStatus throw
    /// KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<string, DataCollectionStatus.State> _stateMap = new Dictionary<string, DataCollectionStatus.State>
    {
        {"run in progress", DataCollectionStatus.State.RunInProgress},
        {"stop in progress", DataCollectionStatus.State.StopInProgress},
        {"completed", DataCollectionStatus.State.Completed},
        {"failed", DataCollectionStatus.State.Failed},
        {"partial completed", DataCollectionStatus.State.PartialCompleted},
    };

    public DataCollectionStatusReader(INodeHandler nodeHandler, IConfigServer configServer)
    {
        _nodeHandler = nodeHandler;
        _configServer = configServer;
    }

    public bool TryGetStatus(Guid agentGroupGuid, Guid auditedSystemGuid, out DataCollectionStatus status)
    {
        Trace.TraceInformation("GetCollectionStatus for Agent Group: {0}, Audited System: {1}", agentGroupGuid,
            auditedSystemGuid);
        status = null;
        IACNode node;
        if (!TryGetNode(agentGroupGuid, auditedSystemGuid, out node))
            return false;
        status = GetStatus(node);
        return true;
    }

    private DataCollectionStatus GetStatus(IACNode node)
    {
        _nodeHandler.Handle(node);
        // Unlike time-ended, status-time is read without a default and parsed directly, so the
        // node must carry a parseable value.
        DateTime statusDateTime = IsoDateTimeParser.Parse(node.GetAttributeString("status-time")).ToLocalTime();
        var status = new DataCollectionStatus
        {
            ManagedObject = new Guid(node.GetName()),
            AuditedSystem = new Guid(node.GetParent().Name),
            Description = node.GetAttributeString("description"),
            StatusDateTime = statusDateTime,
            Status = _stateMap[node.GetAttributeString("stat")],
            LastDataCollectionTime = GetLastCollectionTime(node),
        };
        return status;
    }

    private DateTime? GetLastCollectionTime(IACNode node)
    {
        string sTimeEnded = node.GetAttributeString("time-ended", string.Empty);
        // An absent or empty time-ended gives null without attempting a parse.
        return string.IsNullOrEmpty(sTimeEnded)
            ? (DateTime?)null
            : IsoDateTimeParser.Parse(sTimeEnded).ToLocalTime();
    }

    public bool TryGetStatusFromEvent(SubscriptionEventArgs args, out DataCollectionStatus status)
    {
        status = null;
        IACNode node;
        if (!TryGetNode(args.SubscribeModification.Path, out node))
            return false;
        status = GetStatus(node);
        return true;
    }

    public void RegisterSubscriptions(IEnumerable<Guid> subscriptionGuids)
    {
        // Passes the vis-tree root node rather than an agent node, so registration is done against
        // the top of the two-level tree.
        ConfigNodeRegistrar.Register(_configServer, GetDataCollectionVisTreeGrandParentNode(), subscriptionGuids);
    }

    private bool TryGetNode(string path, out IACNode node)
    {
        // Finds the first audited-system child that holds an agent child with a case-insensitively
        // matching path, then takes that agent child; both First calls throw
        // InvalidOperationException when nothing matches instead of letting the method return
        // false.
        var grandchild = GetDataCollectionVisTreeGrandParentNode()
            .ChildrenDict
            .Select(child => child.Value)
            .First(child => child.ChildrenDict
                .Any(current => current.Value.Path.Equals(path, StringComparison.OrdinalIgnoreCase)))
            .ChildrenDict
            .Where(current => current.Value.Path.Equals(path, StringComparison.OrdinalIgnoreCase))
            .First();

        node = grandchild.Value;

        return node != null;
    }

    private bool TryGetNode(Guid agentGuid, Guid auditedSystemGuid, out IACNode node)
    {
        node = null;
        // Guid.ToString uses the lowercase hyphenated form, so a lookup succeeds only if child
        // names are stored in a form that CheckChildByName treats as equal to it.
        var auditedSystemNode = GetDataCollectionVisTreeGrandParentNode().CheckChildByName(auditedSystemGuid.ToString());
        if (auditedSystemNode == null) return false;
        node = auditedSystemNode.CheckChildByName(agentGuid.ToString());
        return node != null;
    }

    private IACNode GetDataCollectionVisTreeGrandParentNode()
    {
        return _configServer.RetrieveByPath(@"auditobject/data-collection-vis-tree");
    }
}
