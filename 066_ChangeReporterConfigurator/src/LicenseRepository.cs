/*
 * Keeps licence records and licence usage counts in a configuration tree reached through
 * IConfigServer, under two separate roots: one for licence counters and one for usage. Licences
 * are stored per audited system as a GUID-named node with a LicenseInfo child whose attributes
 * hold the fields, and ReadLicense and AddLicense are the matching read and write halves, sharing
 * the INT_MAX marker and the ISO date format. Usage is read per audited system from child nodes
 * that are either a single total node or per-scope-item nodes, each holding its data in its first
 * child. The usage overloads of TryRead build on each other, the outer ones filtering and summing
 * what the inner one returns.
 */
using Ellavan.AuditCore;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using EllaVan.CommonHelper;
using EllaVan.ChangeReporterConfigurator;

sealed class LicenseRepository : ILicensesService
{
    /// <summary>
    /// Every read and write goes through this server; nothing is cached, so each call retrieves its
    /// root node again.
    /// </summary>
    readonly IConfigServer _configServer;
    
    public LicenseRepository(IConfigServer configServer)
    {
        _configServer = configServer;
    }

    /// <summary>
    /// Maps every child of the counters root to its LicenseInfo; the sequence is lazy, so nodes are
    /// read only when enumerated and a malformed attribute value throws at that point.
    /// </summary>
    public IEnumerable<LicenseInfo> ReadLicenseCounterStore()
    {
        return RetrieveRootNode()
            .ChildrenDict
            .Select(ReadLicense);
    }

    /// <summary>
    /// Looks the licence up by the GUID's default string form; when no such child exists, info
    /// stays null and the result is false.
    /// </summary>
    public bool TryRead(Guid id, out LicenseInfo info)
    {
        info = null;
        
        var node = RetrieveRootNode().CheckChildByName(id.ToString());
        if (node == null)
            return false;

        info = ReadLicense(
            node.GetChildByName(LicensesConfigStorePaths.LicenseInfoNodeName));
        return true;
    }

    /// <summary>
    /// The record is placed under the node named by info.AuditedSystem, not by info.Id.
    /// </summary>
    public void Add(LicenseInfo info)
    {
        var parentNode = ReadOrCreateAuditedSystemNode(info.AuditedSystem);
        AddLicense(parentNode, info);
        Store(parentNode);
    }

    /// <summary>
    /// Reduces the aggregated usage to its licence count; zero comes back together with false when
    /// no usage exists.
    /// </summary>
    public bool TryRead(Guid accountContainerId, IEnumerable<Guid> managedObjectIds, out int usedByContainers)
    {
        usedByContainers = 0;
        if (!TryRead(accountContainerId, managedObjectIds, out LicenseUsageInfo usage))
            return false;
        usedByContainers = usage.LicenseCount;
        return true;
    }

    /// <summary>
    /// A total entry means the count is not per scope item, so filtering by managedObjectIds is
    /// skipped; otherwise only entries whose managed object is listed are summed. Example: entries
    /// A (5 licences, 1 excluded) and B (3, 0) with managedObjectIds {A} give LicenseCount 5 and
    /// ExcludedCount 1; with no matching ids both sums are 0 and the result is still true.
    /// </summary>
    public bool TryRead(Guid accountContainerId, IEnumerable<Guid> managedObjectIds, out LicenseUsageInfo usage)
    {
        usage = null;
        if (!TryRead(accountContainerId, out IEnumerable<LicenseUsageInfo> data))
            return false;
        if (!data.Any(e => e.Type == LicenseUsageType.ByTotal))
            data = data.Where(e => managedObjectIds.Contains(e.ManagedObject));
        usage = new LicenseUsageInfo
        {
            AuditedSystem =  accountContainerId,
            LicenseCount = data.Select(e => e.LicenseCount).Sum(),
            ExcludedCount = data.Select(e => e.ExcludedCount).Sum(),
        };
        return true;
    }

    /// <summary>
    /// Hands the usage root, not the counters root, to the usage service together with the ids.
    /// </summary>
    public void UpdateLicenseUsage(IEnumerable<Guid> ids)
    {
        AccountContainerLicenseUsageService.Update(_configServer, RetrieveRootNode2(),  ids);
    }
    
    /// <summary>
    /// Returns false both when the audited system has no usage node and when every entry under it
    /// is skipped; the returned sequence is lazy, so each enumeration walks the nodes again.
    /// </summary>
    public bool TryRead(Guid auditedSystemId, out IEnumerable<LicenseUsageInfo> infoTmp)
    {
        Trace.TraceInformation("TryRead(licenseId = {0})", auditedSystemId);
        infoTmp = null;
        var node = RetrieveRootNode2().CheckChildByName(auditedSystemId.ToString());
        if (node == null)
        {
            Trace.TraceInformation("TryRead(licenseId = {0}) is empty. Return false", auditedSystemId);
            return false;
        }
        infoTmp = ReadLicenseUsages(node);
        return infoTmp.Any();
    }
    
    
    LicenseInfo ReadLicense(IACNode node)
    {
        var type = LicenseTypeConvertor.ConvertTo(node.GetAttributeString(LicensesConfigStorePaths.TypeAttribute));
        // The licence node is the audited system's LicenseInfo child; the record is keyed by its parent.
        var id = new Guid(node.GetParent().Name);
        // The last trial date attribute is optional; when it is absent the property stays null
        // instead of being parsed.
        var lastTrialDateNode = node.CheckAttribute(LicensesConfigStorePaths.LastTrialExpirationDateAttribute);
        var info = new LicenseInfo
        {
            Id = id,
            CounterName = node.GetAttributeString(LicensesConfigStorePaths.CounterNameAttribute),
            AuditedSystem = node.GetAttributeGuid(LicensesConfigStorePaths.DataSourceAttribute),
            CompanyName = node.GetAttributeString(LicensesConfigStorePaths.CompanyNameAttribute),
            Type = type,
            ExpirationDate = convertDate(node.GetAttributeString(LicensesConfigStorePaths.ExpirationDateAttribute)),
            MaintenanceExpirationDate =
                convertDate(node.GetAttributeString(LicensesConfigStorePaths.MaintenanceExpirationDateAttribute)),
            LicenseCount = convertLicensesCount(node.GetAttributeString(LicensesConfigStorePaths.LicenseCountAttribute)),
            Version = new Version(node.GetAttributeString(LicensesConfigStorePaths.VersionAttribute)),
            IssuedAt = convertDate(node.GetAttributeString(LicensesConfigStorePaths.IssuedAtAttribute)),
            LastTrialExpirationDate = lastTrialDateNode == null ? default(DateTime?) : convertDate(lastTrialDateNode.GetString()),
        };
        return info;
    }

    void AddLicense(IACNode parent, LicenseInfo info)
    {
        // The attributes set here are what ReadLicense parses back, so their formats must stay in
        // step with it.
        parent.SetType(LicensesConfigStorePaths.LicenseInfoNodeName);
        parent.SetAttribute(LicensesConfigStorePaths.CompanyNameAttribute, info.CompanyName);
        // ReadLicense requires the counter name, audited system and issue date as well.
        parent.SetAttribute(LicensesConfigStorePaths.CounterNameAttribute, info.CounterName);
        parent.SetAttribute(LicensesConfigStorePaths.DataSourceAttribute, info.AuditedSystem);
        parent.SetAttribute(LicensesConfigStorePaths.IssuedAtAttribute, convertDate(info.IssuedAt));
        parent.SetAttribute(LicensesConfigStorePaths.TypeAttribute, EllaVan.ChangeReporterConfigurator.LicenseTypeConvertor.ConvertTo(info.Type));
        parent.SetAttribute(LicensesConfigStorePaths.ExpirationDateAttribute, convertDate(info.ExpirationDate));
        parent.SetAttribute(LicensesConfigStorePaths.MaintenanceExpirationDateAttribute, convertDate(info.MaintenanceExpirationDate));
        // int.MaxValue is written as the INT_MAX marker, which convertLicensesCount turns back
        // into int.MaxValue.
        parent.SetAttribute(LicensesConfigStorePaths.LicenseCountAttribute, info.LicenseCount == int.MaxValue ? "INT_MAX" : info.LicenseCount.ToString());
        // Only major and minor are written, so 2.5.1 is stored and read back as 2.5.
        parent.SetAttribute(LicensesConfigStorePaths.VersionAttribute, info.Version.ToString(2));
    }
    
    /// <summary>
    /// Walks from the counters root to the child named by the GUID and then to its LicenseInfo
    /// child, the node the licence fields are written onto.
    /// </summary>
    IACNode ReadOrCreateAuditedSystemNode(Guid accountContainerId) => 
        RetrieveRootNode()
            .TryGetChildNode(accountContainerId.ToString())
            .TryGetChildNode(LicensesConfigStorePaths.LicenseInfoNodeName);
    
    IACNode RetrieveRootNode()
    {
        return _configServer.RetrieveByPath(LicensesConfigStorePaths.LicenseCountersNodeName);
    }

    int convertLicensesCount(string count)
    {
        // The marker is matched case-insensitively; any other non-numeric text makes int.Parse
        // throw.
        if (count.Equals("INT_MAX", StringComparison.OrdinalIgnoreCase))
            return int.MaxValue;
        return int.Parse(count);
    }

    /// <summary>
    /// Dates are written in UTC and read back in local time, so a value survives the round trip as
    /// the same instant.
    /// </summary>
    string convertDate(DateTime date)
    {
        return IsoDateTimeParser.ToString(date.ToUniversalTime());
    }

    DateTime convertDate(string str)
    {
        // INT_MAX stands for an unbounded date and maps to DateTime.MaxValue without any time-zone
        // conversion.
        if (str.Equals("INT_MAX", StringComparison.OrdinalIgnoreCase))
            return DateTime.MaxValue;

        return IsoDateTimeParser.Parse(str).ToLocalTime();
    }

    void Store(IACNode node)
    {
        try
        {
            Trace.TraceInformation("Storing license node");
            // When the audited system node's path is not on the server yet, the parent is stored
            // instead so the new GUID node and its LicenseInfo child are written together.
            var parent = node.GetParent();
            if (_configServer.RetrieveByPathIfExists(parent.Path) == null)
                node = parent;
                
            _configServer.Store(node, EnumStoreMode.esmUpdate);
        }
        catch (Hrx ex)
        {
            // Hrx errors from the server are rethrown through ConfigStoreException.
            ConfigStoreException.Throw(ex);
        }
    }

    IACNode RetrieveRootNode2()
    {
        return _configServer.RetrieveByPath(LicensesConfigStorePaths.LicenseUsageNodeName);
    }

    IEnumerable<LicenseUsageInfo> ReadLicenseUsages(IACNode node)
    {
        var filteredNodes = GetFilteredNodes(node);

        foreach (var filtered in filteredNodes)
        {
            var sourceNode = GetSelectedNode(filtered);
            // A filtered node with no child has no usage data to read, so it is skipped with a
            // trace message.
            if (sourceNode == null)
            {
                Trace.TraceInformation("Skip filtered node " + filtered.GetName());
                continue;
            }
            yield return ReadLicense(node, filtered, sourceNode);
        }
    }

    IEnumerable<IACNode> GetFilteredNodes(IACNode node)
    {
        // A child named as the total node, matched case-insensitively, takes precedence: when
        // present it is the only entry and per-scope-item children are ignored.
        var totalNode = node
            .GetChildrenDict()
            .Select(e => e.Value)
            .FirstOrDefault(IsTotalCountNode);
        if (totalNode != null)
            return new[] { totalNode };
        return node
            .GetChildrenDict()
            .Select(e => e.Value);
    }

    bool IsTotalCountNode(IACNode node)
    {
        return node.Name.Equals(
            LicensesConfigStorePaths.TotalLicenseCountNodeName, StringComparison.OrdinalIgnoreCase);
    }

    IACNode GetSelectedNode(IACNode node)
    {
        // The usage data lives in the first child of the filtered node; further children are not
        // read.
        return node
            .ChildrenDict
            .Select(e => e.Value)
            .FirstOrDefault();
    }

    LicenseUsageInfo ReadLicense(IACNode node, IACNode filteredNode, IACNode sourceNode)
    {
        var type = filteredNode.Name.Equals(
            LicensesConfigStorePaths.TotalLicenseCountNodeName, StringComparison.OrdinalIgnoreCase)
            ? LicenseUsageType.ByTotal
            : LicenseUsageType.ByScopeItem;
        // Non-total filtered nodes are named by the managed object's GUID and the usage node by
        // the audited system's GUID, so both names are parsed with new Guid; a missing exclude
        // count reads as 0.
        return new LicenseUsageInfo
        {
            Type = type,
            ManagedObject = type == LicenseUsageType.ByTotal
                ? Guid.Empty
                : new Guid(filteredNode.Name),
            AuditedSystem = new Guid(node.GetName()),
            CounterName = sourceNode.GetAttributeString(LicensesConfigStorePaths.CounterNameAttribute),
            LicenseCount = sourceNode.GetAttributeInt32(LicensesConfigStorePaths.LicenseCountAttribute),
            ExcludedCount =
                sourceNode.GetAttributeInt32(LicensesConfigStorePaths.ExcludeCountAttribute, 0),
        };
    }

    LicenseInfo ReadLicense(KeyValuePair<string, IACNode> pair) => ReadLicense(pair.Value.GetChildByName(LicensesConfigStorePaths.LicenseInfoNodeName));
}
