/*
 * Marks activity by writing the current time, converted to UTC and formatted by IsoDateTimeParser,
 * into the LAST_ACTIVITY_TIME attribute of a configuration node, then storing that node with
 * override mode.
 */
using System;
using EllaVan.CommonHelper;
using Ellavan.AuditCore;

internal sealed class WatchdogSignal : IWatchdogSignal
{
	public WatchdogSignal(IConfigServer configurationServer)
	{
		_configurationServer = configurationServer;
		// The node is fetched once here and reused, so each SignalAlive call rewrites this same
		// object rather than a fresh copy.
		_nodeWithLastActivityTime = RetrieveNodeWithLastActivityTime();
	}

	private static readonly string LastActivityTimeNodePath = "SystemSettings/PELVEVOAssociatedProducts/IHL";

	public void SignalAlive()
	{
		RenewLastActivityTime(_nodeWithLastActivityTime, DateTime.Now);
		StoreNode();
	}

	private IACNode RetrieveNodeWithLastActivityTime()
	{
		return _configurationServer.RetrieveByPath(WatchdogSignal.LastActivityTimeNodePath);
	}

	private void RenewLastActivityTime(IACNode activityTimeNode, DateTime registrationDate)
	{
		activityTimeNode.SetAttribute(AttributeNames.LAST_ACTIVITY_TIME, IsoDateTimeParser.ToString(registrationDate.ToUniversalTime()));
	}

	private void StoreNode()
	{
		_configurationServer.Store(_nodeWithLastActivityTime, EnumStoreMode.esmOverride);
	}

	private readonly IConfigServer _configurationServer;

	private readonly IACNode _nodeWithLastActivityTime;
}
