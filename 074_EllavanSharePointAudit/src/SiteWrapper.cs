/*
 * Wraps an SPSite with its SiteKey and resolves webs, users, groups and deleted principals by id
 * through the site and its root web. SharePoint lookup failures are logged at debug level. They
 * are then rethrown as the audit service's not-found exceptions, carrying the relevant keys but
 * not the original exception. The site's audit log trimming settings are read and written directly
 * on the wrapped site.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.SharePoint;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using EllaVan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Common.Logging;

namespace Ellavan.SharePoint.Audit
{
  internal sealed class SiteWrapper : ResourceWrapper<SPSite>
  {
    private static readonly ILog logger = SharePointLogManager.GetCurrentClassLogger();

    public SiteWrapper(SiteKey siteKey, SPSite site, bool owned)
      : base(site, owned)
    {
      Key = siteKey;
    }

    public SPWeb GetWebSite(Guid id)
    {
      try
      {
        return Get().OpenWeb(id);
      }
      catch (FileNotFoundException ex)
      {
        // OpenWeb reports an unknown id as FileNotFoundException, which becomes a
        // WebSiteNotFoundException keyed by the web id under this site.
        logger.Debug(string.Format(CultureInfo.InvariantCulture, "Cannot get web site with id '{0}'", id.ToString()), ex);
        throw new WebSiteNotFoundException(
          new WebSiteKey(id, Key),
          "Invalid web site id.");
      }
    }

    public SPUser GetUser(int id)
    {
      try
      {
        return Get().RootWeb.SiteUsers.GetByID(id);
      }
      catch (SPException ex)
      {
        logger.Debug(string.Format(CultureInfo.InvariantCulture, "Cannot get user with id '{0}'", id), ex);
        throw new PrincipalNotFoundException(
          Key,
          id,
          "Invalid user id");
      }
    }

    public string FindDeletedPrincipalName(int id)
    {
      //based on http://msdn.microsoft.com/en-us/library/ee537339.aspx

      var query =
        string.Format(CultureInfo.InvariantCulture,
        "<Where><And><Eq><FieldRef Name='Deleted' /><Value Type='Boolean'>{0}</Value></Eq>" +
                      "<Eq><FieldRef Name='ID' /><Value Type='Integer'>{1}</Value></Eq></And></Where>",
        1, id);

      // The CAML query selects the user information list entry whose Deleted field is 1 and whose
      // ID equals the argument; when no entry matches, null is returned.
      var queryTemporaryItem = new SPQuery { Query = query };
      var foundItem = Get().RootWeb.SiteUserInfoList.GetItems(queryTemporaryItem).Cast<SPListItem>().FirstOrDefault();
      return null == foundItem ? null : GetPrincipalName(foundItem);
    }

    private static string GetPrincipalName(SPListItem foundItem)
    {
      // Prefers the Name field's value when the list defines that field, otherwise the item's own
      // Name.
      if (foundItem.Fields.ContainsField("Name"))
      {
        return foundItem["Name"].ToString();
      }
      return foundItem.Name;
    }

    public SPGroup GetGroup(int id)
    {
      try
      {
        return Get().RootWeb.SiteGroups.GetByID(id);
      }
      catch (SPException ex)
      {
        logger.Debug(string.Format(CultureInfo.InvariantCulture,
          "Cannot get group with id '{0}'", id), ex);
        throw new PrincipalNotFoundException(
          Key,
          id,
          "Invalid group id");
      }
    }

    public SPPrincipal GetPrincipal(int id)
    {
      try
      {
        // Users are tried first, so an id valid for both a user and a group resolves to the user;
        // if the group lookup also fails, its PrincipalNotFoundException propagates.
        return GetUser(id);
      }
      catch (PrincipalNotFoundException)
      {
        return GetGroup(id);
      }
    }

    public SiteKey Key { get; private set; }


    public int AuditLogTrimmingRetention
    {
      get
      {
        return Get().AuditLogTrimmingRetention;
      }
      set
      {
        Get().AuditLogTrimmingRetention = value;
      }
    }

    public bool IsTrimLogEnabled
    {
      get
      {
        return Get().TrimAuditLog;
      }
      set
      {
        Get().TrimAuditLog = value;
      }
    }
  }
}
