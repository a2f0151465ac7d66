/*
 * Turns audit configuration nodes into HostItemKey data for the service host.
 * GetManagedObjectParameters passes the root node to the shared helper of the same name. It
 * supplies the SPA collector item node type, a converter that wraps a shallow copy of each node in
 * a ManagedObjectNode2, and a lookup of each wrapper's SPA collector node. GetItems reads one
 * managed object's SPA collector and builds one key per item node.
 */
using System;
using System.Collections.Generic;

using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Core.Common.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;

using Ellavan.AuditCore;

using IManagedObjectNode = Ellavan.Spa.Core.Common.Configurations.Nodes.IManagedObjectNode;
using ManagedObjectNode2 = Ellavan.Spa.Core.Common.Configurations.Nodes.ManagedObjectNode2;
using CollectorNode2 = Ellavan.Spa.Core.Common.Configurations.Nodes.CollectorNode2;
using CollectorItemNode2 = Ellavan.Spa.Core.Common.Configurations.Nodes.CollectorItemNode2;

namespace Ellavan.Spa.Services.SpaServiceHost.Configurations
{
	public static class HostConfigurationHelper
	{
		public static IDictionary<HostItemKey, ManagedObjectParameters<IManagedObjectNode>> GetManagedObjectParameters(
			IConfigurationRootNode rootNode)
		{
			return Common.Core.Configurations.HostConfigurationHelper.GetManagedObjectParameters(
				(IConfigurationRootNode) rootNode,
				(string) SpaCollectorNode.ScopeItems.Item.NodeType,
				(Func<IACNode, IManagedObjectNode>) (mon => new ManagedObjectNode2(mon.ShallowCopy(), true)),
				(Func<IManagedObjectNode, IACNode>) (tmon => tmon.TryGetSpaCollectorNode()),
				(ConfigurationHelper) new Core.Common.Configurations.ConfigurationHelper(),
				(string[]) null);
		}

		public static HashSet<HostItemKey> GetItems(IManagedObjectNode tmon)
		{
			// A key equal to one already added, by HostItemKey equality, is stored only once.
			var key = new HashSet<HostItemKey>();

			// The collector wrapper stays open until every key has been built and is disposed when
			// the using block ends.
			using (var spaCollector = new CollectorNode2(tmon.GetSpaCollectorNode(), true))
			{
				var children = spaCollector.GetItemNodesByType(SpaCollectorNode.ScopeItems.Item.NodeType);
				// The child nodes are disposed together in finally, even if building a key throws.
				try
				{
					foreach (var node in children)
						using (var cin = new CollectorItemNode2(node, false))
						{
							var sitHostItem = new HostItemKey
								{
									ContainerId = tmon.ManagedObjectName,
									ItemValue = cin.ItemValue,
									ItemId = cin.ItemId
								};

							key.Add(sitHostItem);
						}
				}
				finally
				{
					Common.Utils.Dispose(children, false);
				}
			}

			return key;
		}
	}
}
