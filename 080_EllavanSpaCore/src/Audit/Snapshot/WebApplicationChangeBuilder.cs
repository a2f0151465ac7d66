/*
 * Turns a before/after pair of one web application's audit data into snapshot change records.
 * GetChanges hands the pair to a SnapshotChangeHelper with two callbacks: SetProperties fills
 * identifying properties, and a local function fills detail rows and returns nested changes. The
 * nested changes cover permission policies, and anonymous and user policies for each URL zone.
 * User policies refer to permission policies by Guid, and those Guids are resolved to names
 * through the matching old or new web application data. Every change record also gets the Central
 * Administration URL given to the constructor.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.Snapshot;
using Ellavan.SharePoint.Audit.Services.Interfaces;

using ObjectType = Ellavan.Spa.Common.Data.Snapshot.ObjectType;
using Ellavan.Spa.Core.Properties;

#endregion

namespace Ellavan.Spa.Core.Audit.Snapshot
{
	internal class WebApplicationChangeBuilder
	{
		#region Fields

		/// <summary>
		/// The URL passed to the constructor. SetCentralAdministration adds it to the properties of
		/// every change record this builder fills.
		/// </summary>
		private readonly string centralAdministration;
		/// <summary>
		/// Formats the port numbers and builds the detail strings for content databases and
		/// alternate URLs.
		/// </summary>
		private readonly IFormatProvider provider;
		/// <summary>
		/// Built from the scan date and shared by all change creation, both top-level and nested.
		/// </summary>
		private readonly SnapshotChangeHelper changeHelper;
		/// <summary>
		/// Told about any item pair that is not comparable, both the web application pair and
		/// individual permission policy pairs.
		/// </summary>
		private readonly ICompareWebApplicationErrorHandler errorHandler;

		#endregion

		#region Constructor
#pragma warning disable RS0030
		public WebApplicationChangeBuilder(
			string url,
			DateTime scanDate, IFormatProvider provider,
			ICompareWebApplicationErrorHandler errorHandler)
		{
			centralAdministration = url;
			this.provider = provider;
			this.changeHelper = new SnapshotChangeHelper(scanDate);
			this.errorHandler = errorHandler;
		}
#pragma warning restore RS0030
		#endregion

		#region Methods

		public IEnumerable<SnapshotChange> GetChanges(ChangeItem<WebAppData> change)
		{
			// Passed to changeHelper.GetChanges as the callback that fills a change from an item.
			// It adds detail rows to obj and returns the permission policy and zone policy
			// changes. SetDetails reads both OldValue and NewValue, so it needs an item holding
			// both.
			IEnumerable<SnapshotChange> createdWebApplicationChanges(SnapshotChange obj, ChangeItem<WebAppData> item)
			{
				SetCentralAdministration(obj);
				SetDetails(obj, item);

				return GetWebApplicationSettings(item);
			}

			// GetChanges is an iterator, so this check and the error handler call run only when
			// the caller enumerates the result.
			if (change.IsComparable())
			{
				var url = GetUrl(change);

				foreach (var newChange in changeHelper.GetChanges(change,
					ObjectType.WebApplication, url, centralAdministration, createdWebApplicationChanges, SetProperties))
				{
					// Overwrites Url on each change the helper yields with the web application's
					// URL from GetUrl.
					newChange.Url = url;
					yield return newChange;
				}
			}
			else
			{
				errorHandler.OnCompareError(change);
			}
		}

		/// <summary>
		/// Collects the changes eagerly into a list: permission policy changes first, then zone
		/// policy changes.
		/// </summary>
		private IEnumerable<SnapshotChange> GetWebApplicationSettings(ChangeItem<WebAppData> change)
		{
			var changes = new List<SnapshotChange>();
			changes.AddRange(GetPermissionPoliciesChanges(change));
			changes.AddRange(GetZonePolicyChanges(change));

			return changes;
		}

		private IEnumerable<SnapshotChange> GetPermissionPoliciesChanges(ChangeItem<WebAppData> change)
		{
			var oldVal = change.OldValue;
			var newVal = change.NewValue;

			var url = GetUrl(change);

			// Both sides are sorted by Id because GetDifference walks the two sequences as sorted
			// collections, matching entries by Id through the key comparer.
			var removed = oldVal.PermissionPolicies.OrderBy(p => p.Id);
			var added = newVal.PermissionPolicies.OrderBy(p => p.Id);

			var collectionChanges = SortedCollectionUtils.GetDifference<PermissionPolicyData>(removed, added,
				new KeyEqualityComparer<PermissionPolicyData, Guid>(p => p.Id), CancellationToken.None);

			// Pairs that are not comparable are reported to the error handler.
			collectionChanges.Where(p => !p.IsComparable()).ForEach(errorHandler.OnCompareError);

			return collectionChanges.SelectMany(changedPolicy => GetPermissionPolicyChanges(changedPolicy, url));
		}

		private void SetDetails(SnapshotChange obj, ChangeItem<WebAppData> change)
		{
			var oldVal = change.OldValue;
			var newVal = change.NewValue;

			// Name and Port each get a detail row only when they differ. The collection-valued
			// settings are handed to DetailsChangeHelper.Add, which receives the full old and new
			// collections.
			if (!string.Equals(oldVal.Name, newVal.Name))
			{
				DetailsChangeHelper.Add(obj.Details, CommonItems.Name, oldVal.Name, newVal.Name);
			}

			if (oldVal.Port != newVal.Port)
			{
				DetailsChangeHelper.Add(obj.Details, Resources.Port, Resources.Port,
					oldVal.Port.ToString(provider), newVal.Port.ToString(provider));
			}

			SetRolePermissions(obj.Details, change);

			SetAlternateUrls(obj.Details, change);

			SetContentDatabases(obj.Details, change);

			SetBlockedFileExtensions(obj.Details, change);
		}

		private void SetProperties(SnapshotChange obj, ChangeItem<WebAppData> change)
		{
			// Prefers the old value, falling back to the new one, so a pair with only one side
			// still yields a name.
			WebAppData val = change.OldValue ?? change.NewValue;

			obj.ObjectProperties.Add(CommonItems.Name, val.Name);
			SetCentralAdministration(obj);
		}

		/// <summary>
		/// Returns the old URL if there is an old value, otherwise the new URL, and an empty string
		/// when both are null.
		/// </summary>
		private static string GetUrl(ChangeItem<WebAppData> change)
		{
			if (change.OldValue == null)
			{
				if (change.NewValue == null)
					return string.Empty;

				return change.NewValue.Url;
			}

			return change.OldValue.Url;
		}

		private void SetAlternateUrls(ICollection<ChangeDetail> details, ChangeItem<WebAppData> change)
		{
			DetailsChangeHelper.Add(
				details,
				change.OldValue.AlternateUrls, change.NewValue.AlternateUrls,
				Resources.AlternateUrls, Resources.Url,
				AlternateUrlToString);
		}

		private void SetContentDatabases(ICollection<ChangeDetail> details, ChangeItem<WebAppData> change)
		{
			DetailsChangeHelper.Add(
				details,
				change.OldValue.ContentDatabases, change.NewValue.ContentDatabases,
				Resources.ContentDatabases, Resources.ContentDatabase,
				d => DetailsChangeHelper.BuildDetailString(provider,
					DetailsChangeHelper.CreatePair(CommonItems.ContentDatabaseServer.DisplayName, d.Server),
					DetailsChangeHelper.CreatePair(CommonItems.ContentDatabase.DisplayName, d.Database)));
		}

		private static void SetBlockedFileExtensions(ICollection<ChangeDetail> details, ChangeItem<WebAppData> change)
		{
			DetailsChangeHelper.Add(
				details,
				change.OldValue.BlockedFileExtensions, change.NewValue.BlockedFileExtensions,
				Resources.BlockedFileExtensions, Resources.Value,
				extension => extension);
		}

		private static void SetRolePermissions(ICollection<ChangeDetail> details, ChangeItem<WebAppData> change)
		{
			SetRolePermissions(details, change.OldValue.Permissions, change.NewValue.Permissions, Resources.Permissions, Resources.Permission);
		}

		private static void SetRolePermissions(ICollection<ChangeDetail> details,
			RolePermissions oldValue, RolePermissions newValue,
			string detailName, string eventDataName)
		{
			var oldRolePermissions = GetRolePermissions(oldValue);
			var newRolePermissions = GetRolePermissions(newValue);

			// Flags are expanded into sets of friendly names first, so individual permissions are
			// compared rather than the raw enum values.
			DetailsChangeHelper.Add(details, oldRolePermissions, newRolePermissions, detailName, eventDataName, s => s);
		}

		private IEnumerable<SnapshotChange> GetZonePolicyChanges(ChangeItem<WebAppData> change)
		{
			var oldZonePolicies = change.OldValue.ZonePolicies;
			var newZonePolicies = change.NewValue.ZonePolicies;
			var url = GetUrl(change);

			// Visits every UrlZone value, not only zones present in the data. A zone missing on
			// one side reaches the overload below as a null policy. The overload handles that
			// case: the anonymous policy becomes its default value and the user policies become an
			// empty set.
			return EnumExtensions.GetValues<UrlZone>().SelectMany(zone => GetZonePolicyChanges(oldZonePolicies.TryGetValue(zone), newZonePolicies.TryGetValue(zone), change, zone, url));
		}

		private IEnumerable<SnapshotChange> GetZonePolicyChanges(ZonePolicy oldZonePolicy, ZonePolicy newZonePolicy, ChangeItem<WebAppData> change, UrlZone zone, string url)
		{
			var zonePolicyChange = new ChangeItem<ZonePolicy>
			{
				OldValue = oldZonePolicy,
				NewValue = newZonePolicy
			};

			var changes = new List<SnapshotChange>();

			// A null result means the anonymous policy did not change for this zone.
			var anonymousPolicyChange = GetAnonymousPolicyChange(zonePolicyChange, zone, url);
			if (anonymousPolicyChange != null)
				changes.Add(anonymousPolicyChange);

			changes.AddRange(GetUserPolicyChanges(zonePolicyChange, change, zone, url));

			return changes;
		}

		private SnapshotChange GetAnonymousPolicyChange(ChangeItem<ZonePolicy> change, UrlZone zone, string url)
		{
			// A missing zone policy counts as the default AnonymousPolicy. A zone that appears
			// with a default setting therefore produces no change.
			var oldAnonymousPolicy = change.OldValue?.AnonymousPolicy ?? default(AnonymousPolicy);
			var newAnonymousPolicy = change.NewValue?.AnonymousPolicy ?? default(AnonymousPolicy);

			SnapshotChange obj = null;
			if (oldAnonymousPolicy != newAnonymousPolicy)
			{
				// Emitted as a Modified change on an AnonymousPolicy object named after the zone,
				// for example the Zone resource text followed by the zone name. The Undefined zone
				// uses the Url resource text instead.
				obj =
					changeHelper.CreateSnapshotChange(
						ObjectType.AnonymousPolicy, Spa.Common.Data.Snapshot.ChangeType.Modified,
						GetUrlZoneString(zone),
						url
					);

				SetCentralAdministration(obj);

				DetailsChangeHelper.Add(
					obj.Details, CommonItems.Permission,
					GetAnonymousPolicyString(oldAnonymousPolicy), GetAnonymousPolicyString(newAnonymousPolicy));
			}

			return obj;
		}

		private IEnumerable<SnapshotChange> GetUserPolicyChanges(
			ChangeItem<ZonePolicy> change, ChangeItem<WebAppData> webAppData, UrlZone zone, string url)
		{
			var oldUserPolicies = change.OldValue?.UserPolicies ?? new HashSet<UserPolicy>();
			var newUserPolicies = change.NewValue?.UserPolicies ?? new HashSet<UserPolicy>();

			// Users are paired by name ignoring case under ordinal rules. Each paired ChangeItem
			// becomes a UserPolicy change titled with the user resource text, the user name and
			// the zone string.
			return SortedCollectionUtils.GetDifference(
					oldUserPolicies.OrderBy(up => up.UserName), newUserPolicies.OrderBy(up => up.UserName),
					(up1, up2) => string.Compare(up1.UserName, up2.UserName, StringComparison.OrdinalIgnoreCase),
					EqualityComparers.Equals, CancellationToken.None).
				SelectMany(
					up => changeHelper.GetChanges(up,
						ObjectType.UserPolicy, $"{Resources.User} {GetUserName(up)} - {GetUrlZoneString(zone)}", url,
						(obj, userPolicy) => GetPermissionPolicyChanges(obj, userPolicy, webAppData),
						(obj, userPolicy) => SetProperties(obj, userPolicy, webAppData)));
		}

		private static string GetUserName(ChangeItem<UserPolicy> up)
		{
			// Uses the old side when present. The new side must then be non-null, or this throws.
			return up.OldValue == null ? up.NewValue.UserName : up.OldValue.UserName;
		}

		/// <summary>
		/// Always returns null. Its effect is the Central Administration property and the detail
		/// rows it adds to obj. It reads both sides of the user policy.
		/// </summary>
		private IEnumerable<SnapshotChange> GetPermissionPolicyChanges(
			SnapshotChange obj, ChangeItem<UserPolicy> change, ChangeItem<WebAppData> webAppData)
		{
			SetCentralAdministration(obj);

			var oldUserPolicy = change.OldValue;
			var newUserPolicy = change.NewValue;

			if (!string.Equals(oldUserPolicy.DisplayName, newUserPolicy.DisplayName))
			{
				DetailsChangeHelper.Add(
					obj.Details, CommonItems.DisplayName, oldUserPolicy.DisplayName, newUserPolicy.DisplayName);
			}

			// The old user policy's Guids are resolved against the old web application, and the
			// new Guids against the new one. A renamed permission policy therefore shows as a
			// changed permission name.
			var oldPermissionPolicies = GetPermissionsPoliciesPermissions(webAppData.OldValue, oldUserPolicy.PermissionPolicies);
			var newPermissionPolicies = GetPermissionsPoliciesPermissions(webAppData.NewValue, newUserPolicy.PermissionPolicies);

			DetailsChangeHelper.Add(
				obj.Details,
				oldPermissionPolicies, newPermissionPolicies,
				CommonItems.Permission.DisplayName, CommonItems.Permission.Name, s => s);

			return null;
		}

		private void SetProperties(SnapshotChange obj, ChangeItem<UserPolicy> change, ChangeItem<WebAppData> webAppData)
		{
			UserPolicy val = change.OldValue ?? change.NewValue;
			// Resolves Guids against the same side the user policy was taken from, so names match
			// the data that policy belonged to.
			WebAppData policiesSource = change.OldValue != null ? webAppData.OldValue : webAppData.NewValue;
			
			SetCentralAdministration(obj);

			obj.ObjectProperties.Add(CommonItems.DisplayName, val.DisplayName);
			obj.ObjectProperties.Add(CommonItems.Permission, GetPermissionsPoliciesPermissions(policiesSource, val.PermissionPolicies));
		}

		/// <summary>
		/// Maps Guids to permission policy names. Guids with no matching policy contribute nothing,
		/// and a null webAppData yields an empty set. Example: Guids {A, X}, where the web app has
		/// only policy A named "Read", give {"Read"}.
		/// </summary>
		private static HashSet<string> GetPermissionsPoliciesPermissions(
			WebAppData webAppData, HashSet<Guid> permissionPolicies)
		{
			var permissions = new HashSet<string>();
			if (webAppData != null)
			{
				permissions.Assign(webAppData.PermissionPolicies.Where(policy => permissionPolicies.Contains(policy.Id)).Select(p => p.Name));
			}

			return permissions;
		}

		private IEnumerable<SnapshotChange> GetPermissionPolicyChanges(ChangeItem<PermissionPolicyData> change, string url)
		{
			// Prefers the old name, then the new one, then an empty string, to title the
			// PermissionPolicy change.
			string name = change.OldValue != null ? change.OldValue.Name :
				change.NewValue != null ? change.NewValue.Name : string.Empty;

			return changeHelper.GetChanges<PermissionPolicyData>(change, ObjectType.PermissionPolicy, name, url,
				(obj, i) =>
				{
					SetCentralAdministration(obj);

					var oldVal = i.OldValue;
					var newVal = i.NewValue;

					if (!string.Equals(oldVal.Name, newVal.Name))
					{
						DetailsChangeHelper.Add(obj.Details, CommonItems.Name, oldVal.Name, newVal.Name);
					}

					SetRolePermissions(obj.Details, oldVal.GrantPermissions, newVal.GrantPermissions,
						CommonItems.GrantPermissions.DisplayName, CommonItems.GrantPermissions.Name);

					SetRolePermissions(obj.Details, oldVal.DenyPermissions, newVal.DenyPermissions,
						CommonItems.DenyPermissions.DisplayName, CommonItems.DenyPermissions.Name);

					var oldSiteRoles = GetSiteRoles(oldVal);
					var newSiteRoles = GetSiteRoles(newVal);

					DetailsChangeHelper.Add(obj.Details, oldSiteRoles, newSiteRoles, CommonItems.WebAppSiteRoles, v => v);

					return null;
				},
				(obj, i) =>
				{
					// Despite the name oldVal, this is the old value if present, otherwise the new
					// one.
					PermissionPolicyData oldVal = i.OldValue ?? i.NewValue;

					SetCentralAdministration(obj);

					HashSet<string> grantPermissions = GetRolePermissions(oldVal.GrantPermissions);
					HashSet<string> denyPermissions = GetRolePermissions(oldVal.DenyPermissions);

					obj.ObjectProperties.Add(CommonItems.GrantPermissions, grantPermissions);
					obj.ObjectProperties.Add(CommonItems.DenyPermissions, denyPermissions);
					obj.ObjectProperties.Add(CommonItems.WebAppSiteRoles, GetSiteRoles(oldVal));
				}
				);
		}

		private static HashSet<string> GetSiteRoles(PermissionPolicyData permissionPolicyData)
		{
			var siteRoles = new HashSet<string>();
			// The two flags are independent, so a policy can yield zero, one or both role names.
			if (permissionPolicyData.IsSiteAdmin)
				siteRoles.Add(Resources.SiteAdmin);

			if (permissionPolicyData.IsSiteAuditor)
				siteRoles.Add(Resources.SiteAuditor);

			return siteRoles;
		}

		private static string GetUrlZoneString(UrlZone zone)
		{
			return zone == UrlZone.Undefined ? Resources.Url : $"{Resources.Zone} {zone}";
		}

		private static string GetAnonymousPolicyString(AnonymousPolicy policy)
		{
			if (policy == AnonymousPolicy.Enabled)
				return Resources.Enabled;
			if (policy == AnonymousPolicy.Disabled)
				return Resources.Disabled;

			return policy.ToString();
		}

		private static HashSet<string> GetRolePermissions(RolePermissions permissions)
		{
			return EnumExtensions.GetValues<RolePermissions>()
				.Where(value => (permissions & value) == value && value != 0)
				.Select(RolePermissionNameResolver.GetFriendlyName)
				.ToHashSet();
		}

		private string AlternateUrlToString(AlternateUrl alternateUrl)
		{
			return DetailsChangeHelper.BuildDetailString(provider,
				DetailsChangeHelper.CreatePair(Resources.Zone, alternateUrl.Zone.ToString()),
				DetailsChangeHelper.CreatePair(CommonItems.Url.DisplayName, alternateUrl.Url));
		}

		private void SetCentralAdministration(SnapshotChange snapshot)
		{
			// Adds the Central Administration URL from the constructor under the
			// CentralAdministration key.
			SnapshotExtensions.Add(snapshot.ObjectProperties, CommonItems.CentralAdministration, centralAdministration);
		}

		#endregion
	}
}
