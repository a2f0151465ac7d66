/*
 * Reads and writes per-tenant collector state kept under a daily task node in the configuration
 * server, and builds that node's path for change subscriptions. SetCollectorStatus,
 * SaveTaskSchedulerData and LoadTaskSchedulerData each resolve the task node through GetTaskNode,
 * which opens the collector status node and then its daily task child. The resolved node is handed
 * to CollectorStatusNodeWriter for the actual storage. CreateSubscription watches the same node
 * through the path from BuildNodePath.
 */
using System;
using System.Globalization;
using Ellavan.Spa.Common.Core;

static class CollectorNodes
{
    public static readonly string SharePointOnlineCollectorNodeName = Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes.SharePointOnlineCollectorDaily.Name;
    static readonly string DailyTaskNodeName = Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes.DailyTaskNode.Name;
    static readonly Common.Logging.ILog Log = Common.Logging.LogManager.GetCurrentClassLogger();

    public static Ellavan.AuditCore.IConfigServerSubscription CreateSubscription(Ellavan.AuditCore.IConfigSubscriptionsMgr mgr, string s_onlinePath,
		Ellavan.AuditCore.SubscriptionCallback_t cb, Ellavan.AuditCore.EnumNodeModifyContent content)
    {
        if (mgr == null)
        {
            throw new ArgumentNullException(nameof(mgr));
        }
        if (s_onlinePath == null)
        {
            throw new ArgumentNullException(nameof(s_onlinePath));
        }

        // The path ends at the daily task node, so only changes under one tenant's task node are
        // reported; ModificationsOnly limits notifications to modifications.
        string to_subscription = BuildNodePath(s_onlinePath);
        Log.Info("Create O365 subscription: " + to_subscription);
		return mgr.CreateSubscription(Ellavan.AuditCore.EnumSubscribeOptions.ModificationsOnly, content, to_subscription, cb);
    }

    public static string FormatAuditSystemMessage(string s_tenantName)
    {
        // The result holds the tenant name and the product's AuditSystemId; the format string has
        // no {0} placeholder, so the first argument does not appear in the output.
        return string.Format(CultureInfo.InvariantCulture, "Node/{1} | Node/$Audit1$_{2} ", ResourceStringDecoder.GetString(2078699111), s_tenantName, Ellavan.O365.Spa.Core.ProductInfo.Get().AuditSystemId);
    }

	public static void SetCollectorStatus(Ellavan.Spa.Common.Core.Configurations.Nodes.CollectorStatus status, 
		string s_tenantName, 
		Ellavan.AuditCore.IConfigServer cs, bool isOrgWide,
		bool b_skip_errors)
    {
        if (status == null)
        {
            throw new ArgumentNullException(nameof(status));
        }
        if (s_tenantName == null)
        {
            throw new ArgumentNullException(nameof(s_tenantName));
        }
        if (cs == null)
        {
            throw new ArgumentNullException(nameof(cs));
        }

        // The task node is disposed as soon as the status has been stored.
        using (var ocollectorNode = GetTaskNode(s_tenantName, cs, isOrgWide))
        {
            CollectorStatusNodeWriter.StoreStatus(cs, ocollectorNode, status, b_skip_errors);
        }
    }

    public static void SaveTaskSchedulerData(Ellavan.O365.Spa.Core.Configurations.Nodes.DefaultDataCollectionTaskSchedulerData data, string s_onlinePath, Ellavan.AuditCore.IConfigServer cs, bool isOrgWide)
    {
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }
        if (s_onlinePath == null)
        {
            throw new ArgumentNullException(nameof(s_onlinePath));
        }
        if (cs == null)
        {
            throw new ArgumentNullException(nameof(cs));
        }

        // The online path is passed where GetTaskNode expects a tenant name.
        using (Ellavan.AuditCore.IACNode onodeTask = GetTaskNode(s_onlinePath, cs, isOrgWide))
        {
            CollectorStatusNodeWriter.StoreSchedulerData(cs, onodeTask, data);
        }
    }

	public static Ellavan.O365.Spa.Core.Configurations.Nodes.DefaultDataCollectionTaskSchedulerData LoadTaskSchedulerData(string s_tenant, Ellavan.AuditCore.IConfigServer cs, bool isOrgWide)
	{
		if (s_tenant == null)
		{
			throw new ArgumentNullException(nameof(s_tenant));
		}
		if (cs == null)
		{
			throw new ArgumentNullException(nameof(cs));
		}

		Ellavan.O365.Spa.Core.Configurations.Nodes.DefaultDataCollectionTaskSchedulerData ret = null;
		using (Ellavan.AuditCore.IACNode onodeTask = GetTaskNode(s_tenant, cs, isOrgWide))
		{
			// If the scope is not org-wide and the task node is missing, the result is null. If it
			// is org-wide, LoadSchedulerData is called even when the node is null.
			if (isOrgWide || onodeTask != null)
			{
				Ellavan.O365.Spa.Core.Configurations.Nodes.DefaultDataCollectionTaskSchedulerData ret2 = CollectorStatusNodeWriter.LoadSchedulerData(cs, onodeTask);
				ret = ret2;
			}
			else
			{
				Ellavan.O365.Spa.Core.Configurations.Nodes.DefaultDataCollectionTaskSchedulerData ret1 = null;
				ret = ret1;
			}
		}
		return ret;
	}

	static Ellavan.AuditCore.IACNode GetTaskNode(string s_tenantName, Ellavan.AuditCore.IConfigServer cs, bool isOrgWide)
    {
        // The writer and the status node are disposed on return, but the child node is not; the
        // caller owns it and must dispose it.
        using (CollectorStatusNodeWriter writer = new CollectorStatusNodeWriter(cs, s_tenantName, SharePointOnlineCollectorNodeName))
        {
            using (Ellavan.AuditCore.IACNode ocollectorNode = writer.GetStatusNode(isOrgWide))
            {
				return GetTaskChildNode(ocollectorNode, isOrgWide);
            }
        }
    }

    static Ellavan.AuditCore.IACNode GetTaskChildNode(Ellavan.AuditCore.IACNode onode, bool isOrgWide)
    {
		// If the scope is not org-wide, a missing status node yields null rather than an
		// exception.
		if (!isOrgWide && onode == null)
		{
			return null;
		}
		if (isOrgWide)
		{
			// In org-wide mode the isOrgWide flag (true) is passed to GetChildByName. A null
			// status node still yields null through the null-conditional operator.
			return onode?.GetChildByName(DailyTaskNodeName, isOrgWide);
		}
		return onode?.CheckChildByName(DailyTaskNodeName);
	}

    public static bool IsDailyTaskNode(string s_nodename)
    {
        // The comparison is ordinal and case-sensitive.
        return string.Equals(s_nodename, DailyTaskNodeName);
    }

    public static bool IsExpectedNodeName(string s_nodename)
    {
        // The comparison is ordinal and case-sensitive; a null name only matches a null constant.
        return string.Equals(s_nodename, Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.StatusesRoot.TeamLeadStatus.Name);
    }

    public static string BuildNodePath(string s_tenantName)
    {
        // The path is joined with "/" and ends at the daily task node. For tenant "tenantA" it is
        // StatusesRoot/ManagedObjectsDataCollectionStatus/SpaOnlineCollectorNode/tenantA/collector/daily
        // task, using each node's Name. Slashes inside the tenant name would add extra path
        // levels.
        return
            Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.StatusesRoot.Name + @"/" +
            Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.Name + @"/" +
            Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaOnlineCollectorNode.Name + @"/" +
            s_tenantName + @"/" +
            SharePointOnlineCollectorNodeName + @"/" +
            DailyTaskNodeName;
    }
}
