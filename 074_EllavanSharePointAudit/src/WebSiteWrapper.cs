/*
 * Wraps an SPWeb with its WebSiteKey and looks up its lists by id, reporting any lookup failure as
 * ListNotFoundException keyed by the list id under this web.
 */
using System;
using System.Globalization;
using Microsoft.SharePoint;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using EllaVan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;

namespace Ellavan.SharePoint.Audit
{
  internal sealed class WebSiteWrapper : ResourceWrapper<SPWeb>
  {
    public WebSiteWrapper(WebSiteKey webSiteKey, SPWeb webSite, bool owned)
      : base(webSite, owned)
    {
      Key = webSiteKey;
    }

    public SPList GetList(Guid id, bool includeRootFolder)
    {
      try
      {
        var listCollection = Get().Lists;
        // Set on the web's list collection before indexing, so the returned list is loaded with or
        // without its root folder as requested.
        listCollection.IncludeRootFolder = includeRootFolder;
        return listCollection[id];
      }
      catch (ArgumentException)
      {
        throw new ListNotFoundException(
          new ListKey(id, Key),
          "Invalid list id");
      }
      catch (SPException ex)
      {
        // Here SharePoint's own message is kept in the exception text, unlike the unknown-id case.
        throw new ListNotFoundException(
          new ListKey(id, Key),
          string.Format(CultureInfo.InvariantCulture, "Cannot retrieve a list. Details: {0}", ex.Message));
      }
    }

    public WebSiteKey Key { get; private set; }
  }
}
