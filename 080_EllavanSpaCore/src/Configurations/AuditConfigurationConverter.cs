/*
 * Turns a farm audit tree of web apps, sites, webs, lists and list items into two shapes: a nested
 * AuditConfiguration built by Convert, and a flat AuditConfigurationList built by
 * GetConfigurationAsList. Both walks test sites, webs, lists and list items against the same
 * predicate, and the single-argument constructor's predicate accepts everything. In Convert, a
 * rejected node is dropped together with its whole converted subtree. GetConfigurationAsList still
 * descends into rejected nodes, so their accepted children are listed. EmptyAuditLogRetention is
 * read during Convert, so it must be set before calling it.
 */
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using SharePointInterfaces = Ellavan.SharePoint.Audit.Services.Interfaces;
using SpaInterfaces = Ellavan.Spa.Services.Interfaces;
using AuditConfiguration = Ellavan.SharePoint.Audit.Services.Interfaces.AuditConfiguration;

namespace Ellavan.Spa.Core.Configurations
{
	public class AuditConfigurationConverter
	{
		/// <summary>
		/// Chains to the main constructor with a predicate that returns true for every node, so
		/// nothing is filtered out.
		/// </summary>
		public AuditConfigurationConverter(FarmAuditItem source)
			: this(source, x => true)
		{
		}

		private FarmAuditItem _source;
		/// <summary>
		/// Retention value that counts as "not set". A site whose retention equals it gets
		/// ResetAuditLogTrimmingRetention instead of a copied value. It stays null unless assigned.
		/// </summary>
		private int? _emptyAuditLogRetention;
		/// <summary>
		/// Web apps are never passed to this filter; only the four lower levels are.
		/// </summary>
		private readonly Func<SharePointAuditItem, bool> _predicate;


		public AuditConfigurationConverter(FarmAuditItem source, Func<SharePointAuditItem, bool> predicate)
		{
			Source = source;
			_predicate = predicate;
		}

		public FarmAuditItem Source { get => _source; private set => _source = value; }

		/// <summary>
		/// Returns an empty configuration when Source is null. Otherwise it returns one site
		/// configuration per accepted site, collected across all web apps.
		/// </summary>
		public AuditConfiguration Convert()
		{
			AuditConfiguration configuration = new AuditConfiguration();

			if (Source != null)
			{
				foreach (WebAppAuditItem webApp in Source.WebApps)
				{
					foreach (SiteAuditItem site in webApp.Sites)
					{
						// The site is converted before the predicate runs, so a rejected site
						// still costs a full subtree conversion that is then discarded.
						SiteAuditConfiguration siteConfiguration = ConvertSiteItem(site, webApp.Id);

						if (_predicate.Invoke(site))
							configuration.SiteConfigurations.Add(siteConfiguration);
					}
				}
			}

			return configuration;
		}

		public int? EmptyAuditLogRetention { get => _emptyAuditLogRetention; set => _emptyAuditLogRetention = value; }

		private SiteAuditConfiguration ConvertSiteItem(SiteAuditItem item, Guid webAppId)
		{
			SiteAuditConfiguration siteConfiguration = new SiteAuditConfiguration
			{
				Id = new SiteKey(item.Id, webAppId)
			};

			// ToHashSet removes repeated operations before mapping, so two entries with the same
			// operation yield one converted operation.
			siteConfiguration.SiteOperations.AddRange(ConvertSiteOperations(item.SiteAuditOperations.Select(x => x.Operation).ToHashSet()));

			siteConfiguration.WebOperations.AddRange(ConvertWebOperations(item.WebAuditOperations.Select(x => x.Operation).ToHashSet()));

			siteConfiguration.ListOperations.AddRange(ConvertListOperations(item.ListAuditOperations.Select(x => x.Operation).ToHashSet()));

			siteConfiguration.ItemOperations.AddRange(ConvertItemOperations(item.ItemAuditOperations.Select(x => x.Operation).ToHashSet()));

			siteConfiguration.SecurityOperations = AuditOperationConverter.ConvertOperation(item.Security);

			// Lifted nullable comparison: null equals only null, and 30 equals 30. With the
			// default null, only a site whose retention compares equal to null is reset.
			if (this.EmptyAuditLogRetention == item.AuditLogTrimmingRetention)
			{
				siteConfiguration.ResetAuditLogTrimmingRetention();
			}
			else
			{
				siteConfiguration.AuditLogTrimmingRetention = item.AuditLogTrimmingRetention;
			}

			// Clearing guarantees the collection holds only the webs added below, whatever the new
			// object already contained.
			siteConfiguration.WebConfigurations.Clear();

			foreach (WebAuditItem webItem in item.Webs)
			{
				WebAuditConfiguration webConfiguration = ConvertWebItem(webItem);

				if (_predicate.Invoke(webItem))
					siteConfiguration.WebConfigurations.Add(webConfiguration);
			}

			return siteConfiguration;
		}

		private WebAuditConfiguration ConvertWebItem(WebAuditItem item)
		{
			// AuditView is copied as the raw operation value, without going through
			// AuditOperationConverter.
			WebAuditConfiguration webConfiguration = new WebAuditConfiguration()
			{
				Id = item.Id,
				AuditView = item.AuditView.Operation,
				ParentWebId = item.ParentWebId
			};

			webConfiguration.WebOperations.AddRange(ConvertWebOperations(item.WebAuditOperations.Select(x => x.Operation).ToHashSet()));

			webConfiguration.ListOperations.AddRange(ConvertListOperations(item.ListAuditOperations.Select(x => x.Operation).ToHashSet()));

			webConfiguration.ItemOperations.AddRange(ConvertItemOperations(item.ItemAuditOperations.Select(x => x.Operation).ToHashSet()));

			// Cleared for the same reason as the site's web list, so only lists accepted below
			// remain.
			webConfiguration.ListConfigurations.Clear();

			foreach (ListAuditItem listItem in item.Lists)
			{
				ListAuditConfiguration listConfiguration = ConvertListItem(listItem);

				if (_predicate.Invoke(listItem))
					webConfiguration.ListConfigurations.Add(listConfiguration);
			}

			return webConfiguration;
		}

		private ListAuditConfiguration ConvertListItem(ListAuditItem item)
		{
			ListAuditConfiguration listConfiguration = new ListAuditConfiguration
			{
				Id = item.Id
			};

			// Repeats the Id already set by the initializer, so it has no further effect.
			listConfiguration.Id = item.Id;
			listConfiguration.ListOperations.AddRange(ConvertListOperations(item.ListAuditOperations.Select(x => x.Operation).ToHashSet()));

			listConfiguration.ItemOperations.AddRange(ConvertItemOperations(item.ItemAuditOperations.Select(x => x.Operation).ToHashSet()));

			listConfiguration.ItemConfigurations.Clear();

			foreach (ListItemAuditItem itemItem in item.ListItems)
			{
				ItemAuditConfiguration itemConfiguration = ConvertItem(itemItem);

				if (_predicate.Invoke(itemItem))
					listConfiguration.ItemConfigurations.Add(itemConfiguration);
			}

			return listConfiguration;
		}

		/// <summary>
		/// Static, because list items are leaves: they carry only item operations and no children
		/// or predicate use.
		/// </summary>
		private static ItemAuditConfiguration ConvertItem(ListItemAuditItem item)
		{
			ItemAuditConfiguration itemConfiguration = new ItemAuditConfiguration
			{
				Id = item.Id
			};

			itemConfiguration.ItemOperations.AddRange(ConvertItemOperations(item.ItemAuditOperations.Select(x => x.Operation).ToHashSet()));

			return itemConfiguration;
		}

		/// <summary>
		/// This overload is the leaf level of the recursion and adds accepted list items without
		/// descending further.
		/// </summary>
		private void ConvertRecursively(ListKey parent, IEnumerable<ListItemAuditItem> items, AuditConfigurationList list)
		{
			foreach (ListItemAuditItem item in items)
			{
				ListItemKey key = new ListItemKey(item.Id, parent);

				if (_predicate.Invoke(item))
					list.ListItems.Add(key, item);
			}
		}

		private void ConvertRecursively(WebSiteKey parent, IEnumerable<ListAuditItem> items, AuditConfigurationList list)
		{
			foreach (ListAuditItem item in items)
			{
				ListKey key = new ListKey(item.Id, parent);

				if (_predicate.Invoke(item))
					list.Lists.Add(key, item);

				// Recursion happens whether or not the list passed the predicate. For example, an
				// accepted item under a rejected list is still added to ListItems.
				ConvertRecursively(key, item.ListItems, list);
			}
		}

		private void ConvertRecursively(SiteKey parent, IEnumerable<WebAuditItem> items, AuditConfigurationList list)
		{
			foreach (WebAuditItem item in items)
			{
				WebSiteKey key = new WebSiteKey(item.Id, parent);

				if (_predicate.Invoke(item))
					list.WebSites.Add(key, item);

				ConvertRecursively(key, item.Lists, list);
			}
		}

		private void ConvertRecursively(Guid parent, IEnumerable<SiteAuditItem> items, AuditConfigurationList list)
		{
			foreach (SiteAuditItem item in items)
			{
				SiteKey key = new SiteKey(item.Id, parent);

				if (_predicate.Invoke(item))
					list.Sites.Add(key, item);

				ConvertRecursively(key, item.Webs, list);
			}
		}


		/// <summary>
		/// Every web app is added unfiltered, then its subtree is walked. Each key wraps its
		/// parent's key, e.g. an item is keyed as ListItemKey(item, ListKey(list, WebSiteKey(web,
		/// SiteKey(site, webApp)))).
		/// </summary>
		public AuditConfigurationList GetConfigurationAsList()
		{
			AuditConfigurationList list = new AuditConfigurationList(this.Source);

			if (Source != null)
			{
				foreach (WebAppAuditItem webApp in Source.WebApps)
				{
					list.WebApps.Add(webApp.Id, webApp);
					ConvertRecursively(webApp.Id, webApp.Sites, list);
				}
			}

			return list;
		}

		/// <summary>
		/// Each of these four helpers maps every operation in the set through the matching
		/// AuditOperationConverter.ConvertOperation overload via Transform. They differ only in the
		/// operation type.
		/// </summary>
		private static IEnumerable<SharePointInterfaces.SiteAuditOperation> ConvertSiteOperations(HashSet<SpaInterfaces.SiteAuditOperation> operations)
		{
			return operations.Transform<SharePointInterfaces.SiteAuditOperation, SpaInterfaces.SiteAuditOperation>(AuditOperationConverter.ConvertOperation);
		}

		private static IEnumerable<SharePointInterfaces.WebAuditOperation> ConvertWebOperations(HashSet<SpaInterfaces.WebAuditOperation> operations)
		{
			return operations.Transform<SharePointInterfaces.WebAuditOperation, SpaInterfaces.WebAuditOperation>(AuditOperationConverter.ConvertOperation);
		}

		private static IEnumerable<SharePointInterfaces.ListAuditOperation> ConvertListOperations(HashSet<SpaInterfaces.ListAuditOperation> operations)
		{
			return operations.Transform<SharePointInterfaces.ListAuditOperation, SpaInterfaces.ListAuditOperation>(AuditOperationConverter.ConvertOperation);
		}

		private static IEnumerable<SharePointInterfaces.ItemAuditOperation> ConvertItemOperations(HashSet<SpaInterfaces.ItemAuditOperation> operations)
		{
			return operations.Transform<SharePointInterfaces.ItemAuditOperation, SpaInterfaces.ItemAuditOperation>(AuditOperationConverter.ConvertOperation);
		}
	}
}
