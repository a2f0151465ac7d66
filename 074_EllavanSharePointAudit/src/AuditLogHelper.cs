/*
 * Resolves SharePoint audit data for one site collection into the audit model: the entries that
 * events touch, users, groups, principals and role definitions. Every public lookup goes through
 * GetItemCore, which keeps the result in a per-instance dictionary keyed by id, so repeated events
 * for the same item or user hit SharePoint only once for the helper's lifetime. An entry is
 * resolved in a fixed order: site collection id, then web, then list and list item by URL, then a
 * scan of every web by id, and finally UnknownEntryItem. Principal ids that parse as integers are
 * looked up on the wrapped site, with a fallback to deleted principals, and other ids are decoded
 * as encoded claims. Disposing the helper disposes the wrapped SiteWrapper, so the site must not
 * be used after Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Policy;
using Common.Logging;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration.Claims;
using Microsoft.SharePoint.Utilities;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.EventReceivers;
using Ellavan.Spa.Common;

namespace Ellavan.SharePoint.Audit
{
	internal class AuditLogHelper : IDisposable
	{
		private static readonly ILog logger = SharePointLogManager.GetCurrentClassLogger();

		/// <summary>
		/// Maps the last segment of a claim login name to a readable name; it is read by
		/// GetPrincipalName and the default comparer makes the keys case-sensitive.
		/// </summary>
		private static readonly IDictionary<string, string> friendlyLoginNames = GetFriendlyLoginNames();

		private readonly SiteWrapper site;

		/// <summary>
		/// Shared by both GetEntry overloads and keyed only by item id, so whichever overload
		/// resolves an id first decides the cached result, whatever location or audit entry a later
		/// call passes.
		/// </summary>
		private readonly IDictionary<Guid, EntryItem> cacheEntries = new Dictionary<Guid, EntryItem>();

		private readonly IDictionary<string, SharePointPrincipal> principalCache = new Dictionary<string, SharePointPrincipal>();

		private readonly IDictionary<string, SharePointUser> userCache = new Dictionary<string, SharePointUser>();

		private readonly IDictionary<string, SharePointGroup> groupCache = new Dictionary<string, SharePointGroup>();

		private readonly IDictionary<int, SPRole> roleCache = new Dictionary<int, SPRole>();

		public AuditLogHelper(SiteWrapper site)
		{
			// Only the user lookup in GetUserLoginName logs at this level; group and principal
			// lookups always log at Error.
			PrincipalNotFoundLogLevel = LogLevel.Error;
			this.site = site;
		}

		public Guid GetRootWebId()
		{
			return site.Get().RootWeb.ID;
		}

		public WebSiteKey GetWebSiteKey()
		{
			return new WebSiteKey(site.Get().ID, site.Key);
		}

		public string GetRootWebUrl()
		{
			return site.Get().RootWeb.Url;
		}

		public string GetSiteUrl()
		{
			return site.Get().Url;
		}

		public string GetWebApplicationUrl()
		{
			return EventReceiverHelper.GetDefaultZoneUrl(site.Get().WebApplication);
		}

		public HashSet<AlternateUrl> GetWebApplicationUrlsForAllZones()
		{
			// The set merges both URL sources, and duplicates collapse only as far as AlternateUrl
			// equality defines them.
			var result = new HashSet<AlternateUrl>();
			var webApplication = site.Get().WebApplication;
			var alternateUrls = webApplication.AlternateUrls.Select(SnapshotBuilderHelper.GetAlternativeUrl);
			var publicUrls = SnapshotBuilderHelper.GetPublicUrls(webApplication);
			result.AddRange(alternateUrls);
			result.AddRange(publicUrls);
			return result;
		}

		public EntryItem GetEntry(Guid id, string location)
		{
			// The factory ignores its argument and captures id and location, so location plays no
			// part in the cache key.
			return GetItemCore(id, cacheEntries, i => GetEntryCore(id, location));
		}

		public EntryItem GetEntry(SPAuditEntry entry)
		{
			return GetItemCore(entry.ItemId, cacheEntries, i => GetEntryCore(entry));
		}

		public int DeleteEvents(DateTime endTime)
		{
			// SPAudit.DeleteEntries removes audit entries that occurred before endTime and returns
			// how many were deleted.
			return site.Get().Audit.DeleteEntries(endTime);
		}

		public LogLevel PrincipalNotFoundLogLevel { get; set; }

		private EntryItem GetEntryCore(Guid id, string location)
		{
			// The site collection's own id is answered at once and never matched against webs or
			// lists.
			if (id == site.Key.Id)
			{
				return new SiteEntryItem(id);
			}

			EntryItem result = FindWebSite(site, id);
			if (result != null) { return result; }

			if (!string.IsNullOrEmpty(location))
			{
				result = TryGetEntryCoreByLocation(id, location);
			}
			// This also runs when a location was given but resolved to nothing, so a stale URL
			// still ends in the full scan by id.
			if (result == null)
			{
				result = TryGetEntryCoreById(id);
			}

			return result ?? new UnknownEntryItem(id);
		}

		private EntryItem TryGetEntryCoreByLocation(Guid id, string location)
		{
			EntryItem result = FindList(site, id, location);
			if (result == null)
			{
				result = FindListItem(site, id, location);
			}

			return result;
		}

		private EntryItem TryGetEntryCoreById(Guid id)
		{
			// Both lookups open every web in the site collection, so this is the most expensive
			// path and is reached only after the cheaper checks fail.
			EntryItem result = FindList(site, id);
			if (result == null)
			{
				result = FindListItem(site, id);
			}

			return result;
		}

		private EntryItem GetEntryCore(SPAuditEntry entry)
		{
			return TryGetEntryCore(entry) ?? new UnknownEntryItem(entry.ItemId);
		}

		private EntryItem TryGetEntryCore(SPAuditEntry entry)
		{
			Guid id = entry.ItemId;
			SPAuditItemType type = entry.ItemType;
			// Unlike the id-and-location overload, this path trusts the audit item type and never
			// falls back to scanning by id; any other type, or a web id that is not found, gives
			// null, which GetEntryCore turns into UnknownEntryItem.
			if (id == site.Key.Id)
			{
				return new SiteEntryItem(id);
			}

			if (type == SPAuditItemType.Web)
			{
				return FindWebSite(site, id);
			}
			if (type == SPAuditItemType.List)
			{
				return FindList(site, entry.ItemId, entry.DocLocation);
			}

			if (type == SPAuditItemType.ListItem || type == SPAuditItemType.Document || type == SPAuditItemType.Folder)
			{
				return FindListItem(site, entry.ItemId, entry.DocLocation);
			}
			return null;
		}

		/// <summary>
		/// It's expensive to access SPWeb, especially for new web: it initializes some properties that require time consuming requests.
		/// </summary>
		private static WebSiteEntryItem FindWebSite(SiteWrapper site, Guid id)
		{
			// Only the web metadata in WebsInfo is checked, so no SPWeb is opened and nothing here
			// needs disposing.
			bool isSite = site.Get().AllWebs.WebsInfo.Any(web => web.Id == id);
			return isSite ? new WebSiteEntryItem(new WebSiteKey(id, site.Key)) : null;
		}

		private static ListEntryItem FindList(SiteWrapper site, Guid id)
		{
			foreach (SPWeb web in site.Get().AllWebs)
			{
				// Each SPWeb from AllWebs is disposed by this using, including the one still open
				// when a match returns early.
				using (web)
				{
					try
					{
						// The indexer throws SPException when the list is not in this web, so the
						// loop moves on to the next web.
						SPList list = web.Lists[id];
						return GetListEntry(site.Key, list, web);
					}
					catch (SPException)
					{
						continue;
					}
				}
			}
			return null;
		}

		private static EntryItem FindList(SiteWrapper site, Guid itemId, string relativeUrl)
		{
			// The result has three outcomes: null when no list with this id is at the URL, a full
			// ListEntryItem, or an UnknownEntryItem marked ItemExists when the list was found but
			// its properties could not be read.
			SPList list = TryGetList(site, itemId, relativeUrl);
			EntryItem listEntry = null;
			if (list != null)
			{
				listEntry = TryGetListEntry(site, list);
			}
			if (listEntry == null && list != null)
			{
				listEntry = new UnknownEntryItem(itemId) { ItemExists = true };
			}

			return listEntry;
		}

		private static SPList TryGetList(SiteWrapper site, Guid itemId, string relativeUrl)
		{
			try
			{
				using (SPWeb web = site.Get().OpenWeb())
				{
					SPList list = web.GetList(relativeUrl);
					// A list found at the URL but carrying a different id is treated as not found,
					// so the URL alone never decides the match.
					if (list == null || list.ID != itemId)
					{
						return null;
					}
					return list;
				}
			}
			catch (FileNotFoundException)
			{
				// ignore
			}
			catch (SPException ex)
			{
				logger.DebugFormat(CultureInfo.InvariantCulture, "Unexpected error while getting list by url {0}. Details: {1}", relativeUrl, ex);
			}
			catch (ArgumentException)
			{
				// wrong url
			}
			return null;
		}

		private static ListEntryItem TryGetListEntry(SiteWrapper site, SPList list)
		{
			try
			{
				// Any failure while reading the parent web or list properties is logged and
				// returns null, which FindList turns into an UnknownEntryItem that still reports
				// the item exists.
				SPWeb parentWeb = list.ParentWeb;
				return GetListEntry(site.Key, list, parentWeb);
			}
			catch (Exception ex)
			{
				logger.Error("Unexpected error while get list properties", ex);
			}
			return null;
		}

		private static ListEntryItem GetListEntry(SiteKey siteKey, SPList list, SPWeb web)
		{
			// The key nests the list id inside its web id inside the site key, so the entry
			// carries its full position in the site collection.
			return new ListEntryItem(new ListKey(list.ID, new WebSiteKey(web.ID, siteKey)))
			{
				Title = list.Title,
				Template = EventReceiverHelper.GetListTemplateName(web, list.BaseTemplate),
				RootFolderUrl = EventFieldProcessor.GetRootFolderUrl(list),
				WebSiteUrl = web.Url
			};
		}

		private static ListItemEntryItem FindListItem(SiteWrapper site, Guid id)
		{
			foreach (SPWeb web in site.Get().AllWebs)
			{
				using (web)
				{
					// Every list in every web is tried; GetItemByUniqueId throws ArgumentException
					// when the item is not in that list.
					foreach (SPList list in web.Lists)
					{
						try
						{
							SPListItem item = list.GetItemByUniqueId(id);
							return GetListItemEntry(site.Key, web, list, item, id);
						}
						catch (ArgumentException)
						{
							continue;
						}
					}
				}
			}
			return null;
		}

		private static EntryItem FindListItem(SiteWrapper site, Guid itemId, string relativeUrl)
		{
			EntryItem listItemEntry = null;
			// The web stays open until the entry is built, because the item's parent list and web
			// are read inside this block.
			using (SPWeb web = site.Get().OpenWeb())
			{
				SPListItem listItem = TryGetListItem(web, itemId, relativeUrl);
				if (listItem != null)
				{
					listItemEntry = TryGetListItemEntry(site.Key, listItem);
				}
				if (listItemEntry == null && listItem != null)
				{
					listItemEntry = new UnknownEntryItem(itemId) { ItemExists = true };
				}

				return listItemEntry;
			}
		}

		private static SPListItem TryGetListItem(SPWeb web, Guid itemId, string relativeUrl)
		{
			try
			{
				SPListItem item = web.GetListItem(relativeUrl);
				// As with lists, an item at the URL whose UniqueId differs from the audited id
				// counts as not found.
				if (item == null || item.UniqueId != itemId)
				{
					return null;
				}
				return item;
			}
			catch (FileNotFoundException)
			{
				// ignore
			}
			catch (SPException ex)
			{
				// The check skips building the message string when tracing is off.
				if (logger.IsTraceEnabled)
				{
					logger.Trace("Cannot get list item by url " + relativeUrl + ". Details: " + ex);
				}
			}
			return null;
		}

		private static ListItemEntryItem TryGetListItemEntry(SiteKey siteKey, SPListItem listItem)
		{
			try
			{
				SPList list = listItem.ParentList;
				SPWeb web = list.ParentWeb;
				return GetListItemEntry(siteKey, web, list, listItem, listItem.UniqueId);
			}
			catch (Exception ex)
			{
				logger.Error("Unexpected error while get list item properties", ex);
			}
			return null;
		}

		private static ListItemEntryItem GetListItemEntry(SiteKey siteKey, SPWeb web, SPList list, SPListItem item, Guid id)
		{
			var key = new ListItemKey(id, new ListKey(list.ID, new WebSiteKey(web.ID, siteKey)));
			// An item with an attached file becomes a DocumentEntryItem, and any other item a
			// plain ListItemEntryItem, through GetListItemType.
			ListItemEntryItem result = GetListItemType(item) == ListItemType.Document
				? new DocumentEntryItem(key)
				: new ListItemEntryItem(key);
			result.ListRootFolderUrl = EventFieldProcessor.GetRootFolderUrl(list);
			result.WebSiteUrl = web.Url;
			result.ListTitle = list.Title;
			result.ListTemplate = EventReceiverHelper.GetListTemplateName(web, list.BaseTemplate);
			result.DisplayName = item.DisplayName;
			return result;
		}

		public static ListItemType GetListItemType(SPListItem item)
		{
			return item.File != null ? ListItemType.Document : ListItemType.Item;
		}

		public string GetDefaultUrl(SPAuditEntry spEntry)
		{
			// The host part of the root web URL is joined to the entry's DocLocation, which is
			// taken as relative to the host and not to the root web.
			return UrlUtils.GetUrlWithoutLastSlash(GetRootWebUrlForEvent() + "/" + spEntry.DocLocation);
		}

		private string GetRootWebUrlForEvent()
		{
			string url = GetRootWebUrl();
			int pos = url.IndexOf("/", "https://".Length, StringComparison.OrdinalIgnoreCase);
			if (pos > -1)
			{
				url = url.Substring(0, pos);
			}
			return url;
		}

		private SPGroup GetGroup(int id)
		{
			SPGroup group = null;
			try
			{
				// A missing group is logged and gives null instead of throwing, so callers get a
				// null login name.
				group = site.GetGroup(id);
			}
			catch (PrincipalNotFoundException e)
			{
				logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot convert group id '{0}' to login name.", id), e);
			}

			return group;
		}

		private string GetGroupLoginName(int id)
		{
			SPGroup group = GetGroup(id);
			if (group == null)
			{
				return null;
			}
			return GetPrincipalName(group);
		}

		public SPRole GetRole(int roleId)
		{
			// GetSPRole never returns null, so an unknown role id is cached too, as a role with a
			// null name and zero permissions.
			return GetItemCore(roleId, roleCache, GetSPRole);
		}

		private SPRole GetSPRole(int roleId)
		{
			SPRoleDefinition roleDefenition = GetRoleDefenition(roleId);

			if (roleDefenition != null)
			{
				return new SPRole
				{
					Id = roleId,
					Name = roleDefenition.Name,
					Permissions = (ulong)roleDefenition.BasePermissions
				};
			}
			return new SPRole
			{
				Id = roleId,
				Name = null,
				Permissions = 0UL
			};
		}

		private SPRoleDefinition GetRoleDefenition(int roleId)
		{
			try
			{
				// Role definitions are looked up on the root web only; GetById throws
				// ArgumentException for an unknown id.
				return site.Get().RootWeb.RoleDefinitions.GetById(roleId);
			}
			catch (ArgumentException e)
			{
				logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot find role defenition with id '{0}'.", roleId), e);
				return null;
			}
		}

		public static HashSet<RolePermissions> GetRolePermissions(ulong premissionsMask)
		{
			var result = new HashSet<RolePermissions>();
			// A zero mask returns an empty set at once.
			if (premissionsMask == 0)
				return result;

			foreach (var permission in EnumExtensions.GetValues<RolePermissions>())
			{
				// A flag is added only when all of its bits are set in the mask, so mask 0b0110
				// matches values 0b0010, 0b0100 and 0b0110 but not 0b0001; EmptyMask is skipped
				// because a zero value would match any mask.
				if ((permission != RolePermissions.EmptyMask) && ((premissionsMask & (ulong)permission) == (ulong)permission))
					result.Add(permission);
			}
			return result;
		}

		public SharePointGroup GetSharePointGroup(string groupId)
		{
			return GetItemCore(groupId, groupCache, GetSharePointGroupCore);
		}

		private SharePointGroup GetSharePointGroupCore(string groupId)
		{
			var result = new SharePointGroup(groupId);
			int id = -1;
			// Numeric ids are SharePoint group ids, with -1 giving a null login name; any other
			// string is tried as an encoded claim.
			if (int.TryParse(groupId, out id))
			{
				result.LoginName = id != -1 ? GetGroupLoginName(id) : null;
			}
			else
			{
				result.LoginName = TryGetClaimBasedLoginName(groupId);
			}
			return result;
		}

		public SharePointUser GetSharePointUser(string userId)
		{
			return GetItemCore(userId, userCache, GetSharePointUserCore);
		}

		public SharePointUser GetSharePointUser(int userId)
		{
			return GetSharePointUser(userId.ToString(CultureInfo.InvariantCulture));
		}

		private SharePointUser GetSharePointUserCore(string userId)
		{
			var result = new SharePointUser(userId);
			int id = -1;
			// Numeric ids go to the site's user lookup, and any other string is tried as an
			// encoded claim, which yields null if it is not one.
			result.LoginName = int.TryParse(userId, out id)
				? GetUserLoginName(id)
				: TryGetClaimBasedLoginName(userId);

			return result;
		}

		public SharePointPrincipal GetSharePointPrincipal(string principalId)
		{
			return GetItemCore(principalId, principalCache, GetSharePointPrincipalCore);
		}

		public SharePointPrincipal GetSharePointPrincipalCore(string principalId)
		{
			int id = -1;
			if (int.TryParse(principalId, out id))
			{
				// Numeric ids resolve to a typed principal object; other ids stay a plain
				// SharePointPrincipal whose login name comes from the claim decoder.
				return GetPrincipal(id);
			}

			return new SharePointPrincipal(principalId)
			{
				LoginName = TryGetClaimBasedLoginName(principalId)
			};
		}

		private SharePointPrincipal GetPrincipal(int id)
		{
			try
			{
				SPPrincipal principal = site.GetPrincipal(id);
				return CreatePrincipalObject(id, principal);
			}
			catch (PrincipalNotFoundException e)
			{
				logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot convert user id '{0}' to login name. Search in deleted user.", id), e);
				// The deleted-principal fallback stores the raw name without the friendly-name
				// mapping that GetUserLoginName applies.
				return new SharePointPrincipal(id.ToString(CultureInfo.InvariantCulture))
				{
					LoginName = site.FindDeletedPrincipalName(id)
				};
			}
		}

		private static SharePointPrincipal CreatePrincipalObject(int id, SPPrincipal source)
		{
			SharePointPrincipal result = null;
			string principalId = id.ToString(CultureInfo.InvariantCulture);
			// The concrete SharePoint type decides the model subtype, and any principal that is
			// neither user nor group becomes the base type.
			if (source is SPUser)
			{
				result = new SharePointUser(principalId);
			}
			else if (source is SPGroup)
			{
				result = new SharePointGroup(principalId);
			}
			else
			{
				result = new SharePointPrincipal(principalId);
			}
			result.LoginName = GetPrincipalName(source);
			return result;
		}

		public static string GetPrincipalName(SPPrincipal source)
		{
			return GetPrincipalName(source.LoginName);
		}

		private static string GetPrincipalName(string loginName)
		{
			// Only names containing '|' are treated as claims: the text after the last '|' is
			// looked up, so a name ending in "|true" becomes "Everyone", while an unmapped suffix
			// or a name without '|' is returned unchanged.
			if (string.IsNullOrEmpty(loginName) || !loginName.Contains('|'))
			{
				return loginName;
			}
			string friendlyName = loginName.Substring(loginName.LastIndexOf('|') + 1);
			if (!friendlyLoginNames.ContainsKey(friendlyName))
			{
				return loginName;
			}
			return friendlyLoginNames[friendlyName];
		}

		private static string TryGetClaimBasedLoginName(string source)
		{
			string result = null;
			try
			{
				// A string that is not an encoded claim gives null, not the input itself.
				if (!SPClaimProviderManager.IsEncodedClaim(source))
				{
					return result;
				}
				// Windows-issued claims are turned into an identifier, the other listed issuer
				// types use the claim value, any unlisted issuer type leaves null, and any
				// exception is logged and also gives null.
				switch (SPOriginalIssuers.GetIssuerType(SPClaimProviderManager.Local.DecodeClaim(source).OriginalIssuer))
				{
					case SPOriginalIssuerType.Unknown:
					case SPOriginalIssuerType.ClaimProvider:
					case SPOriginalIssuerType.Forms:
					case SPOriginalIssuerType.SecurityTokenService:
					case SPOriginalIssuerType.TrustedProvider:
						result = SPClaimProviderManager.Local.DecodeClaim(source).Value;
						break;
					case SPOriginalIssuerType.Windows:
						result = SPClaimProviderManager.Local.ConvertClaimToIdentifier(source);
						break;
				}
			}
			catch (Exception ex)
			{
				logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot try convert principal id '{0}' to claim based authentification.", source), ex);
			}
			return result;
		}

		private string GetUserLoginName(int id)
		{
			string result = null;
			try
			{
				result = GetPrincipalName(site.GetUser(id));
			}
			catch (PrincipalNotFoundException ex)
			{
				// The log level is set through PrincipalNotFoundLogLevel, and the deleted
				// principal's name still goes through the friendly-name mapping.
				logger.Log(PrincipalNotFoundLogLevel, string.Format(CultureInfo.InvariantCulture, "Cannot convert user id '{0}' to login name. Search in deleted user.", id), ex);
				result = GetPrincipalName(site.FindDeletedPrincipalName(id));
			}
			return result;
		}

		public T CreateAuditEvent<T>(SPAuditEntry spEntry)
			where T : SharePointAuditEvent, new()
		{
			return CreateAuditEvent<T>(spEntry, AuditLogUtils.ConvertType(spEntry.ItemType));
		}

		/// <summary>
		/// The user is resolved through the user cache, so every event from the same user shares
		/// one SharePointUser object.
		/// </summary>
		public T CreateAuditEvent<T>(SPAuditEntry spEntry, AuditEventItemType itemType)
			where T : SharePointAuditEvent, new()
		{
			var result = new T
			{
				Time = GetEventTime(spEntry),
				ItemId = spEntry.ItemId,
				User = GetSharePointUser(spEntry.UserId),
				SiteUrl = GetSiteUrl(),
				WebApplicationUrl = GetWebApplicationUrl(),
				ItemType = itemType
			};
			if (result.ItemType == AuditEventItemType.Site)
			{
				// Site-level events are reported against the root web, so consumers never see the
				// Site item type from this method.
				result.ItemId = GetRootWebId();
				result.ItemType = AuditEventItemType.Web;
			}
			return result;
		}

		public static DateTime GetEventTime(SPAuditEntry entry)
		{
			// SpecifyKind only tags the audit time as UTC and does not shift its value.
			return DateTime.SpecifyKind(entry.Occurred, DateTimeKind.Utc);
		}

		private static TValue GetItemCore<TKey, TValue>(TKey id, IDictionary<TKey, TValue> cache, Func<TKey, TValue> factory)
			where TValue : class
		{
			TValue result = null;
			// On a miss the factory result is stored even when it is null; if the factory throws,
			// nothing is cached and the exception reaches the caller.
			if (!cache.TryGetValue(id, out result))
			{
				result = factory(id);
				cache.Add(id, result);
			}
			else if (logger.IsTraceEnabled)
			{
				logger.TraceFormat(CultureInfo.InvariantCulture, "Use cache value of {0} with key {1}", typeof(TValue), id);
			}
			return result;
		}

		public void Dispose()
		{
			// The helper disposes the SiteWrapper passed to its constructor, so it owns that
			// wrapper.
			site.Dispose();
		}

		private static IDictionary<string, string> GetFriendlyLoginNames()
		{
			// Builds the friendly-name table once, through the static field initializer.
			return new Dictionary<string, string>
			{
				{ "true", "Everyone" },
				{ "windows", "NT AUTHORITY\\authenticated users" }
			};
		}
	}
}
