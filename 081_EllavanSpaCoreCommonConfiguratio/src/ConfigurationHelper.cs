/*
 * Reads the SharePoint-auditing collector settings from a configuration node tree into a
 * Configuration object, and writes some of them back. The public Load first reads the
 * managed-object level: the URL, the Enabled flag and the report settings. It then wraps the
 * collector node and goes down through membership, workstation, collector attributes and the scope
 * item node. Item attributes fill the scalar settings, then a CollectorItemNode2 wrapper feeds the
 * deploy, audit, retention and account loaders. Every attribute read passes the property's current
 * value as its fallback, so defaults set on the object beforehand survive where an optional
 * attribute is absent.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Core.Common.Configurations.Nodes;
using Ellavan.Spa.Core.Configurations.Interfaces;
using Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;

namespace Ellavan.Spa.Core.Common.Configurations
{
	/// <summary>
	/// Inherits helpers such as GetItemNode, IsProcessingNode, GetAttributeBoolCore,
	/// IsCollectionNode, CopyItems and GetManagedObjectName from the common base helper.
	/// </summary>
	public class ConfigurationHelper : Spa.Common.Core.Configurations.ConfigurationHelper
	{
		public ConfigurationHelper()
		{
		}

		/// <summary>
		/// itemsRequired is passed down as the "required" argument of most attribute reads, so
		/// false makes nearly every setting optional.
		/// </summary>
		public void Load(IManagedObjectNode source, Core.Configurations.Interfaces.Configuration configuration, string centralAdministrationUrl, bool itemsRequired = true)
		{
			if (source == null) throw new ArgumentNullException(nameof(source));
			if (configuration == null) throw new ArgumentNullException(nameof(configuration));

			// The URL is stored before any node is read, so the configuration carries it even if a
			// later read throws.
			configuration.CentralAdministrationUrl = centralAdministrationUrl;
			using (var node = source.GetNode())
			{
				// Enabled must be read here before the collector-level load, which only re-reads
				// Enabled while it is still true. If this flag is false, the collector check is
				// skipped and the value stays false, so either level can switch auditing off but
				// the collector cannot switch it back on.
				configuration.Enabled = node.GetAttributeBool(Spa.Common.Core.Configurations.Interfaces.Nodes.ManagedObjects.Item.Enabled, itemsRequired, configuration.Enabled);
			}

			// Report settings are filled by the base overload from the same managed-object source.
			Load(source, configuration.ReportConfiguration);

			// The wrapper is disposed when the collector-level load returns, so all collector
			// reads must happen inside this block.
			using (ICollectorNode spaNode = new CollectorNode2(source.GetSpaCollectorNode(), true))
			{
				Load(spaNode, configuration, centralAdministrationUrl, itemsRequired);
			}
		}

		private void Load(ICollectorNode node, Core.Configurations.Interfaces.Configuration config, string centralAdministrationUrl, bool itemsRequired)
		{
			if (config == null) throw new ArgumentNullException(nameof(config));
			if (node == null) throw new ArgumentNullException(nameof(node));

			// Membership is read first; if the membership node gives no value and it is optional,
			// the existing CollectGroupMemberships is kept.
			config.CollectGroupMemberships = LoadIsMembershipEnabled(node, itemsRequired, config.CollectGroupMemberships);

			LoadWorkstation(node, config, itemsRequired);

			using (var collectorNode = node.GetNode())
			{
				if (config.Enabled)
				{
					// Read as optional with the current value (true) as fallback, so a missing
					// attribute leaves auditing enabled.
					config.Enabled = collectorNode.GetAttributeBool(SpaCollectorNode.Enabled, false, config.Enabled);
				}

				// Unlike the other reads, the fallback here is the literal true rather than the
				// current property, so a missing AutoAudit attribute resets
				// AutomaticAuditConfiguration to true.
				config.AutomaticAuditConfiguration = collectorNode.GetAttributeBool(SpaCollectorNode.AutoAudit, false, true);

				// Receives the wrapper node, not collectorNode, because the item lookup goes
				// through the ICollectorNode API.
				LoadItem(node, config, centralAdministrationUrl, itemsRequired);
			}
		}

		private static void LoadWorkstation(Spa.Common.Core.Configurations.Nodes.ICollectorNode node, Core.Configurations.Interfaces.Configuration config, bool itemsRequired)
		{
			// Passes false where SaveLogon passes true; the result goes through IsProcessingNode
			// before use.
			using (var disposable = node.GetWorkstationNode(false))
			{
				// When IsProcessingNode returns false, CollectWorkstation and ResolveMacAddress
				// keep their prior values.
				if (IsProcessingNode(disposable, itemsRequired))
				{
					// The cast selects the Enabled key declared on the common Workstation node
					// type, while ResolveMacAddress is taken from the SpaCollectorNode member
					// directly.
					config.CollectWorkstation = GetAttributeBoolCore(disposable, ((Spa.Common.Core.Configurations.Interfaces.Nodes.Workstation)SpaCollectorNode.Workstation).Enabled, itemsRequired, config.CollectWorkstation);
					config.ResolveMacAddress = GetAttributeBoolCore(disposable, SpaCollectorNode.Workstation.ResolveMacAddress, itemsRequired, config.ResolveMacAddress);
				}
			}
		}

		private void LoadItem(Spa.Common.Core.Configurations.Nodes.ICollectorNode node, Core.Configurations.Interfaces.Configuration config, string centralAdministrationUrl, bool itemsRequired)
		{
			// GetItemNode looks up the scope item using centralAdministrationUrl; a null result
			// skips all item-level settings.
			using (var disposable = GetItemNode(node, centralAdministrationUrl, itemsRequired))
			{
				if (disposable != null)
				{
					LoadItem(disposable, config, itemsRequired);
				}
			}
		}

		/// <summary>
		/// The reads that pass false are optional regardless of itemsRequired and fall back to the
		/// current property value: CollectSnapshot, AuditViewAllFarm, ConfigurationTimePeriod,
		/// AsyncSetAudit and its timeout, DailyForceUpdate, MaxThreadsForSites,
		/// UpdateAuditConfigPeriod and SaveCachePeriod.
		/// </summary>
		private void LoadItem(IACNode disposable, Core.Configurations.Interfaces.Configuration config, bool itemsRequired)
		{
			config.EventServicePort = disposable.GetAttributeInt32(SpaCollectorNode.ScopeItems.Item.EventServicePort, itemsRequired, config.EventServicePort);
			config.EventsPerRequestCount = disposable.GetAttributeUInt32(SpaCollectorNode.ScopeItems.Item.EventsPerRequestCount, itemsRequired, config.EventsPerRequestCount);
			config.AuditSecurityEvents = disposable.GetAttributeBool(SpaCollectorNode.ScopeItems.Item.AuditSecurityEvents, itemsRequired, config.AuditSecurityEvents);
			config.AuditContentEvents = disposable.GetAttributeBool(SpaCollectorNode.ScopeItems.Item.AuditContentEvents, itemsRequired, config.AuditContentEvents);
			config.CollectSnapshot = disposable.GetAttributeBool(SpaCollectorNode.ScopeItems.Item.CollectSnapshot, false, config.CollectSnapshot);
			config.AuditAllFarm = disposable.GetAttributeBool(SpaCollectorNode.ScopeItems.Item.AuditAllFarm, itemsRequired, config.AuditAllFarm);
			config.AuditViewAllFarm = disposable.GetAttributeBool(SpaCollectorNode.ScopeItems.Item.AuditViewAllFarm, false, config.AuditViewAllFarm);
			config.SynchronizeTimePeriod = disposable.GetAttributeTimeSpan(SpaCollectorNode.ScopeItems.Item.SynchronizeTimePeriod, itemsRequired, config.SynchronizeTimePeriod);
			config.ConfigurationTimePeriod = disposable.GetAttributeTimeSpan(SpaCollectorNode.ScopeItems.Item.ConfigurationTimePeriod, false, config.ConfigurationTimePeriod);
			config.DelayTimePeriod = disposable.GetAttributeTimeSpan(SpaCollectorNode.ScopeItems.Item.DelayTimePeriod, itemsRequired, config.DelayTimePeriod);
			config.DefaultSiteCollectionLogRetention = disposable.GetAttributeInt32(SpaCollectorNode.ScopeItems.Item.DefaultSiteCollectionLogRetention, itemsRequired, config.DefaultSiteCollectionLogRetention);
			config.SynchronizationTaskWaitTimeout = disposable.GetAttributeTimeSpan(SpaCollectorNode.ScopeItems.Item.SynchronizationTaskWaitTimeout, itemsRequired, config.SynchronizationTaskWaitTimeout);
			config.AsyncSetAudit = disposable.GetAttributeBool(SpaCollectorNode.ScopeItems.Item.AsyncSetAudit, false, config.AsyncSetAudit);
			config.AsyncSetAuditTimeout = disposable.GetAttributeInt32(SpaCollectorNode.ScopeItems.Item.AsyncSetAuditTimeout, false, config.AsyncSetAuditTimeout);
			config.DailyForceUpdate = disposable.GetAttributeBool(SpaCollectorNode.ScopeItems.Item.DailyForceUpdate, false, config.DailyForceUpdate);
			config.MaxThreadsForSites = disposable.GetAttributeUInt32(SpaCollectorNode.ScopeItems.Item.MaxThreadsForSites, false, config.MaxThreadsForSites);
			config.UpdateAuditConfigPeriod = disposable.GetAttributeInt32(SpaCollectorNode.ScopeItems.Item.UpdateAuditConfigPeriod, false, config.UpdateAuditConfigPeriod);
			config.SaveCachePeriod = disposable.GetAttributeInt32(SpaCollectorNode.ScopeItems.Item.SaveCachePeriod, false, config.SaveCachePeriod);
			// The item wrapper is built over the same item node with false as its second argument,
			// and is disposed after the four sub-loads. The account overload takes no
			// itemsRequired.
			using (ICollectorItemNode itemNode = new CollectorItemNode2(disposable, false))
			{
				Load(itemNode, config.DeployConfiguration, itemsRequired);
				Load(itemNode, config.AuditConfiguration, itemsRequired);
				Load(itemNode, config.RetentionConfiguration, itemsRequired);
				Load(itemNode, config.Account);
			}
		}

		/// <summary>
		/// If there is no deploy node and items are optional, the method returns without changing
		/// dest.
		/// </summary>
		public void Load(ICollectorItemNode source, DeployConfiguration dest, bool itemsRequired = true)
		{
			if (dest == null) throw new ArgumentNullException(nameof(dest));
			if (source == null) throw new ArgumentNullException(nameof(source));
			using (var node = source.GetDeployNode())
			{
				if (node == null)
				{
					if (itemsRequired)
						node.Validate();
					return;
				}
				// When required, the method is read with no fallback. Otherwise a missing value
				// keeps dest.DeploymentMethod.
				dest.DeploymentMethod = itemsRequired ? GetDeploymentMethod(node) : GetDeploymentMethod(node, dest.DeploymentMethod);
				dest.TargetComputer = node.GetAttributeString(SpaCollectorNode.ScopeItems.Item.Deploy.TargetComputer, itemsRequired, dest.TargetComputer);
				dest.DeployTimeout = node.GetAttributeTimeSpan(SpaCollectorNode.ScopeItems.Item.Deploy.Timeout, itemsRequired, dest.DeployTimeout);
			}
		}

		public void Load(ICollectorItemNode source, ViewAuditConfiguration dest, bool itemsRequired = true)
		{
			if (dest == null) throw new ArgumentNullException(nameof(dest));
			if (source == null) throw new ArgumentNullException(nameof(source));

			using (var node = source.GetViewConfigurationNode())
			{
				if (node == null)
				{
					if (itemsRequired)
						node.Validate();
					return;
				}
				// Enabled and AuditChildWebSites share the same required flag and keep their
				// current values when optional and absent.
				dest.Enabled = node.GetAttributeBool(
							SpaCollectorNode.ScopeItems.Item.ViewConfiguration.Enabled, itemsRequired, dest.Enabled);
				dest.AuditChildWebSites = node.GetAttributeBool(SpaCollectorNode.ScopeItems.Item.ViewConfiguration.AuditChildWebSites, itemsRequired, dest.AuditChildWebSites);
			}
		}

		/// <summary>
		/// Used when the method attribute is required; no fallback value is supplied.
		/// </summary>
		public DeploymentMethod GetDeploymentMethod(IACNode source)
		{
			if (source == null) throw new ArgumentNullException(nameof(source));

			return source.DeserializeEnum<DeploymentMethod>(SpaCollectorNode.ScopeItems.Item.Deploy.Method);
		}

		/// <summary>
		/// Used when the attribute is optional; defaultValue is returned through DeserializeEnum
		/// when no value is read.
		/// </summary>
		public DeploymentMethod GetDeploymentMethod(IACNode source, DeploymentMethod defaultValue)
		{
			return source.DeserializeEnum(SpaCollectorNode.ScopeItems.Item.Deploy.Method, defaultValue);
		}

		public void SaveDeploymentMethod(IACNode source, DeploymentMethod method)
		{
			// Writes under the same Deploy.Method key that both GetDeploymentMethod overloads
			// read, so a saved value round-trips.
			source.SerializeEnum(SpaCollectorNode.ScopeItems.Item.Deploy.Method, method);
		}

		public void Save(IManagedObjectNode dest, Spa.Common.Core.Configurations.Interfaces.ReportConfiguration source)
		{
			if (dest == null) throw new ArgumentNullException(nameof(dest));
			if (source == null) throw new ArgumentNullException(nameof(source));

			// Only the Recipients collection is written, into the emails child node, through the
			// base Save overload.
			using (var childNode = dest.GetEmailsNode())
			{
				Save(childNode, source.Recipients);
			}
		}

		/// <summary>
		/// The view configuration is loaded even when the selected-items node is absent and
		/// optional.
		/// </summary>
		public void Load(ICollectorItemNode source, AuditConfiguration dest, bool itemsRequired = true)
		{
			if (source == null) throw new ArgumentNullException(nameof(source));
			if (dest == null) throw new ArgumentNullException(nameof(dest));

			using (var node = source.GetSelectedAuditItemsNode())
			{
				if (node != null)
				{
					// Fills dest.SelectedItems through the dictionary overload below.
					Load(node, dest.SelectedItems);
				}
				else if (itemsRequired)
				{
					node.Validate();
				}
			}

			Load(source, dest.ViewConfiguration, itemsRequired);
		}

		public void Save(IACNode dest, IDictionary<Guid, CustomAuditItem> items)
		{
			var deserializer = new CustomAuditItemSerializer();
			// IsCollectionNode is passed alongside the per-item serializer callback.
			dest.Serialize(items, deserializer.Serialize, IsCollectionNode);
		}

		/// <summary>
		/// Only the SharePointEvent retention settings are loaded.
		/// </summary>
		public void Load(ICollectorItemNode source, Core.Configurations.Interfaces.RetentionConfiguration dest, bool itemsRequired = true)
		{
			if (source == null) throw new ArgumentNullException(nameof(source));
			if (dest == null) throw new ArgumentNullException(nameof(dest));

			using (var node = source.GetSharePointEventRetentionNode())
			{
				if (node != null)
				{
					Load(node, dest.SharePointEvent, itemsRequired);
				}
				else if(itemsRequired)
				{
					node.Validate();
				}
			}
		}

		private static void Load(IACNode node, SharePointEventRetention result, bool itemsRequired)
		{
			result.Enabled = node.GetAttributeBool(SpaCollectorNode.ScopeItems.Item.Retention.SharePointEvent.Enabled, itemsRequired, result.Enabled);
			// Period is stored as a tick count. For example, one day is 864,000,000,000 ticks and
			// becomes TimeSpan.FromDays(1); when the value is absent, the current Period.Ticks is
			// the fallback, so Period is unchanged.
			result.Period = new TimeSpan(node.GetAttributeInt64(SpaCollectorNode.ScopeItems.Item.Retention.SharePointEvent.Period, itemsRequired, result.Period.Ticks));
		}

		public void Load(IACNode source, IDictionary<Guid, CustomAuditItem> items)
		{
			// DefaultAuditType is set to All on the serializer before each node is passed to
			// Deserialize.
			var deserializer = new CustomAuditItemSerializer
			{
				DefaultAuditType = SharePointAuditTypes.All
			};
			source.Deserialize(items, deserializer.Deserialize);
		}

		private static bool LoadIsMembershipEnabled(ICollectorNode node, bool itemsRequired, bool defaultValue)
		{
			using (var collectorNode = node.GetMembershipNode())
			{
				// The membership node is disposed once its Enabled flag has been read.
				return GetAttributeBoolCore(collectorNode, SpaCollectorNode.Membership.Enabled, itemsRequired, defaultValue);
			}
		}

		public void SaveLogon(ICollectorNode dest, bool value, bool resolveMacAddress)
		{
			if (dest == null) throw new ArgumentNullException(nameof(dest));

			// Passes true, where LoadWorkstation passes false.
			using (var workstation = dest.GetWorkstationNode(true))
			{
				// Uses the same two keys as LoadWorkstation, so saved values are read back by
				// Load.
				workstation.SetAttribute(((Spa.Common.Core.Configurations.Interfaces.Nodes.Workstation)SpaCollectorNode.Workstation).Enabled, value);
				workstation.SetAttribute(SpaCollectorNode.Workstation.ResolveMacAddress, resolveMacAddress);
			}
		}

		public void SaveItems(IACNode dest, HashSet<CustomAuditItem> source)
		{
			// Existing stored items are read into this dictionary first, so CopyItems works
			// against the current node contents.
			var target = new Dictionary<Guid, CustomAuditItem>();
			// The cast makes overload resolution pick the IDictionary overload.
			Load(dest, (IDictionary<Guid, CustomAuditItem>)target);
			// CopyItems receives the incoming set, the loaded items and Guid as the key selector,
			// and its result is what gets written back.
			var values = ConfigurationHelper.CopyItems(source, target, i => i.Guid);
			Save(dest, values);
		}

		public ManagedObject GetManagedObject(IManagedObjectNode node)
		{
			// DisplayName comes from GetManagedObjectName; Name is the node's raw
			// ManagedObjectName.
			var name = GetManagedObjectName(node);

			return new ManagedObject()
			{
				Name = node.ManagedObjectName,
				DisplayName = name
			};
		}
	}
}
