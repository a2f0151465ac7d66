/*
 * Turns one site collection's old/new snapshot pair into SnapshotChange records. GetChanges first
 * checks that the item is comparable. It then resolves the site URL and the owning web application
 * URL from the webAppChanges dictionary. Next it passes the item to the shared
 * SnapshotChangeHelper, with GetPropertyChanges and addAdditionalData as callbacks. Items that are
 * not comparable are reported to the error handler and yield nothing.
 */
using System;
using System.Collections.Generic;

using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.Snapshot;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Core.Audit.Snapshot
{
	internal class SiteChangeBuilder
	{
		/// <summary>
		/// Web application changes keyed by Guid; read-only here and used only to look up a web
		/// application URL.
		/// </summary>
		private readonly IDictionary<Guid, ChangeItem<WebAppData>> webAppChanges;
		private readonly SnapshotChangeHelper changeBuilder;
		private readonly ICompareSiteItemErrorHandler errorHandler;
		private readonly IFormatProvider formatProvider;

		public SiteChangeBuilder(IDictionary<Guid, ChangeItem<WebAppData>> webAppChanges, DateTime snapshotTimestamp, IFormatProvider formatProvider, ICompareSiteItemErrorHandler errorHandler)
		{
			this.formatProvider = formatProvider;
			this.webAppChanges = webAppChanges;
			// A single helper, carrying the snapshot timestamp, serves every GetChanges call on
			// this instance.
			this.changeBuilder = new SnapshotChangeHelper(snapshotTimestamp);
			this.errorHandler = errorHandler;
		}

		/// <summary>
		/// Being an iterator, nothing runs until the result is enumerated, including the
		/// errorHandler call for items that are not comparable.
		/// </summary>
		public IEnumerable<SnapshotChange> GetChanges(ChangeItem<SiteData> item)
		{
			if (item.IsComparable())
			{
				var url = GetObjectPath(item);
				var webAppPath = GetWebAppPath(item);

				foreach (var change in changeBuilder.GetChanges<SiteData>(item, ObjectType.SiteCollection, url, webAppPath, GetPropertyChanges, (x, y) => addAdditionalData(x, y, webAppPath)))
				{
					// Every yielded change has its Url set to the site URL, overriding whatever
					// the helper assigned.
					change.Url = url;
					yield return change;
				}
			}
			else
				errorHandler.OnCompareError(item);
		}

		#region Helper methods

		/// <summary>
		/// Prefers the old URL, so a deleted site (only OldValue) and an added site (only NewValue)
		/// both get a path; empty if neither side exists.
		/// </summary>
		private static string GetObjectPath(ChangeItem<SiteData> item)
		{
			if (item.OldValue != null)
				return item.OldValue.Url;

			if (item.NewValue != null)
				return item.NewValue.Url;

			return string.Empty;
		}

		private string GetWebAppPath(Guid webAppId)
		{
			// When no entry matches, item is null, path stays null and an empty string is
			// returned.
			var item = webAppChanges.TryGetValue(webAppId, null);
			string path = null;

			if (item != null)
			{
				// The web application's old URL wins; NewValue is read only when OldValue is null.
				path = item.OldValue != null ? item.OldValue.Url : item.NewValue.Url;
			}

			return path ?? string.Empty;
		}

		private string GetWebAppPath(ChangeItem<SiteData> item)
		{
			// Looks up the old side's Id first and falls back to the new side's Id when that
			// lookup gives an empty path.
			string webAppPath = item.OldValue != null ? GetWebAppPath(item.OldValue.Id) : null;
			if (String.IsNullOrEmpty(webAppPath))
			{
				webAppPath = item.NewValue != null ? GetWebAppPath(item.NewValue.Id) : null;
			}

			return webAppPath ?? string.Empty;
		}

		/// <summary>
		/// Dereferences both OldValue and NewValue, so it relies on both sides being present. Each
		/// differing property adds a detail with old and new values to change; the return value is
		/// always null.
		/// </summary>
		private IEnumerable<SnapshotChange> GetPropertyChanges(SnapshotChange change, ChangeItem<SiteData> changeItem)
		{
			SiteData oldSite = changeItem.OldValue;
			SiteData newSite = changeItem.NewValue;
			// The web application path here comes from the old site's Id only.
			change.ObjectProperties.Add(CommonItems.WebApplication, GetWebAppPath(oldSite.Id));

			if (!string.Equals(oldSite.Url, newSite.Url))
				change.Details.Add(CommonItems.Url, oldSite.Url, newSite.Url);
			if (!oldSite.ContentDatabase.Database.Equals(newSite.ContentDatabase.Database))
				change.Details.Add(CommonItems.ContentDatabase, oldSite.ContentDatabase.Database, newSite.ContentDatabase.Database);
			if (!oldSite.ContentDatabase.Server.Equals(newSite.ContentDatabase.Server))
				change.Details.Add(CommonItems.ContentDatabaseServer, oldSite.ContentDatabase.Server, newSite.ContentDatabase.Server);
			if (!oldSite.Quota.StorageMaximumLevel.Equals(newSite.Quota.StorageMaximumLevel))
				change.Details.Add("Storage limit (MB)", "Storage limit (MB)", oldSite.Quota.StorageMaximumLevel.ToString(formatProvider), newSite.Quota.StorageMaximumLevel.ToString(formatProvider));
			if (!oldSite.Quota.StorageWarningLevel.Equals(newSite.Quota.StorageWarningLevel))
				change.Details.Add("Storage warning at (MB)", "Storage warning at (MB)", oldSite.Quota.StorageWarningLevel.ToString(formatProvider), newSite.Quota.StorageWarningLevel.ToString(formatProvider));
			if (!oldSite.Quota.UserCodeMaximumLevel.Equals(newSite.Quota.UserCodeMaximumLevel))
				change.Details.Add("User code resource limit", "User code resource limit", oldSite.Quota.UserCodeMaximumLevel.ToString(formatProvider), newSite.Quota.UserCodeMaximumLevel.ToString(formatProvider));
			if (!oldSite.Quota.UserCodeWarningLevel.Equals(newSite.Quota.UserCodeWarningLevel))
				change.Details.Add("User code resource warning level", "User code resource warning level", oldSite.Quota.UserCodeWarningLevel.ToString(formatProvider), newSite.Quota.UserCodeWarningLevel.ToString(formatProvider));
			if (!oldSite.Quota.Template.Equals(newSite.Quota.Template))
				change.Details.Add(CommonItems.QuotaTemplate, CommonItems.QuotaTemplateTooltip, oldSite.Quota.Template, newSite.Quota.Template);
			// Lock states are compared as enum values but recorded as display text via
			// getLockStatus.
			if (oldSite.LockStatus != newSite.LockStatus)
				change.Details.Add(CommonItems.LockStatus, CommonItems.LockStatusTooltip, getLockStatus(oldSite.LockStatus), getLockStatus(newSite.LockStatus));

			return null;
		}

		private static void addAdditionalData(SnapshotChange change, ChangeItem<SiteData> changeItem, string webAppPath)
		{
			// Uses the old site when present, so properties describe where a deleted or modified
			// site was.
			SiteData site = changeItem.OldValue ?? changeItem.NewValue;

			change.ObjectProperties.Add(CommonItems.WebApplication, webAppPath);
			change.ObjectProperties.Add(CommonItems.ContentDatabase, site.ContentDatabase.Database);
			change.ObjectProperties.Add(CommonItems.ContentDatabaseServer, site.ContentDatabase.Server);
		}

		private static string getLockStatus(SiteLockStatus siteLockStatus)
		{
			switch (siteLockStatus)
			{
				case SiteLockStatus.ReadOnly:
					return CommonItems.ReadOnly;
				case SiteLockStatus.LockedForDeletion:
					return CommonItems.LockForDeletion;
				case SiteLockStatus.NoAccess:
					return CommonItems.NoAccess;
				// Any value not listed above, including an unlocked site, is reported as not
				// locked.
				default:
					return CommonItems.NotLocked;
			}
		}

		#endregion
	}
}
