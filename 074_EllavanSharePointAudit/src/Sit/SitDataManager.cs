using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Administration.Claims;
using Microsoft.SharePoint.Utilities;
using EllaVan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Diagnostics;
using Ellavan.Spa.Common;
using Common.Logging;
using Ellavan.Spa.Common.Helpers;

namespace Ellavan.SharePoint.Audit.Sit
{
    /// <summary>
    /// Holds no SharePoint objects between calls; its only instance state is the configuration and
    /// the lazily created share-by-link provider, so one instance can serve successive calls that
    /// walk down from farm to list items.
    /// </summary>
    internal class SitDataManager
    {
        private static readonly ILog logger = SharePointLogManager.GetCurrentClassLogger();

        /// <summary>
        /// Maps a bare login name, after any provider prefix is removed, to a fixed SID;
        /// FormatUserPolicyName turns a match into the SID string, and GetPrincipal turns a match
        /// into a Principal that carries only the SID bytes.
        /// </summary>
        private static readonly Dictionary<string, SecurityIdentifier> knownLoginNames =
            new Dictionary<string, SecurityIdentifier>
                {
                    {"true", new SecurityIdentifier("S-1-1-0")},
                    {"windows", new SecurityIdentifier("S-1-5-11")}
                };

        /// <summary>
        /// Compared with SPUser.Sid as a string in GetPrincipal to set IsSystem on principals whose
        /// login name starts with SHAREPOINT\.
        /// </summary>
        private static readonly string SystemAccountSid = "S-1-0-0";

        #region ctor

        /// <summary>
        /// Passed to every SitObjectFilter.NeedProcess call and read for RowLimit, CollectListItems
        /// and CollectSharingByLink, so it controls which objects are collected and how large each
        /// list query page is.
        /// </summary>
        private readonly Services.Interfaces.StateInTime.Configuration.SitConfiguration config;

        public SitDataManager(Services.Interfaces.StateInTime.Configuration.SitConfiguration config)
        {
            this.config = config;
        }

        #endregion

        /// <summary>
        /// HasFeature looks up this id in the site's Features collection; the result is stored as
        /// RestrictLimitedAccessPermissions on each site collection.
        /// </summary>
        private readonly Guid RestrictLimitedAccessPermissionsFeatureId = new Guid("7c637b23-06c4-472d-9a9a-7c175762c5c4");
       

        #region Farms

        /// <summary>
        /// Always describes SPFarm.Local, the farm the current process is joined to.
        /// </summary>
        public Services.Interfaces.StateInTime.Objects.STFarm GetFarm()
        {
            return GetFarm(SPFarm.Local);
        }

        /// <summary>
        /// The farm's Url is left empty, unlike web applications, whose Url comes from their
        /// Default zone.
        /// </summary>
        private Services.Interfaces.StateInTime.Objects.STFarm GetFarm(SPFarm farm)
        {
            Services.Interfaces.StateInTime.Objects.STFarm result = new Services.Interfaces.StateInTime.Objects.STFarm
                                                                        {
                                                                            Id = farm.Id, 
                                                                            Name = farm.DisplayName, 
                                                                            Url = String.Empty
                                                                        };

            // Both flags default to false when the property bag lacks the key or holds a value
            // that is not a boolean.
            result.GuestSharingEnabled = GetFarmProperty(farm, "GuestSharingEnabled");
            result.GuestSharingUIEnabled = GetFarmProperty(farm, "SPO-GuestSharingUIEnabled");

            // The default service account becomes an AdUser with Id -1 and a SiteKey made of two
            // empty GUIDs, because it belongs to no site collection or web application.
            SPProcessAccount serviceAccount = farm.DefaultServiceAccount;
            if (serviceAccount != null)
            {
                Services.Interfaces.StateInTime.Objects.Principals.AdUser farmAccount
                    = new Services.Interfaces.StateInTime.Objects.Principals.AdUser
                          {
                              Id = -1, 
                              SourceId = new SiteKey(Guid.Empty, Guid.Empty)
                          };
                // The SID is copied into a buffer sized by BinaryLength, the form in which every
                // principal SID is stored by this class.
                byte[] sid = new byte[serviceAccount.SecurityIdentifier.BinaryLength];
                serviceAccount.SecurityIdentifier.GetBinaryForm(sid, 0);
                farmAccount.Sid = sid;
                farmAccount.Name = serviceAccount.LookupName();

                result.FarmAccount = farmAccount;
            }
            return result;
        }

        /// <summary>
        /// bool.TryParse accepts "True" or "false" in any letter case, so a stored "true" gives
        /// true, while "yes" or "1" fails to parse and gives false, the same as a missing key.
        /// </summary>
        private static bool GetFarmProperty(SPFarm farm, string propName)
        {
            if(!farm.Properties.ContainsKey(propName))
            {
                return false;
            }
            bool value;
            if(!bool.TryParse(farm.Properties[propName].ToString(), out value))
            {
                return false;
            }
            return value;
        }
        #endregion

        #region WebApp

        /// <summary>
        /// Enumerates web applications of the local farm that pass the filter and converts each
        /// with GetWebApplication; the list is built at once, so the SharePoint objects are read
        /// before returning.
        /// </summary>
        public ICollection<Services.Interfaces.StateInTime.Objects.STWebApplication> GetWebApplications()
        {
            return (from w in GetWebApplications(SPFarm.Local) select GetWebApplication(w)).ToList();
        }

        /// <summary>
        /// Collects identity, rights mask, application pool account, alternate and public URLs,
        /// policy roles, zone policies and the zones that have IIS settings.
        /// </summary>
        private static Services.Interfaces.StateInTime.Objects.STWebApplication GetWebApplication(SPWebApplication app)
        {
            Services.Interfaces.StateInTime.Objects.STWebApplication result = new Services.Interfaces.StateInTime.Objects.STWebApplication
                                                                                  {
                                                                                      Id = app.Id, 
                                                                                      Name = app.DisplayName, 
                                                                                      Url = GetUrl(app), 
                                                                                      IsCentralAdministration = app.IsAdministrationWebApplication,
                                                                                      Permissions = GetWebAppPermissions(app)
                                                                                  };
            
            // The application pool account is stored as an AdUser with Id -1 and a SiteKey whose
            // site part is empty and whose web application part is this application's id.
            SPManagedAccount managedAccount = app.ApplicationPool.ManagedAccount;
            if (managedAccount != null)
            {
                Services.Interfaces.StateInTime.Objects.Principals.AdUser account 
                    = new Services.Interfaces.StateInTime.Objects.Principals.AdUser
                          {
                              Id = -1, 
                              SourceId = new SiteKey(Guid.Empty, app.Id)
                          };
                byte[] sid = new byte[managedAccount.Sid.BinaryLength];
                managedAccount.Sid.GetBinaryForm(sid, 0);
                account.Sid = sid;
                account.Name = managedAccount.Username;
                result.ManagedAccount = account;
            }

            // This is a deferred query: it is enumerated once by Assign and again to collect the
            // policy role ids, so PolicyRoles is read twice.
            IEnumerable<Services.Interfaces.PermissionPolicyData> permissionsPolicies = GetWebAppPermissionsPolicies(app);

            result.AlternateUrls.Assign(GetWebAppAlternateUrl(app));
            result.PublicUrls.Assign(GetPublicUrls(app));
            result.PermissionPolicies.Assign(permissionsPolicies);
            // The ids of the web application's policy roles act as a filter, so user policies only
            // keep role bindings that point at one of these roles.
            result.ZonePolicies.Assign(GetWebAppZonePolicies(app, permissionsPolicies.Select(p => p.Id).ConvertToHashSet()));
            result.ActiveZones.Assign(GetActiveZones(app).ConvertToHashSet());
            return result;
        }

       
        /// <summary>
        /// Uses the Default zone's response URI in absolute form with any trailing slash removed;
        /// GetWebApplication uses it as the web application's Url.
        /// </summary>
        public static string GetUrl(SPWebApplication app)
        {
            return  app.GetResponseUri(SPUrlZone.Default).AbsoluteUri.GetUrlWithoutLastSlash();
        }

        /// <summary>
        /// The web application's rights mask is converted into the service's RolePermissions flags
        /// by SharePointTypesConverter.
        /// </summary>
        private static RolePermissions GetWebAppPermissions(SPWebApplication app)
        {
            return SharePointTypesConverter.ConvertType(app.RightsMask);
        }

        /// <summary>
        /// Yields one AlternateUrl for each SPUrlZone enum value, pairing that zone's response URI
        /// with the converted zone; the sequence is deferred and reads the application again each
        /// time it is enumerated.
        /// </summary>
        public static IEnumerable<AlternateUrl> GetPublicUrls(SPWebApplication app)
        {
            return EnumExtensions.GetValues<SPUrlZone>().Select(z => new AlternateUrl(app.GetResponseUri(z).AbsoluteUri.GetUrlWithoutLastSlash(), SharePointTypesConverter.ConvertType(z)));
        }
                                                          
    
        /// <summary>
        /// Unlike GetPublicUrls, this lists every entry in the alternate access mapping collection,
        /// so a zone may appear more than once or not at all.
        /// </summary>
        private static IEnumerable<AlternateUrl> GetWebAppAlternateUrl(SPWebApplication app)
        {
            return app.AlternateUrls.Select(u => GetAlternateUrl(u));
        }

        private static AlternateUrl GetAlternateUrl(SPAlternateUrl url)
        {
            return new AlternateUrl(url.Uri.AbsoluteUri.GetUrlWithoutLastSlash(), SharePointTypesConverter.ConvertType(url.UrlZone));
        }

        /// <summary>
        /// Deferred projection of each policy role into PermissionPolicyData; callers that
        /// enumerate it more than once re-read PolicyRoles.
        /// </summary>
        private static IEnumerable<Services.Interfaces.PermissionPolicyData> GetWebAppPermissionsPolicies(SPWebApplication app)
        {
            return app.PolicyRoles.Cast<SPPolicyRole>().Select(p => GetPermissionPolicy(p));
        }

        /// <summary>
        /// Grant and deny masks are converted separately, and the site admin and site auditor flags
        /// are carried over as they are.
        /// </summary>
        private static Services.Interfaces.PermissionPolicyData GetPermissionPolicy(SPPolicyRole policy)
        {
            return new Services.Interfaces.PermissionPolicyData(policy.Id, policy.Name)
                       {
                           GrantPermissions = SharePointTypesConverter.ConvertType(policy.GrantRightsMask),
                           DenyPermissions = SharePointTypesConverter.ConvertType(policy.DenyRightsMask),
                           IsSiteAdmin = policy.IsSiteAdmin,
                           IsSiteAuditor = policy.IsSiteAuditor
                       };
        }

        /// <summary>
        /// A zone counts as active only when the web application has IIS settings for it, which is
        /// the same test GetWebAppZonePolicies uses before adding a zone's policies.
        /// </summary>
        private static IEnumerable<UrlZone> GetActiveZones(SPWebApplication app)
        {
            List<UrlZone> zones = new List<UrlZone>();
            foreach (KeyValuePair<SPUrlZone, SPIisSettings> settings in app.IisSettings)
            {
                zones.Add(SharePointTypesConverter.ConvertType(settings.Key));
            }
            return zones;
        }

        /// <summary>
        /// Builds a dictionary keyed by zone: an AllZones entry from the application-wide policies,
        /// plus one entry for each SPUrlZone that has a policy collection and IIS settings.
        /// </summary>
        private static IDictionary<UrlZone, Services.Interfaces.ZonePolicy> GetWebAppZonePolicies(SPWebApplication app, HashSet<Guid> permissionPolicies)
        {
            IDictionary<UrlZone, Services.Interfaces.ZonePolicy> result = new Dictionary<UrlZone, Services.Interfaces.ZonePolicy>();

            SPPolicyCollection allZone = app.Policies;
            if (!IsEmptyPolicies(allZone))
            {
                // The web-application-wide policies are stored under UrlZone.AllZones with
                // AnonymousAllowedState.NotSupported, because they belong to no single IIS zone.
                result.Add(GetAllZonesPolicies(allZone,UrlZone.AllZones, permissionPolicies));
            }

            // A zone whose policies exist but that has no IIS settings is left out, since its
            // anonymous state is taken from those settings.
            foreach (SPUrlZone zone in EnumExtensions.GetValues<SPUrlZone>())
            {
                SPPolicyCollection policies = app.ZonePolicies(zone);

                SPIisSettings iisSettings;
                if (!IsEmptyPolicies(policies) && app.IisSettings.TryGetValue(zone, out iisSettings))
                {
                    result.Add(GetZonePolicies(policies, SharePointTypesConverter.ConvertType(zone), permissionPolicies, iisSettings));
                }
            }

            return result;
        }

        /// <summary>
        /// Overload for the application-wide policies, which have no IIS settings to read anonymous
        /// access from.
        /// </summary>
        private static KeyValuePair<UrlZone, Services.Interfaces.ZonePolicy> GetAllZonesPolicies(SPPolicyCollection policies, UrlZone zone, HashSet<Guid> permissionPolicies)
        {
            Services.Interfaces.AnonymousAllowedState isAllonymousAllowed = Services.Interfaces.AnonymousAllowedState.NotSupported;
            return GetZonePolicies(policies, zone, permissionPolicies, isAllonymousAllowed);
        }

        /// <summary>
        /// Anonymous access for a concrete zone is Enabled or Disabled according to that zone's IIS
        /// AllowAnonymous flag.
        /// </summary>
        private static KeyValuePair<UrlZone, Services.Interfaces.ZonePolicy> GetZonePolicies(SPPolicyCollection policies, UrlZone zone, HashSet<Guid> permissionPolicies, SPIisSettings iisSettings)
        {
            Services.Interfaces.AnonymousAllowedState isAllonymousAllowed 
                = iisSettings.AllowAnonymous ? Services.Interfaces.AnonymousAllowedState.Enabled : Services.Interfaces.AnonymousAllowedState.Disabled;
            return GetZonePolicies(policies, zone, permissionPolicies, isAllonymousAllowed);
        }

        /// <summary>
        /// Common path for both overloads: it converts the anonymous policy, stores the given
        /// anonymous state, then fills the user policies from the same collection.
        /// </summary>
        private static KeyValuePair<UrlZone, Services.Interfaces.ZonePolicy> GetZonePolicies(SPPolicyCollection policies, UrlZone zone, HashSet<Guid> permissionPolicies, Services.Interfaces.AnonymousAllowedState isAnonymousAllowed)
        {
            KeyValuePair<UrlZone, Services.Interfaces.ZonePolicy> result = new KeyValuePair<UrlZone, Services.Interfaces.ZonePolicy>(
                zone,
                new Services.Interfaces.ZonePolicy
                    {
                        AnonymousPolicy = SharePointTypesConverter.ConvertType(policies.AnonymousPolicy), 
                        IsAnonymousAllowed = isAnonymousAllowed
                    });

            result.Value.UserPolicies.Assign(GetUserPolicies(policies, permissionPolicies));

            return result;
        }

        /// <summary>
        /// Only a null collection counts as empty here; a collection with no entries still produces
        /// a zone entry with no user policies.
        /// </summary>
        private static bool IsEmptyPolicies(SPPolicyCollection policies)
        {
            return policies == null;
        }

        private static IEnumerable<Services.Interfaces.UserPolicy> GetUserPolicies(SPPolicyCollection policies, HashSet<Guid> permissionPolicies)
        {
            return policies.Cast<SPPolicy>().Select(i => GetUserPolicy(i, permissionPolicies));
        }

        /// <summary>
        /// Display and user names both go through FormatUserPolicyName; role bindings whose id is
        /// not in permissionPolicies are dropped.
        /// </summary>
        private static Services.Interfaces.UserPolicy GetUserPolicy(SPPolicy policy, HashSet<Guid> permissionPolicies)
        {
            Services.Interfaces.UserPolicy userPolicy = new Services.Interfaces.UserPolicy(FormatUserPolicyName(policy.DisplayName), FormatUserPolicyName(policy.UserName))
                                            {
                                                IsSystemUser = policy.IsSystemUser
                                            };
            userPolicy.PermissionPolicies.Assign(policy.PolicyRoleBindings.Cast<SPPolicyRole>().Where(i => permissionPolicies.Contains(i.Id)).Select(i => i.Id));
            return userPolicy;
        }

        /// <summary>
        /// After the provider part is removed, a name found in knownLoginNames is replaced by that
        /// SID's string form, so a stripped name of "true" returns "S-1-1-0"; any other name is
        /// returned as stripped.
        /// </summary>
        private static string FormatUserPolicyName(string name)
        {
            string result = SharePointUtils.RemoveProviderPartFromLoginName(name);
            if (knownLoginNames.ContainsKey(result))
            {
                result = knownLoginNames[result].Value;
            }
            return result;
        }

        /// <summary>
        /// Walks every SPWebService among the farm services and every web application each one
        /// holds; the outer ToList reads all collections before the inner loops start.
        /// </summary>
        private List<SPWebApplication> GetWebApplications(SPFarm farm)
        {
            List<SPWebApplication> result = new List<SPWebApplication>();
            foreach (SPWebApplicationCollection collection in farm.Services.OfType<SPWebService>().Select(s => s.WebApplications).ToList())
            {
                foreach (SPWebApplication next in collection)
                {
                    if (SitObjectFilter.NeedProcess(next, config))
                    {
                        result.Add(next);
                    }
                }
            }
            return result;
        }
        #endregion

        #region SiteCollection

        /// <summary>
        /// Throws through GetWebApplication when the id does not resolve to a web application in
        /// the local farm.
        /// </summary>
        public ICollection<Services.Interfaces.StateInTime.Objects.STSiteCollection> GetSiteCollections(Guid webApp)
        {
            List<Services.Interfaces.StateInTime.Objects.STSiteCollection> result = new List<Services.Interfaces.StateInTime.Objects.STSiteCollection>();
            // Each SPSite from the Sites collection is disposed by the using block, including
            // sites that the filter skips, because the continue runs inside it.
            foreach (SPSite site in GetWebApplication(webApp).Sites)
            {
                using(site)
                {
                    // Filtered sites are skipped before any lock status or feature lookup is made
                    // on them.
                    if (!SitObjectFilter.NeedProcess(site, config))
                    {
                        continue;
                    }
                    Services.Interfaces.StateInTime.Objects.STSiteCollection siteInfo;
                    // Sites whose conversion fails outright are left out of the result; sites
                    // whose details fail still appear with partial data.
                    if(TryGetSiteCollection(site, webApp, out siteInfo))
                    {
                        result.Add(siteInfo);    
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Has two levels of error handling: a failure while building the key, reading lock status
        /// or checking the feature returns false with a null result, while a later failure only
        /// logs and keeps the object.
        /// </summary>
        private bool TryGetSiteCollection(SPSite site, Guid webApp, out Services.Interfaces.StateInTime.Objects.STSiteCollection siteCollection)
        {
            try
            {
                SiteKey key = new SiteKey(site.ID, webApp);
                Services.Interfaces.StateInTime.Common.LockStatus lockStatus = GetSiteLockStatus(site);
                siteCollection = new Services.Interfaces.StateInTime.Objects.STSiteCollection
                             {
                                 Id = key, 
                                 Url = site.Url,
                                 LockStatus = lockStatus,
                                 RestrictLimitedAccessPermissions = HasFeature(site, RestrictLimitedAccessPermissionsFeatureId)
                             };


                try
                {
                    // A blocked or unreadable site gets only its key, URL, lock status and feature
                    // flag; name, root web, share-by-link flag and administrators stay unset.
                    if (lockStatus == Services.Interfaces.StateInTime.Common.LockStatus.NoAccess
                        || lockStatus == Services.Interfaces.StateInTime.Common.LockStatus.Unknown)
                    {
                        // site blocked
                        // cannot get info about site collection
                    }
                    else
                    {
                        // If any of these reads throws, the ones already set are kept and the
                        // inner catch logs the error, so the returned object may be partly filled.
                        siteCollection.Name = site.RootWeb.Title;
                        siteCollection.RootSite = GetRootWeb(site, key);
                        siteCollection.ShareByLinkEnabled = GetSiteShareByLinkEnabled(site);
                        siteCollection.Administrators.Assign(GetSiteAdministrators(site, key));
                    }
                }
                catch (Exception ex)
                {
                    logger.ErrorFormat("Error get site collection, id = {0}, {1}", site.ID, ex);
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.ErrorFormat("Unexpected error get site collection, id = {0}, {1}", site.ID, ex);
                siteCollection = null;
                return false;
            }
        }

        /// <summary>
        /// The feature counts as present when the site's feature collection returns an entry for
        /// the id.
        /// </summary>
        private static bool HasFeature(SPSite site, Guid featureId)
        {
            return site.Features[featureId] != null;
        }
        
        /// <summary>
        /// Administrators are read from the root web and mapped with GetPrincipal under the site's
        /// key.
        /// </summary>
        private static IEnumerable<Services.Interfaces.StateInTime.Objects.Principals.Principal> GetSiteAdministrators(SPSite site, SiteKey key)
        {
            List<Services.Interfaces.StateInTime.Objects.Principals.Principal> adminList = new List<Services.Interfaces.StateInTime.Objects.Principals.Principal>();
            foreach (SPUser spUser in site.RootWeb.SiteAdministrators)
            {
                adminList.Add(GetPrincipal(spUser, key));
            }
            return adminList;
        }

        #endregion

        #region Roles

        /// <summary>
        /// Produces one Level for each role definition of the web, keyed by the web, and logs each
        /// one at debug level with its mask.
        /// </summary>
        private static IEnumerable<Services.Interfaces.StateInTime.Common.Level> GetWebLevels(SPWeb web, Services.Interfaces.WebSiteKey key)
        {
            List<Services.Interfaces.StateInTime.Common.Level> levelList = new List<Services.Interfaces.StateInTime.Common.Level>();
            foreach (SPRoleDefinition role in web.RoleDefinitions)
            {
                Services.Interfaces.StateInTime.Common.Level roledef = GetLevel(role, key);
                logger.DebugFormat("Get level: web = {0}, id = {1}, name = {2}, mask = {3}", web.Url, roledef.Id, roledef.Name, roledef.Mask);
                levelList.Add(roledef);
            }
            return levelList;
        }

        /// <summary>
        /// The level id is the role definition id, which is what RoleAssignment.LevelId refers to
        /// in GetRoleAssignment.
        /// </summary>
        private static Services.Interfaces.StateInTime.Common.Level GetLevel(SPRoleDefinition role, Services.Interfaces.WebSiteKey key)
        {
            return new Services.Interfaces.StateInTime.Common.Level
                       {
                           Id = role.Id, 
                           Name = role.Name,
                           SourceId = key,
                           Mask = ConvertPermissions(role.BasePermissions)
                       };
        }

        #endregion

        #region Principal

        /// <summary>
        /// Reads the users of the site collection through the web, so the same principals are
        /// returned from any web of the collection; GetWebSite calls it only for root webs.
        /// </summary>
        private static IEnumerable<Services.Interfaces.StateInTime.Objects.Principals.Principal> GetWebPrincipals(SPWeb web, SiteKey key)
        {
            List<Services.Interfaces.StateInTime.Objects.Principals.Principal> principals = new List<Services.Interfaces.StateInTime.Objects.Principals.Principal>();
            foreach (SPUser user in web.SiteUsers)
            {
                principals.Add(GetPrincipal(user, key));
            }
            return principals;
        }

        /// <summary>
        /// Each group carries its members, mapped with GetPrincipal under the same site key, so a
        /// user can appear both here and in GetWebPrincipals.
        /// </summary>
        private static IEnumerable<Services.Interfaces.StateInTime.Objects.Principals.SharePointGroup> GetSharePointGroups(SPWeb web, SiteKey key)
        {
            List<Services.Interfaces.StateInTime.Objects.Principals.SharePointGroup> groups = new List<Services.Interfaces.StateInTime.Objects.Principals.SharePointGroup>();
            foreach (SPGroup group in web.SiteGroups)
            {
                groups.Add(GetGroup(group, key));
            }
            return groups;
        }

        private static Services.Interfaces.StateInTime.Objects.Principals.SharePointGroup GetGroup(SPGroup group, SiteKey key)
        {
            Services.Interfaces.StateInTime.Objects.Principals.SharePointGroup g = new Services.Interfaces.StateInTime.Objects.Principals.SharePointGroup
                                                                                       {
                                                                                           Id = group.ID,
                                                                                           Name = group.Name,
                                                                                           SourceId = key
                                                                                       };
            foreach (SPUser spUser in group.Users)
            {
                g.Members.Add(GetPrincipal(spUser, key));
            }
            return g;
        }

        /// <summary>
        /// Starts from an ExternalPrincipal named by the raw login name and replaces it by type; if
        /// decoding throws, the warning is logged and whatever principal was assigned so far is
        /// kept.
        /// </summary>
        private static Services.Interfaces.StateInTime.Objects.Principals.Principal GetPrincipal(SPUser spUser, SiteKey key)
        {
            string loginName = spUser.LoginName;

            Services.Interfaces.StateInTime.Objects.Principals.Principal principal = new Services.Interfaces.StateInTime.Objects.Principals.ExternalPrincipal
                                                                                         {
                                                                                             Name = loginName
                                                                                         };
            try
            {
                // Claim-encoded names are classified by the original issuer; issuer types not
                // listed in the switch leave the ExternalPrincipal with the raw login name.
                if (SPClaimProviderManager.IsEncodedClaim(loginName))
                {
                    SPClaim claim = SPClaimProviderManager.Local.DecodeClaim(loginName);
                    SPOriginalIssuerType issuerType = SPOriginalIssuers.GetIssuerType(claim.OriginalIssuer);
                    switch (issuerType)
                    {
                        case SPOriginalIssuerType.Unknown:
                        case SPOriginalIssuerType.ClaimProvider:
                        case SPOriginalIssuerType.Forms: //FBA (Not Identity Federation Authentication)
                        case SPOriginalIssuerType.SecurityTokenService:
                        case SPOriginalIssuerType.TrustedProvider:
                            // For non-Windows issuers the name becomes the decoded claim value,
                            // and the principal stays an ExternalPrincipal.
                            principal.Name = SPClaimProviderManager.Local.DecodeClaim(loginName).Value;
                            break;
                        case SPOriginalIssuerType.Windows:
                            string name;
                            byte[] sid;
                            // A Windows claim whose type contains groupsid carries a SID string as
                            // its value, so the SID is converted to bytes and the name left empty;
                            // any other Windows claim keeps its value as name and has no SID.
                            if (claim.ClaimType.Contains("groupsid")) // may be only "groupsid"
                            {
                                name = string.Empty;
                                sid = GetBinarySid(claim.Value);
                            }
                            else
                            {
                                name = claim.Value;
                                sid = null;
                            }
                            // Whether the principal becomes an AdGroup or an AdUser comes from
                            // SPUser.IsDomainGroup, not from the claim type.
                            if (spUser.IsDomainGroup)
                            {
                                principal = new Services.Interfaces.StateInTime.Objects.Principals.AdGroup
                                                {
                                                    Name = name,
                                                    Sid = sid
                                                };
                            }
                            else
                            {
                                principal = new Services.Interfaces.StateInTime.Objects.Principals.AdUser
                                                {
                                                    Name = name,
                                                    Sid = sid
                                                };
                            }
                            break;
                    }
                }
                else
                {
                    // Names without a claim encoding are split three ways: SHAREPOINT\ accounts
                    // become SharePointUser, domain groups AdGroup, everything else AdUser, all
                    // named by the full login name.
                    if (principal.Name.StartsWith(@"SHAREPOINT\"))
                    {
                        principal = new Services.Interfaces.StateInTime.Objects.Principals.SharePointUser
                                        {
                                            Name = loginName,
                                            IsSystem = spUser.Sid == SystemAccountSid
                                        };
                    }
                    else if (spUser.IsDomainGroup)
                    {
                        principal = new Services.Interfaces.StateInTime.Objects.Principals.AdGroup
                                        {
                                            Name = loginName
                                        };
                    }
                    else
                    {
                        principal = new Services.Interfaces.StateInTime.Objects.Principals.AdUser
                                        {
                                            Name = loginName
                                        };
                    }
                }
            }
            catch (Exception ex)
            {
                logger.WarnFormat("Error check principal name = {0}; {1}", loginName, ex);
            }

            // A final name found in knownLoginNames replaces the principal with a base Principal
            // holding only that SID and no name; a groupsid claim has an empty name and never
            // matches.
            if (knownLoginNames.ContainsKey(principal.Name))
            {
                byte[] sid = new byte[knownLoginNames[principal.Name].BinaryLength];
                knownLoginNames[principal.Name].GetBinaryForm(sid, 0);
                principal = new Services.Interfaces.StateInTime.Objects.Principals.Principal
                                {
                                    Sid = sid
                                };
            }
            // Id and SourceId are set after every replacement above, so each principal type
            // carries the SharePoint user id and site key.
            principal.Id = spUser.ID;
            principal.SourceId = key;

            return principal;
        }

        /// <summary>
        /// The SecurityIdentifier constructor throws on a string that is not a valid SID; in
        /// GetPrincipal that exception is caught and logged.
        /// </summary>
        private static byte[] GetBinarySid(string str)
        {
            SecurityIdentifier sid = new SecurityIdentifier(str);
            byte[] binForm = new byte[sid.BinaryLength];
            sid.GetBinaryForm(binForm, 0);
            return binForm;
        }

        #endregion
      
        /// <summary>
        /// The root web's key is nested in the site key, matching how GetWebSite builds WebSiteKey
        /// for each web.
        /// </summary>
        private static Services.Interfaces.WebSiteKey GetRootWeb(SPSite site, SiteKey key)
        {
            return new Services.Interfaces.WebSiteKey(site.RootWeb.ID, key);
        }

        /// <summary>
        /// Resolves the id against the local farm and throws WebApplicationNotFoundException when
        /// it is unknown or refers to another kind of farm object.
        /// </summary>
        private static SPWebApplication GetWebApplication(Guid webApp)
        {
            SPWebApplication result = SPFarm.Local.GetObject(webApp) as SPWebApplication;
            if (result == null)
            {
                throw new WebApplicationNotFoundException(webApp, "Invalid web application id.");
            }
            return result;
        }

        #region Webs

        /// <summary>
        /// Returns an empty list when the site's lock status is NoAccess or Unknown; otherwise it
        /// lists webs from the flat AllWebs info and falls back to a recursive walk when that list
        /// looks inconsistent.
        /// </summary>
        public ICollection<Services.Interfaces.StateInTime.Objects.STWebSite> GetWebSites(SiteKey site)
        {
            List<Services.Interfaces.StateInTime.Objects.STWebSite> result = new List<Services.Interfaces.StateInTime.Objects.STWebSite>();
            using (SPSite spSite = new SPSite(site.Id))
            {
                string siteUri = spSite.Url;

                Services.Interfaces.StateInTime.Common.LockStatus lockStatus = GetSiteLockStatus(spSite);

                if (!(lockStatus == Services.Interfaces.StateInTime.Common.LockStatus.NoAccess || lockStatus == Services.Interfaces.StateInTime.Common.LockStatus.Unknown))
                {
                    bool isRootGotFirst = false;
                    bool isListRecursive = false;
                    // Ids are read from WebsInfo first and each web is opened and disposed one at
                    // a time, so at most one SPWeb from this loop is open.
                    foreach (Guid guid in from i in spSite.AllWebs.WebsInfo select i.Id)
                    {
                        using (SPWeb web = spSite.OpenWeb(guid))
                        {
                            // Only one web should have no parent; for example, if the ids give
                            // root, child, and then a second web with an empty parent, the loop
                            // stops at the second root and the recursive walk is used.
                            if (web.ParentWebId == Guid.Empty)
                            {
                                if (!isRootGotFirst)
                                {
                                    isRootGotFirst = true;
                                }
                                else
                                {
                                    isListRecursive = true;
                                    break;
                                }
                            }

                            // In the flat listing a filtered web is skipped alone and its subwebs
                            // are still checked individually.
                            if (!SitObjectFilter.NeedProcess(web, config))
                            {
                                continue;
                            }
                            result.Add(GetWebSite(web, site, siteUri));
                        }
                    }

                    if (isListRecursive) //site recovered form *.bak ?
                    {
                        // Results from the flat pass are discarded so the recursive walk does not
                        // add webs twice.
                        result.Clear();
                        GetWebsRecursive(spSite.RootWeb, site, siteUri, result);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Adds the web and then recurses into its subwebs, disposing each web when done; a web
        /// rejected by the filter ends that branch, so none of its subwebs are listed.
        /// </summary>
        private void GetWebsRecursive(SPWeb root, SiteKey site, string siteUri, List<Services.Interfaces.StateInTime.Objects.STWebSite> list)
        {
            using (root)
            {
                if (!SitObjectFilter.NeedProcess(root, config))
                {
                    return;
                }

                list.Add(GetWebSite(root, site, siteUri));

                foreach (SPWeb spWeb in root.Webs)
                {
                    GetWebsRecursive(spWeb, site, siteUri, list);
                }
            }
        }

        /// <summary>
        /// The content key pairs the web id with its parent web id, which is Guid.Empty for the
        /// root web; the web URL is made relative to the site collection URL.
        /// </summary>
        private static Services.Interfaces.StateInTime.Objects.STWebSite GetWebSite(SPWeb web, SiteKey site, string siteUri)
        {
            Services.Interfaces.WebSiteKey webKey = new Services.Interfaces.WebSiteKey(web.ID, site);
            Services.Interfaces.StateInTime.Common.SiteContentKey id = new Services.Interfaces.StateInTime.Common.SiteContentKey(web.ID, web.ParentWebId, webKey);
            Services.Interfaces.StateInTime.Objects.STWebSite item = new Services.Interfaces.StateInTime.Objects.STWebSite
                                                                         {
                                                                             Id = id, 
                                                                             Name = web.Title, 
                                                                             Url = MakeRelativeUrl(siteUri, web.Url),
                                                                             HasUniqueRoleAssignments = web.HasUniqueRoleAssignments,
                                                                             AnonymousMask = ConvertPermissions(web.AnonymousPermMask64),
                                                                             AnonymousState = ConvertWebAnonymousState(web.AnonymousState)
                                                                         };
            // Role assignments are read for every web, whether or not it has unique ones, unlike
            // lists and items.
            item.RoleAssignments.Assign(GetRoleAssignment(web));
            item.Levels.Assign(GetWebLevels(web, webKey));

            if (web.IsRootWeb)
            {
                // linked site may not have own principals and groups, 
                // they are taken from "source" site 
                item.Principals.Assign(GetWebPrincipals(web, site));
                item.SharePointGroups.Assign(GetSharePointGroups(web, site));
            }

            return item;
        }

        /// <summary>
        /// A direct cast, so it relies on the two enums having the same numeric values for the same
        /// states.
        /// </summary>
        private static Services.Interfaces.StateInTime.Common.AnonymousState ConvertWebAnonymousState(SPWeb.WebAnonymousState state)
        {
            return (Services.Interfaces.StateInTime.Common.AnonymousState)state;
        }
 
        #endregion

        #region Web Content

        /// <summary>
        /// Produces, for each list that passes the filter, the list itself, its root folder and,
        /// when enabled, its folders, files and items.
        /// </summary>
        public ICollection<Services.Interfaces.StateInTime.Objects.SiteContentObject> GetSiteContent(Services.Interfaces.WebSiteKey web)
        {
            List<Services.Interfaces.StateInTime.Objects.SiteContentObject> objList = new List<Services.Interfaces.StateInTime.Objects.SiteContentObject>();

            using (SPSite spSite = new SPSite(web.SiteKey.Id))
            {
                // The site's server-relative URL is the base for list URLs, which come from
                // DefaultViewUrl in server-relative form.
                string siteUri = spSite.ServerRelativeUrl;
                using (SPWeb rootWeb = spSite.OpenWeb(web.Id))
                {
                    // The web's URL relative to the site URL is the prefix for folder and item
                    // URLs; for the root web it is empty, so CombineUrls returns the item URL
                    // alone.
                    string baseRelativeUrl = MakeRelativeUrl(spSite.Url, rootWeb.Url);
                    foreach (SPList list in rootWeb.Lists)
                    {
                        if (!SitObjectFilter.NeedProcess(list, config))
                        {
                            continue;
                        }

                        objList.Add(GetList(list, web, siteUri));
                        objList.Add(GetRootFolder(list, web, baseRelativeUrl));
                        
                        if (config.CollectListItems)
                        {
                            HashSet<Guid> sharedByLinkDocs;
                            
                            // The sharing set is built again for each list of the web, and only
                            // when both the configuration and the site allow share-by-link
                            // collection; otherwise an empty set marks no item as shared.
                            if (config.CollectSharingByLink && GetSiteShareByLinkEnabled(spSite))
                            {
                                sharedByLinkDocs = GetSharingDocs(rootWeb);
                            }
                            else
                            {
                                sharedByLinkDocs = new HashSet<Guid>();
                            }

                            objList.AddRange(GetListContent(list, web, baseRelativeUrl, sharedByLinkDocs));
                        }
                    }
                }
            }

            return objList;
        }

        /// <summary>
        /// Collects the document ids named in the web's Sharing Links list; if that list is
        /// missing, an empty set is returned and the event is logged at info level.
        /// </summary>
        private HashSet<Guid> GetSharingDocs(SPWeb web)
        {
            HashSet<Guid> result = new HashSet<Guid>();

            SPList sharingList = web.Lists.TryGetList("Sharing Links");
            if (sharingList != null)
            {
                logger.InfoFormat("GetSharingDocs get 'Sharing Links' list, count = {0}", sharingList.ItemCount);
                foreach (SPListItem item in sharingList.Items)
                {
                    // Items whose XML yields no z:row element give Guid.Empty and are skipped;
                    // duplicate ids are kept once by the set.
                    Guid id = GetDocId(item.Xml);
                    if(id != Guid.Empty && !result.Contains(id))
                    {
                        result.Add(id);
                    }
                }
            }
            else
            {
                logger.Info("GetSharingDocs cannot get 'Sharing Links' list");
            }
            return result;
        }

        /// <summary>
        /// Only the first node read is examined; XmlResolver is set to null so the reader does not
        /// resolve any external resource while parsing the item XML.
        /// </summary>
        private static Guid GetDocId(string xml)
        {
            using (StringReader strReader = new StringReader(xml))
            using (XmlTextReader reader = new XmlTextReader(strReader))
            {
                reader.XmlResolver = null;
                if(reader.Read() && reader.Name == "z:row")
                {
                    return new Guid(reader.GetAttribute("ows_SharingDocId"));
                }
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Conversion failures of single items are logged by TryGetListItem and returned as null,
        /// which is dropped here so one bad item does not stop the list.
        /// </summary>
        private IEnumerable<Services.Interfaces.StateInTime.Objects.SiteContentObject> GetListContent(SPList list, Services.Interfaces.WebSiteKey webSite, string webUrl, HashSet<Guid> sharedDocs)
        {
            List<Services.Interfaces.StateInTime.Objects.SiteContentObject> result = new List<Services.Interfaces.StateInTime.Objects.SiteContentObject>();
            foreach (SPListItem item in GetListItems(list))
            {
                Services.Interfaces.StateInTime.Objects.SiteContentObject contentObject = TryGetListItem(item, webSite, webUrl, sharedDocs);
                if (contentObject != null)
                {
                    result.Add(contentObject);
                }
            }
            return result;
        }

        /// <summary>
        /// An iterator: the query runs page by page while the caller enumerates, each page holding
        /// at most config.RowLimit rows, and stops when SharePoint returns no next position.
        /// </summary>
        private IEnumerable<SPListItem> GetListItems(SPList list)
        {
            uint limit = this.config.RowLimit;
            // RecursiveAll returns folders and items of every subfolder in one query, and the view
            // fields limit each row to what GetListItem and the filter read.
            SPQuery query = new SPQuery
            {
                ViewFields = "<FieldRef Name='UniqueId'/>" +
                             "<FieldRef Name='RoleAssignments'/>" +
                             "<FieldRef Name='HasUniqueRoleAssignments'/>" +
                             "<FieldRef Name='Url'/>" +
                             "<FieldRef Name='FileRef'/>" +
                             "<FieldRef Name='FSObjType'/>" +
                             "<FieldRef Name='Name'/>" +
                             "<FieldRef Name='Title'/>" +
                             "<FieldRef Name='FileLeafRef'/>" +
                             "<FieldRef Name='ContentTypeId'/>",
                ViewAttributes = "Scope=\"RecursiveAll\"",
                RowLimit = limit
            };
            do
            {
                SPListItemCollection items = list.GetItems(query);
                // The next page position is saved before the current page is yielded, so the next
                // GetItems call continues after this page.
                query.ListItemCollectionPosition = items.ListItemCollectionPosition;
                foreach (SPListItem spItem in items)
                {
                    if (SitObjectFilter.NeedProcess(spItem, this.config))
                    {
                        yield return spItem;
                    }
                }
            } while (query.ListItemCollectionPosition != null);
        }
        
        /// <summary>
        /// Returns null when the list has no root folder; the folder's parent id is its list's id,
        /// and its URL is joined to the web's relative URL.
        /// </summary>
        private static Services.Interfaces.StateInTime.Objects.SiteContentObject GetRootFolder(SPList list, Services.Interfaces.WebSiteKey webSite, string webUrl)
        {
            SPFolder rootFolder = list.RootFolder;
            if (rootFolder == null)
            {
                return null;
            }
            Services.Interfaces.StateInTime.Common.SiteContentKey id = new Services.Interfaces.StateInTime.Common.SiteContentKey(rootFolder.UniqueId, rootFolder.ParentListId, webSite);
            return new Services.Interfaces.StateInTime.Objects.STFolder
            {
                Id = id,
                Name = rootFolder.Name,
                Url = CombineUrls(webUrl, rootFolder.Url)
            };
        }

        /// <summary>
        /// Wraps GetListItem so that an exception is logged as a warning with the item URL and
        /// yields null instead of ending the list scan.
        /// </summary>
        private static Services.Interfaces.StateInTime.Objects.SiteContentObject TryGetListItem(SPListItem item, Services.Interfaces.WebSiteKey webSite, string webUrl, HashSet<Guid> sharedDocs)
        {
            try
            {
                return GetListItem(item, webSite, webUrl, sharedDocs);
            }
            catch (Exception ex)
            {
                logger.WarnFormat("Error get listItem, url = {0}; {1}", item.Url, ex);
                return null;
            }
           
        }

        /// <summary>
        /// Decides the object type by what the item holds: a folder, a file, or a plain list item;
        /// the parent id is the containing folder's UniqueId, or the list id at the top level.
        /// </summary>
        private static Services.Interfaces.StateInTime.Objects.SiteContentObject GetListItem(SPListItem item, Services.Interfaces.WebSiteKey webSite, string webUrl, HashSet<Guid> sharedDocs)
        {
            Services.Interfaces.StateInTime.Objects.SiteContentObject itemObject;
            Guid parentId;
            if (item.Folder != null)
            {
                SPFolder folder = item.Folder;
                parentId = folder.ParentFolder == null ? folder.ParentListId : folder.ParentFolder.UniqueId;
                itemObject = new Services.Interfaces.StateInTime.Objects.STFolder();
            }
            else if (item.File != null)
            {
                SPFile file = item.File;
                parentId = file.ParentFolder == null ? item.ParentList.ID : file.ParentFolder.UniqueId;
                itemObject = new Services.Interfaces.StateInTime.Objects.STFile();
            }
            else
            {
                parentId = item.ParentList.ID;
                // Remove both tests and consumes the id, so if the same UniqueId were seen again
                // it would not be marked shared a second time.
                bool sharedByLink = sharedDocs.Remove(item.UniqueId);
                itemObject = new Services.Interfaces.StateInTime.Objects.STListItem {SharedByLink = sharedByLink};
            }
            
            Services.Interfaces.StateInTime.Common.SiteContentKey id = new Services.Interfaces.StateInTime.Common.SiteContentKey(item.UniqueId, parentId, webSite);
                       
            itemObject.Id = id;
            itemObject.Name = TryGetListItemTitle(item);
            itemObject.Url = CombineUrls(webUrl, item.Url);
            itemObject.HasUniqueRoleAssignments = item.HasUniqueRoleAssignments;
            // Role assignments are read only for items that break inheritance; the others inherit
            // from their parent.
            if (itemObject.HasUniqueRoleAssignments)
            {
                itemObject.RoleAssignments.Assign(GetRoleAssignment(item));
            }

            return itemObject;
        }

        /// <summary>
        /// If reading Title throws, the failure is logged at debug level and the item's Name is
        /// used instead.
        /// </summary>
        private static string TryGetListItemTitle(SPListItem item)
        {
            try
            {
                return item.Title;
            }
            catch (Exception ex)
            {
                logger.DebugFormat("Error get listItemTitle, url = {0}; {1}", item.Url, ex);
                return item.Name;
            }
        }

        /// <summary>
        /// The list key uses the list id with its parent web id; role assignments are collected
        /// only when the list has unique ones.
        /// </summary>
        private static Services.Interfaces.StateInTime.Objects.STList GetList(SPList list, Services.Interfaces.WebSiteKey webSite, string siteServerRelativeUrl)
        {
            Services.Interfaces.StateInTime.Common.SiteContentKey id = new Services.Interfaces.StateInTime.Common.SiteContentKey(list.ID, list.ParentWeb.ID, webSite);
            Services.Interfaces.StateInTime.Objects.STList item = new Services.Interfaces.StateInTime.Objects.STList
                                                                      {
                                                                          Id = id,
                                                                          Name = list.Title,
                                                                          Url = MakeRelativeUrl(siteServerRelativeUrl, list.DefaultViewUrl),
                                                                          TemplateType = SharePointTypesConverter.GetListTemplateType(list.BaseTemplate),
                                                                          AnonymousMask = ConvertPermissions(list.AnonymousPermMask64),
                                                                          HasUniqueRoleAssignments = list.HasUniqueRoleAssignments
                                                                      };

            if (item.HasUniqueRoleAssignments)
            {
                item.RoleAssignments.Assign(GetRoleAssignment(list));
            }

            return item;
        }

        #endregion

        #region Converters


        /// <summary>
        /// Write lock with read-only gives ReadOnly, write lock alone AddContentPrevented,
        /// read-only alone ReadOnly, and neither NoLocked.
        /// </summary>
        private static Services.Interfaces.StateInTime.Common.LockStatus GetSiteLockStatus(SPSite site)
        {
            try
            {
                if (site.WriteLocked)
                {
                    return site.ReadOnly
                               ? Services.Interfaces.StateInTime.Common.LockStatus.ReadOnly
                               : Services.Interfaces.StateInTime.Common.LockStatus.AddContentPrevented;
                }

                return site.ReadOnly
                           ? Services.Interfaces.StateInTime.Common.LockStatus.ReadOnly
                           : Services.Interfaces.StateInTime.Common.LockStatus.NoLocked;
            }
            catch (Exception ex)
            {
                // An SPException wrapping a COMException with this error code is treated as a
                // blocked site and logged at info level; any other failure gives Unknown with a
                // warning.
                if(ex is SPException && ex.InnerException != null 
                    && ex.InnerException is System.Runtime.InteropServices.COMException 
                    && ((System.Runtime.InteropServices.COMException)ex.InnerException).ErrorCode == -2130575247)
                {
                    logger.InfoFormat("Blocked site, id = {0}", site.ID);
                    return Services.Interfaces.StateInTime.Common.LockStatus.NoAccess;
                }
                logger.WarnFormat("Error get site lockStatus, id = {0}; {1}", site.ID, ex);
                return Services.Interfaces.StateInTime.Common.LockStatus.Unknown;
            }
        }
        
        /// <summary>
        /// Flattens assignments into one entry per member and role definition pair; a member bound
        /// to two definitions yields two entries with the same PrincipalId.
        /// </summary>
        private static IEnumerable<Services.Interfaces.StateInTime.Common.RoleAssignment> GetRoleAssignment(SPSecurableObject obj)
        {
            List<Services.Interfaces.StateInTime.Common.RoleAssignment> assignments = new List<Services.Interfaces.StateInTime.Common.RoleAssignment>();
            foreach (SPRoleAssignment roleAssignment in obj.RoleAssignments)
            {
                foreach (SPRoleDefinition role in roleAssignment.RoleDefinitionBindings)
                {
                    Services.Interfaces.StateInTime.Common.RoleAssignment item = new Services.Interfaces.StateInTime.Common.RoleAssignment
                                                                                    {
                                                                                        LevelId = role.Id, 
                                                                                        PrincipalId = roleAssignment.Member.ID
                                                                                    };
                    assignments.Add(item);
                }
            }
            return assignments;
        }

        private static Services.Interfaces.RolePermissions ConvertPermissions(SPBasePermissions permissions)
        {
            return SharePointTypesConverter.ConvertType(permissions);
        }

        #endregion

        #region Additional methods

        /// <summary>
        /// The provider is created on first use and kept in the sble field, so later calls on this
        /// instance reuse it.
        /// </summary>
        private bool GetSiteShareByLinkEnabled(SPSite site)
        {
            if (sble == null)
            {
                sble = new ShareByLinkEnabledPropertyProvider();
            }
            return sble.GetValue(site);
        }

        /// <summary>
        /// Joins with exactly one slash when first lacks one and trims trailing slashes; "sub" and
        /// "Lists/Tasks/" give "sub/Lists/Tasks", and an empty first gives the second part trimmed.
        /// </summary>
        private static string CombineUrls(string first, string second)
        {
            if (string.IsNullOrEmpty(first))
            {
                return second.TrimEnd('/');
            }

            StringBuilder builder = new StringBuilder(first.Length + second.Length + 1);
            builder.Append(first);
            if (!first.EndsWith(@"/", StringComparison.OrdinalIgnoreCase))
            {
                builder.Append(@"/");
            }
            builder.Append(second);
            return builder.ToString().TrimEnd('/');
        }

        /// <summary>
        /// With "/sites/a" as base, "/sites/a/sub" becomes "sub"; a base of "/" or empty only trims
        /// leading slashes; a URL outside the base logs a warning and comes back with leading
        /// slashes trimmed.
        /// </summary>
        private static string MakeRelativeUrl(string absoluteUrl, string url)
        {
            if (string.IsNullOrEmpty(absoluteUrl) || absoluteUrl == "/")
            {
                return url.TrimStart('/');
            }
            if (url.StartsWith(absoluteUrl))
            {
                return url.Replace(absoluteUrl, string.Empty).TrimStart('/');
            }
            logger.WarnFormat("Cannot make relativeUrl: {0}, {1}", absoluteUrl, url);
            return url.TrimStart('/');
        }


        /// <summary>
        /// Created lazily by GetSiteShareByLinkEnabled and used for every share-by-link check made
        /// through this instance.
        /// </summary>
        private ShareByLinkEnabledPropertyProvider sble;
        #endregion
    }
}
