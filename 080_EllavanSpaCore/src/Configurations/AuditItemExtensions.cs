/*
 * Extension methods that walk, prune, query and edit a tree of audit settings rooted at a farm:
 * web apps hold sites, sites hold webs, webs hold lists, and lists hold list items. The Traverse
 * overloads recurse through these child collections and hand each node to Binder.CallAction only
 * after its children. The RemoveIf overloads likewise prune children before testing their parent,
 * so removals lower down can change what a parent test sees. RemoveEmptySharePointChilds pairs a
 * generic removal with a per-site pass over webs. Other methods strip operations through a private
 * visitor, move last-event times forward only, report audit state and merge new operations into a
 * node's per-kind operation sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Configurations
{
	public static partial class AuditItemExtensions
	{
		#region Traverse

		/// <summary>
		/// The farm node itself is never handed to the action. The action gets only its Snapshot,
		/// when present, and then each web-app subtree in turn.
		/// </summary>
		public static void Traverse<T>(this FarmAuditItem item,
			Action<T> action)
			where T : AuditItem
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			if (item.Snapshot != null)
				Binder.CallAction(item.Snapshot, action);
			item.WebApps.ForEach(x => Traverse(x, action));
		}

		/// <summary>
		/// Post-order: every site subtree under this web app is handed over before the web app
		/// itself, so an action sees a parent only after all its descendants were processed.
		/// </summary>
		public static void Traverse<T>(this WebAppAuditItem item,
			Action<T> action)
			where T : AuditItem
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));
			if (action == null)
				throw new ArgumentNullException(nameof(action));

			item.Sites.ForEach(x => Traverse(x, action));
			Binder.CallAction(item, action);
		}

		/// <summary>
		/// Same child-first order one level down: each web subtree goes first, then the site.
		/// </summary>
		public static void Traverse<T>(this SiteAuditItem item,
			Action<T> action)
			where T : AuditItem
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));
			if (action == null)
				throw new ArgumentNullException(nameof(action));

			item.Webs.ForEach(x => Traverse(x, action));
			Binder.CallAction(item, action);
		}

		/// <summary>
		/// Lists and their items are handed over before the web they belong to.
		/// </summary>
		public static void Traverse<T>(this WebAuditItem item,
			Action<T> action)
			where T : AuditItem
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));
			if (action == null)
				throw new ArgumentNullException(nameof(action));

			item.Lists.ForEach(x => Traverse(x, action));
			Binder.CallAction(item, action);
		}

		/// <summary>
		/// Each list item goes before the list that owns it.
		/// </summary>
		public static void Traverse<T>(this ListAuditItem item,
			Action<T> action)
			where T : AuditItem
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));
			if (action == null)
				throw new ArgumentNullException(nameof(action));

			item.ListItems.ForEach(x => Traverse(x, action));
			Binder.CallAction(item, action);
		}

		/// <summary>
		/// Leaf of the walk: list items have no child collection, so only the item itself is handed
		/// to Binder.CallAction.
		/// </summary>
		public static void Traverse<T>(this ListItemAuditItem item,
			Action<T> action)
			where T : AuditItem
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));
			if (action == null)
				throw new ArgumentNullException(nameof(action));

			Binder.CallAction(item, action);
		}

		#endregion Traverse
		
		#region RemoveEmpty

		public static void RemoveEmptySharePointChilds(this FarmAuditItem item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			// Webs are excluded from this pass because an empty web may still be the parent of
			// another web. RemoveEmptyWebs handles them with that check.
			RemoveChildIf<SharePointAuditItem>(item, x => !(x is WebAuditItem) && x.IsEmpty);
			// Runs after the generic pass, as a traversal with SiteAuditItem as T and
			// RemoveEmptyWebs as the action, so webs are handled site by site.
			Traverse<SiteAuditItem>(item, RemoveEmptyWebs);
		}

		public static WebAuditItem GetRootWeb(HashSet<WebAuditItem> webItems)
		{
			// Yields null when the set is empty or every web has a parent. HashSet order is
			// unspecified, so with several parentless webs it is not fixed which one comes back.
			return webItems.FirstOrDefault(x => !x.HasParentWeb());
		}

		/// <summary>
		/// Gets Webs whose ParentWebId = root argumenst.
		/// </summary>
		public static IEnumerable<WebAuditItem> GetChildWebs(Guid root, HashSet<WebAuditItem> webItems)
		{
			// Deferred: the filter runs only when the result is enumerated, so changes made to
			// webItems before then are reflected.
			return webItems.Where(x => x.ParentWebId == root);
		}

		/// <summary>
		/// Gets a value which indicates whether a Web with a given id root has a child Web.
		/// </summary>
		public static bool HasChildWebs(Guid root, HashSet<WebAuditItem> webItems)
		{
			// Any stops at the first matching web rather than scanning the whole set.
			return GetChildWebs(root, webItems).Any();
		}

		public static void RemoveEmptyWebs(SiteAuditItem item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			// Ids of every web that some other web in this site names as its parent; the set is
			// built once, before anything is removed.
			var webIds = item.Webs.Select(x => x.ParentWebId).ToHashSet();
			// Example: root R and child C (parent R) are both empty. C is removed because no web
			// names it as parent. R stays because C named it, and the set is not rebuilt, so R
			// remains until a later call.
			item.Webs.RemoveWhere(x => x.IsEmpty && !webIds.Contains(x.Id));
		}
		#endregion RemoveEmpty

		#region RemoveIf

		public static void RemoveIf<T>(this HashSet<WebAppAuditItem> items,
			Func<T, bool> predicate)
			where T : AuditItem
		{
			if (items == null)
				throw new ArgumentNullException(nameof(items));

			// Children first: each site is pruned, recursively down to list items, before the web
			// app itself is tested, so a predicate on the web app sees its already pruned
			// children.
			items.ForEach(x => x.Sites.RemoveIf(predicate));
			// Binder.CallFunction receives each web app, the predicate and false; the entry is
			// removed only when that call returns true.
			items.RemoveWhere(x => Binder.CallFunction(x, predicate, false));
		}

		public static void RemoveIf<T>(this HashSet<SiteAuditItem> items,
			Func<T, bool> predicate)
			where T : AuditItem
		{
			if (items == null)
				throw new ArgumentNullException(nameof(items));

			items.ForEach(x => x.Webs.RemoveIf(predicate));
			// Same pattern as the web-app level: webs are pruned first, then the sites themselves
			// are tested.
			items.RemoveWhere(x => Binder.CallFunction(x, predicate, false));
		}

		public static void RemoveIf<T>(this HashSet<WebAuditItem> items,
			Func<T, bool> predicate)
			where T : AuditItem
		{
			if (items == null)
				throw new ArgumentNullException(nameof(items));

			items.ForEach(x => x.Lists.RemoveIf(predicate));
			items.RemoveWhere(x => Binder.CallFunction(x, predicate, false));
		}

		public static void RemoveIf<T>(this HashSet<ListAuditItem> items,
			Func<T, bool> predicate)
			where T : AuditItem
		{
			if (items == null)
				throw new ArgumentNullException(nameof(items));

			items.ForEach(x => x.ListItems.RemoveIf(predicate));
			items.RemoveWhere(x => Binder.CallFunction(x, predicate, false));
		}

		public static void RemoveIf<T>(this HashSet<ListItemAuditItem> items,
			Func<T, bool> predicate)
			where T : AuditItem
		{
			if (items == null)
				throw new ArgumentNullException(nameof(items));

			// Leaf level: list items have no children to prune, so only the predicate test runs.
			items.RemoveWhere(x => Binder.CallFunction(x, predicate, false));
		}

		#endregion RemoveIf

		public static void RemoveOperations(this SharePointAuditItem source, HashSet<AuditOperation> operations)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			// The visitor holds the operation set, and AcceptSharePointItemVisitor on the source
			// chooses which Visit overload runs. Only the source node's own operation collections
			// are edited, not those of its children.
			var visitor = new SharePointAuditItemVisitor(operations);
			source.AcceptSharePointItemVisitor(visitor);
		}

		public static void RemoveOperations(this SharePointAuditItem source,
			HashSet<SecurityOperations> operations)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			// Clears each listed flag. Example: Security = A | B with operations {B} gives
			// Security = A, and removing a flag that is not set leaves Security unchanged.
			operations.ForEach(x => source.Security &= ~x);
		}

		public static void RemoveViewOperation(this WebAuditItem source)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			source.ResetAuditViewOperations();
		}

		#region Find

		/// <summary>
		/// The farm's items with a status that the predicate accepts (005's synchronizer).
		/// </summary>
		public static IEnumerable<MonitoredAuditItem> FindChildIf(this FarmAuditItem item, Func<MonitoredAuditItem, bool> predicate)
		{
			return FindChildIf<MonitoredAuditItem>(item, predicate);
		}

		public static IEnumerable<T> FindChildIf<T>(this FarmAuditItem item, Func<T, bool> predicate)
			where T : AuditItem
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			// Filled by the traversal, so results come back in its child-first order, and the farm
			// node itself can never be among them.
			var foundItems = new List<T>();
			Traverse<AuditItem>(item, x => Binder.CallAction<AuditItem, T>(x, child =>
			{
				if (predicate(child))
					foundItems.Add(child);
			}));
			// The list is complete when returned, so later changes to the tree do not alter it.
			return foundItems;
		}
		#endregion Find


		#region Audit

		public static bool UpdateLastSecurityEventTime(this SiteAuditItem source, DateTime time)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			// Times only move forward. Example: with 10:00 stored, 09:59 or 10:00 returns false
			// and leaves it, while 10:01 stores the new value and returns true.
			if (source.LastSecurityEventTime >= time)
				return false;
			source.LastSecurityEventTime = time;
			return true;
		}

		public static bool UpdateLastViewEventTime(this SiteAuditItem source, DateTime time)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			if (source.LastViewEventTime >= time)
				return false;
			source.LastViewEventTime = time;
			return true;
		}

		public static bool UpdateLastAuditEventTime(this SiteAuditItem source, DateTime time)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			if (source.LastAuditEventTime >= time)
				return false;
			source.LastAuditEventTime = time;
			return true;
		}

		public static bool SecurityIsAudited(this SharePointAuditItem source)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			// Needs both conditions: at least one security operation set, and a status state of
			// Started. With Security == None the state is not consulted.
			return (source.Security == SecurityOperations.None) ? false : source.Status.State == AuditItemState.Started;
		}

		public static bool ViewIsAudited(this WebAuditItem source)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			return source.AuditView.Operation;
		}

		public static bool ViewIsChildObjectsAudited(this WebAuditItem source)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			// True when any bit of AllChildsObjects is set in the filter, not only when all of
			// them are.
			return (source.AuditView.OperationFilter & WebLevelViewWebOperationFilters.AllChildsObjects) != 0;
		}

		public static bool IsAudited(this MonitoredAuditItem source)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			// Audited means started and not empty; any other state returns false without checking
			// IsEmpty.
			return (source.Status.State == AuditItemState.Started) ? !source.IsEmpty : false;
		}
		#endregion Audit


		#region Update
		public static void AddSiteOperation(this SiteAuditItem item,
			SiteAuditOperation operation,
			SiteLevelSiteOperationFilters level)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			// Builds an entry from the operation and this site-level filter, then hands it to
			// AddOrUpdate with AuditOperationHelper.AddSiteOperationLevel as the update function.
			// Each Add method below pairs a container level with an operation kind through its
			// filter enum type.
			item.SiteAuditOperations.AddOrUpdate(operation.Create<SiteAuditOperation, SiteLevelSiteOperationFilters>(level), AuditOperationHelper.AddSiteOperationLevel);
		}

		public static void AddWebOperation(this SiteAuditItem item,
			WebAuditOperation operation,
			SiteLevelWebOperationFilters level)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			item.WebAuditOperations.AddOrUpdate(operation.Create<WebAuditOperation, SiteLevelWebOperationFilters>(level), AuditOperationHelper.AddWebOperationLevel);
		}

		public static void AddListOperation(this SiteAuditItem item,
			ListAuditOperation operation,
			SiteLevelListOperationFilters level)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			item.ListAuditOperations.AddOrUpdate(operation.Create<ListAuditOperation, SiteLevelListOperationFilters>(level), AuditOperationHelper.AddListOperationLevel);
		}

		public static void AddItemOperation(this SiteAuditItem item,
			ItemAuditOperation operation,
			SiteLevelItemOperationFilters level)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			item.ItemAuditOperations.AddOrUpdate(operation.Create<ItemAuditOperation, SiteLevelItemOperationFilters>(level), AuditOperationHelper.AddItemOperationLevel);
		}

		public static void AddWebOperation(this WebAuditItem item,
			WebAuditOperation operation,
			WebLevelWebOperationFilters level)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			// Web-level filters go into the web's own WebAuditOperations; the site overload above
			// takes site-level filters instead.
			item.WebAuditOperations.AddOrUpdate(operation.Create<WebAuditOperation, WebLevelWebOperationFilters>(level), AuditOperationHelper.AddWebOperationLevel);
		}

		public static void AddListOperation(this WebAuditItem item,
			ListAuditOperation operation,
			WebLevelListOperationFilters level)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			item.ListAuditOperations.AddOrUpdate(operation.Create<ListAuditOperation, WebLevelListOperationFilters>(level), AuditOperationHelper.AddListOperationLevel);
		}

		public static void AddItemOperation(this WebAuditItem item,
			ItemAuditOperation operation,
			WebLevelItemOperationFilters level)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			item.ItemAuditOperations.AddOrUpdate(operation.Create<ItemAuditOperation, WebLevelItemOperationFilters>(level), AuditOperationHelper.AddItemOperationLevel);
		}

		public static void AddListOperation(this ListAuditItem item,
			ListAuditOperation operation,
			ListLevelListOperationFilters level)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			item.ListAuditOperations.AddOrUpdate(operation.Create<ListAuditOperation, ListLevelListOperationFilters>(level), AuditOperationHelper.AddListOperationLevel);
		}

		public static void AddItemOperation(this ListAuditItem item,
			ItemAuditOperation operation,
			ListLevelItemOperationFilters level)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			// List-level item filters are merged with AddItemOperationLevel, the same helper the
			// site and web overloads use for item operations.
			item.ItemAuditOperations.AddOrUpdate(operation.Create<ItemAuditOperation, ListLevelItemOperationFilters>(level), AuditOperationHelper.AddItemOperationLevel);
		}

		public static void AddItemOperation(this ListItemAuditItem item,
			ItemAuditOperation operation,
			ItemLevelItemOperationFilters level)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			item.ItemAuditOperations.AddOrUpdate(operation.Create<ItemAuditOperation, ItemLevelItemOperationFilters>(level), AuditOperationHelper.AddItemOperationLevel);
		}
		#endregion Update

		/// <summary>
		/// Strips operations whose native form is in the given set from a single node, without
		/// descending to children. Each level holds operation sets for its own kind and the kinds
		/// below it, so the Visit overloads clear progressively fewer collections.
		/// </summary>
		private sealed class SharePointAuditItemVisitor : ISharePointAuditItemVisitor
		{
			private readonly HashSet<AuditOperation> _operations;

			public SharePointAuditItemVisitor(HashSet<AuditOperation> operations)
			{
				_operations = operations;
			}

			public void Visit(SiteAuditItem item)
			{
				if (item == null)
					throw new ArgumentNullException(nameof(item));

				// Each entry is mapped through SpaServiceAuditOperationHelper.GetNativeOperation
				// before the lookup, so _operations is matched against native operations rather
				// than the stored values.
				item.SiteAuditOperations.RemoveWhere(x => _operations.Contains(SpaServiceAuditOperationHelper.GetNativeOperation(x.Operation)));
				item.WebAuditOperations.RemoveWhere(x => _operations.Contains(SpaServiceAuditOperationHelper.GetNativeOperation(x.Operation)));
				item.ListAuditOperations.RemoveWhere(x => _operations.Contains(SpaServiceAuditOperationHelper.GetNativeOperation(x.Operation)));
				item.ItemAuditOperations.RemoveWhere(x => _operations.Contains(SpaServiceAuditOperationHelper.GetNativeOperation(x.Operation)));
			}

			public void Visit(WebAuditItem item)
			{
				if (item == null)
					throw new ArgumentNullException(nameof(item));

				// Webs have no site operation set, so only web, list and item entries are
				// filtered.
				item.WebAuditOperations.RemoveWhere(x => _operations.Contains(SpaServiceAuditOperationHelper.GetNativeOperation(x.Operation)));
				item.ListAuditOperations.RemoveWhere(x => _operations.Contains(SpaServiceAuditOperationHelper.GetNativeOperation(x.Operation)));
				item.ItemAuditOperations.RemoveWhere(x => _operations.Contains(SpaServiceAuditOperationHelper.GetNativeOperation(x.Operation)));
			}

			public void Visit(ListAuditItem item)
			{
				if (item == null)
					throw new ArgumentNullException(nameof(item));

				item.ListAuditOperations.RemoveWhere(x => _operations.Contains(SpaServiceAuditOperationHelper.GetNativeOperation(x.Operation)));
				item.ItemAuditOperations.RemoveWhere(x => _operations.Contains(SpaServiceAuditOperationHelper.GetNativeOperation(x.Operation)));
			}

			public void Visit(ListItemAuditItem item)
			{
				if (item == null)
					throw new ArgumentNullException(nameof(item));

				// List items hold only item operations, so this is the only collection to filter.
				item.ItemAuditOperations.RemoveWhere(x => _operations.Contains(SpaServiceAuditOperationHelper.GetNativeOperation(x.Operation)));
			}
		}
	}
}
