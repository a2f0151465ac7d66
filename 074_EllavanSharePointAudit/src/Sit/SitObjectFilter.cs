/*
 * Decides, for each level of a SharePoint hierarchy, whether state-in-time collection should
 * process an object according to a SitConfiguration. Web applications and site collections are
 * matched by URL against include and exclude lists. The match tries every alternate access URL and
 * zone response URL of the web application. Central Administration is always processed, and
 * AllFarm is the fallback answer. Webs, lists and items are tested only against wildcard OmitUrls
 * patterns, and items also need CollectListItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Configuration;
using Ellavan.Spa.Common;

namespace Ellavan.SharePoint.Audit.Sit
{
  internal static class SitObjectFilter
  {
    private static readonly ILog logger = SharePointLogManager.GetCurrentClassLogger();

    public static bool NeedProcess(SPWebApplication webApplication, SitConfiguration config)
    {
      // Always process Central Admin
      if (webApplication.IsAdministrationWebApplication)
      {
          return true;
      }

      // Site collection names may be absolute URLs or paths; absolute ones are tested directly
      // here, and the rest are joined to each web application URL inside the loop.
      var names = webApplication.Sites.Names;

      // Check if we don't need to take Site Collections from all Farm and at least one SC to be included by user.
      if (!config.AllFarm && config.IncludeSiteCollections.Any())
      {
        // Consider only those SCs that are URLs.
        if (names.Where(x => IsAbsoluteUri(x)).Any(x => config.IncludeSiteCollections.Contains(x)))
        {
          // This include returns before the web application exclusion list is consulted.
          return true;
        }
      }

      // Then check URN.
      foreach (var url in GetUrls(webApplication))
      {
        // Each URL is checked for exclusion before inclusion, and the first URL that matches
        // either list decides; in AllFarm mode only exclusions are checked.
        if (config.ExcludeWebApplications.Contains(url))
        {
          return false;
        }

        if (!config.AllFarm)
        {  
          if (config.IncludeSiteCollections.Any())
          {
            var processSc = names.Select(x => GetSiteUrl(url, x)).Any(s => config.IncludeSiteCollections.Contains(s));
            if (processSc)
            {
              return true;
            }
          }
          
          if (config.IncludeWebApplications.Contains(url))
          {
            return true;
          }
        }
      }

      return config.AllFarm;
    }

    public static bool NeedProcess(SPSite site, SitConfiguration config)
    {
      var webApplication = site.WebApplication;
      
      // Always process Central Admin
      if (webApplication.IsAdministrationWebApplication)
      {
          return true;
      }

      // Then check excluded site collections.
      var url = site.Url;
      // Site exclusions are wildcard patterns, while the inclusions below use exact string
      // comparison.
      if (IsOmitByUrl(url, config.ExcludeSiteCollections))
      {
        return false;
      }

      // If all farm, it's sufficient to check SC URL.
      if (!config.AllFarm && config.IncludeSiteCollections.Contains(url))
      {
        return true;
      }

      // Check URNs.
      foreach (var scUrn in GetUrls(webApplication))
      {
        // Rebuilds the site URL under each web application URL, so entries written for any zone's
        // address still match.
        var scUrl = GetSiteUrl(scUrn, site.ServerRelativeUrl);

        if (IsOmitByUrl(scUrl, config.ExcludeSiteCollections))
        {
          return false;
        }

        if (!config.AllFarm)
        {
          if (config.IncludeWebApplications.Contains(scUrn))
          {
            return true;
          }

          if (config.IncludeSiteCollections.Contains(scUrl))
          {
            return true;
          }
        }
      }

      return config.AllFarm;
    }

    public static bool NeedProcess(SPWeb web, SitConfiguration config)
    {
      if (IsOmitByUrl(web.Url, config.OmitUrls))
      {
        return false;
      }

      return true;
    }

    public static bool NeedProcess(SPList list, SitConfiguration config)
    {
      // Hidden lists are never processed, whatever the configuration says.
      if (list.Hidden)
      {
        return false;
      }

      // The default view URL stands in for the list's URL when matching omit patterns.
      if (IsOmitByUrl(list.DefaultViewUrl, config.OmitUrls))
      {
        return false;
      }

      return true;
    }

    public static bool NeedProcess(SPListItem listItem, SitConfiguration config)
    {
      if (!config.CollectListItems)
      {
        return false;
      }

      if (IsOmitByUrl(listItem.Url, config.OmitUrls))
      {
        return false;
      }

      return true;
    }

    private static bool IsOmitByUrl(string url, ICollection<string> omits)
    {
      // An empty omit collection matches nothing, so the object is kept.
      return omits.Any(i => i.IsMatchWildcard(url));
    }

    private static HashSet<string> GetUrls(SPWebApplication app)
    {
      // Combines the alternate access URLs with the response URL for every zone; the HashSet then
      // drops duplicates using ordinal, case-sensitive string comparison.
      var urnList = new List<string>();
      foreach (SPAlternateUrl alternateUrl in app.AlternateUrls)
      {
        urnList.Add(alternateUrl.Uri.AbsoluteUri.GetUrlWithoutLastSlash());
      }

      foreach (var zone in EnumExtensions.GetValues<SPUrlZone>())
      {
        urnList.Add(app.GetResponseUri(zone).AbsoluteUri.GetUrlWithoutLastSlash());
      }

      var urls = new HashSet<string>(urnList);

      return urls;
    }

    private static string GetSiteUrl(string webAppUrl, string siteUrl)
    {
      var url = new Uri(new Uri(webAppUrl), siteUrl);
      return url.ToString().TrimEnd('/');
    }

    private static bool IsAbsoluteUri(string url)
    {
      if (string.IsNullOrEmpty(url))
      {
        return false;
      }

      return Uri.IsWellFormedUriString(url, UriKind.Absolute);
    }
  }
}
