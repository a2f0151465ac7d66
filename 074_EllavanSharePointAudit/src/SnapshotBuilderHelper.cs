/*
 * Builds audit snapshot objects for a SharePoint farm, its servers, web applications, site
 * collections, features, solutions and service accounts from the SharePoint object model. Static
 * members convert single SharePoint objects, while instance members use a SharePointObjectManager
 * for farm-wide lookups. Each builder creates its result with identifying values first and then
 * fills the rest through SetObjectProperties. That method logs any exception and stores its
 * message in ObjectStatus.LoadError, so a partly filled object is still returned. Most collections
 * are ordered by Id so their order does not depend on SharePoint's enumeration order.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using Common.Logging;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Ellavan.SharePoint.Audit.EventReceivers;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Diagnostics;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Helpers;

namespace Ellavan.SharePoint.Audit
{
    internal class SnapshotBuilderHelper
    {
        #region Static members

        /// <summary>
        /// Used only by SetObjectProperties to log properties that failed to load.
        /// </summary>
        private static readonly ILog logger = SharePointLogManager.GetCurrentClassLogger();

        /// <summary>
        /// Quota storage levels are divided by this with integer division, so 1,572,864 bytes
        /// becomes 1 MB and any fraction is dropped.
        /// </summary>
        private const long BytesInMegabyte = 1024L * 1024L;

        /// <summary>
        /// Parses the connection string and keeps only the catalog and data source; every other
        /// part of the string is discarded. A malformed string makes SqlConnectionStringBuilder
        /// throw.
        /// </summary>
        public static DatabaseInfo GetDatabaseInfo(string connectionString)
        {
            var dataBaseConnectionStringBuilder = new SqlConnectionStringBuilder(connectionString);
            var result = new DatabaseInfo
            {
                Database = dataBaseConnectionStringBuilder.InitialCatalog,
                Server = dataBaseConnectionStringBuilder.DataSource
            };
            return result;
        }

        public static ServerData GetServersData(SPServer server)
        {
            // Id and Address are set outside the guarded step, so the server stays identifiable
            // even when loading its service instances fails.
            var result = new ServerData(server.Id, server.Address);
            SetObjectProperties(result, server, SetServersDataProperties);

            return result;
        }

        private static void SetServersDataProperties(ServerData result, SPServer server)
        {
            // Each service instance keeps its Id, type name and converted status, and the list is
            // sorted by Id.
            result.Services.Assign(
                server.ServiceInstances.Select(i => new ServiceInstanceData(i.Id, i.TypeName)
                {
                    Status = SharePointTypesConverter.ConvertType(i.Status)
                }).OrderBy(i => i.Id));
        }

        public static WebAppData GetWebAppSnapshotData(SPWebApplication webApp)
        {
            var result = new WebAppData(webApp.Id, webApp.DisplayName);
            SetObjectProperties(result, webApp, SetWebAppDataProperties);

            return result;
        }

        public static AlternateUrl GetAlternativeUrl(SPAlternateUrl i)
        {
            return new AlternateUrl(i.Uri.AbsoluteUri, i.UrlZone.ConvertType());
        }

        /// <summary>
        /// Yields one URL per SPUrlZone value, using the response URI SharePoint resolves for that
        /// zone. The query is deferred and runs only when the result is enumerated.
        /// </summary>
        public static IEnumerable<AlternateUrl> GetPublicUrls(SPWebApplication app)
        {
            return EnumExtensions.GetValues<SPUrlZone>()
                .Select(z =>
                    new AlternateUrl(app.GetResponseUri(z).AbsoluteUri, z.ConvertType()));
        }

        private static void SetWebAppDataProperties(WebAppData result, SPWebApplication webApp)
        {
            // Port, URL and rights mask are set first; an exception in any later step leaves these
            // values in place.
            result.Port = GetWebAppPort(webApp);
            result.Url = EventReceiverHelper.GetDefaultZoneUrl(webApp);
            result.Permissions = SharePointTypesConverter.ConvertType(webApp.RightsMask, true);

            // This is a deferred query, so each of the two uses below enumerates PolicyRoles
            // again.
            var policies = webApp.PolicyRoles.Cast<SPPolicyRole>().Select(GetPermissionPolicy);
            // The set of policy role ids limits each user policy to bindings whose roles belong to
            // this web application.
            result.ZonePolicies.Assign(GetZonePolicies(webApp, policies.Select(i => i.Id).ConvertToHashSet()));
            result.PermissionPolicies.Assign(policies.OrderBy(i => i.Id));

            result.BlockedFileExtensions.Assign(webApp.BlockedFileExtensions);

            result.AlternateUrls.Assign(webApp.AlternateUrls.Select(GetAlternativeUrl));

            foreach (var item in webApp.ContentDatabases)
            {
                result.ContentDatabases.Add(GetDatabaseInfo(item.DatabaseConnectionString));
            }

            // Only the site collection IDs are stored; site details are built separately by
            // GetSiteSnapshotData.
            foreach (var site in webApp.Sites.AsSafeEnumerable())
            {
                result.SiteCollections.Add(site.ID);
            }
        }

        private static PermissionPolicyData GetPermissionPolicy(SPPolicyRole policy)
        {
            return new PermissionPolicyData(policy.Id, policy.Name)
            {
                GrantPermissions = SharePointTypesConverter.ConvertType(policy.GrantRightsMask, true),
                DenyPermissions = SharePointTypesConverter.ConvertType(policy.DenyRightsMask, true),
                IsSiteAdmin = policy.IsSiteAdmin,
                IsSiteAuditor = policy.IsSiteAuditor
            };
        }

        /// <summary>
        /// Yields the web-application-wide policy first, then one entry per SPUrlZone value. Being
        /// an iterator, it reads ZonePolicies only when Assign enumerates it.
        /// </summary>
        private static IEnumerable<KeyValuePair<UrlZone, ZonePolicy>> GetZonePolicies(SPWebApplication webApp,
            HashSet<Guid> permissionPolicies)
        {
            yield return GetAllZonesPolicies(webApp, permissionPolicies);

            foreach (var item in EnumExtensions.GetValues<SPUrlZone>())
            {
                var policy = webApp.ZonePolicies(item);

                var result = new KeyValuePair<UrlZone, ZonePolicy>(item.ConvertType(), new ZonePolicy
                {
                    AnonymousPolicy = policy.AnonymousPolicy.ConvertType()
                });
                result.Value.UserPolicies.Assign(GetUserPolicies(policy, permissionPolicies));
                yield return result;
            }
        }

        private static KeyValuePair<UrlZone, ZonePolicy> GetAllZonesPolicies(SPWebApplication webApp,
            HashSet<Guid> permissionPolicies)
        {
            var policies = webApp.Policies;
            // The key 255 separates the policy set that webApp.Policies returns from the per-zone
            // entries that GetZonePolicies adds.
            var result = new KeyValuePair<UrlZone, ZonePolicy>((UrlZone) 255, new ZonePolicy
            {
                AnonymousPolicy = policies.AnonymousPolicy.ConvertType()
            });
            result.Value.UserPolicies.Assign(GetUserPolicies(policies, permissionPolicies));

            return result;
        }

        public static int GetWebAppPort(SPWebApplication webApp)
        {
            var uri = webApp.GetResponseUri(SPUrlZone.Default);

            return uri.Port;
        }

        public static IEnumerable<UserPolicy> GetUserPolicies(SPPolicyCollection policies,
            HashSet<Guid> permissionPolicies)
        {
            return policies.Cast<SPPolicy>().Select(i => GetUserPolicy(i, permissionPolicies));
        }

        /// <summary>
        /// Both names have their provider part removed. Role bindings whose id is not in
        /// permissionPolicies are dropped, so a binding to an unknown role never appears in the
        /// snapshot.
        /// </summary>
        private static UserPolicy GetUserPolicy(SPPolicy policy, HashSet<Guid> permissionPolicies)
        {
            var result =
                new UserPolicy(policy.DisplayName.RemoveProviderPartFromLoginName(),
                    policy.UserName.RemoveProviderPartFromLoginName());
            result.PermissionPolicies.Assign(
                policy.PolicyRoleBindings.Cast<SPPolicyRole>()
                    .Where(i => permissionPolicies.Contains(i.Id))
                    .Select(i => i.Id));

            return result;
        }
        #endregion

        /// <summary>
        /// Supplies the farm and the lookups for quota templates, features, solutions, managed
        /// accounts and the farm account.
        /// </summary>
        private readonly SharePointObjectManager dataManager;

        public SnapshotBuilderHelper(SharePointObjectManager dataManager)
        {
            this.dataManager = dataManager;
        }

        public FarmData GetFarmData()
        {
            var result = new FarmData(dataManager.Farm.Id);

            // The farm has no separate source object, so the single-argument overload is used and
            // SetFarmProperties reads from dataManager.
            SetObjectProperties(result, SetFarmProperties);
            return result;
        }

        public SiteData GetSiteSnapshotData(SPSite site)
        {
            var result = new SiteData(site.ID);
            SetObjectProperties(result, site, SetSiteProperties);
            return result;
        }

        private void SetSiteProperties(SiteData result, SPSite site)
        {
            result.Url = site.Url;
            result.ContentDatabase = GetDatabaseInfo(site.ContentDatabase.DatabaseConnectionString);
            result.LockStatus = GetLockStatus(site);
            // Storage levels are converted to megabytes, while user code levels are copied
            // unchanged.
            result.Quota = new SiteQuota
            {
                StorageMaximumLevel = site.Quota.StorageMaximumLevel / BytesInMegabyte,
                StorageWarningLevel = site.Quota.StorageWarningLevel / BytesInMegabyte,
                UserCodeMaximumLevel = site.Quota.UserCodeMaximumLevel,
                UserCodeWarningLevel = site.Quota.UserCodeWarningLevel,
                Template = GetQuotaName(site.Quota.QuotaID)
            };
        }

        /// <summary>
        /// A quota id of 0 returns the fixed "Individual Quota" text. A non-zero id with no
        /// matching template returns an empty string. The templates are fetched even when the id is
        /// 0.
        /// </summary>
        public string GetQuotaName(int quotaId)
        {
            var quotaTemplates = dataManager.GetQuotaTemplates();
            if (quotaId == 0)
            {
                return "Individual Quota";
            }

            var template = quotaTemplates.Cast<SPQuotaTemplate>().FirstOrDefault(i => i.QuotaID == quotaId);
            return template == null ? string.Empty : template.Name;
        }

        private void SetFarmProperties(FarmData result)
        {
            var farm = dataManager.Farm;

            // SPGlobalAdmin is disposed when the block ends; the config database name and server
            // are read before that.
            using (var globalAdmin = new SPGlobalAdmin())
            {
                result.Version = farm.BuildVersion;
                result.ConfigDatabase.Database = globalAdmin.ConfigDatabaseName;
                result.ConfigDatabase.Server = globalAdmin.ConfigDatabaseServer;
            }

            result.FarmAccount = GetFarmAccount(farm.Id);

            // A second helper over the same dataManager gathers the features, solutions and
            // services.
            var helper = new SnapshotBuilderHelper(dataManager);

            result.Features.Assign(helper.GetFarmFeatureInstances(CultureInfo.CurrentCulture));
            result.Solutions.Assign(helper.GetFarmSolutions());

            // Only usernames are kept, and the hash set removes duplicates.
            result.ManagedAccounts.Assign(dataManager.GetFarmManagedAccounts().Select(i => i.Username).ConvertToHashSet());

            result.Services.Assign(helper.GetServices());
        }

        /// <summary>
        /// The checks run in a fixed order: ReadOnly wins over WriteLocked, and WriteLocked maps to
        /// AddContentPrevented. If neither is set and ReadLocked is false, the result is NoLocked.
        /// The only remaining case, ReadLocked alone, gives Unknown.
        /// </summary>
        public static SiteLockStatus GetLockStatus(SPSite site)
        {
            if (site.ReadOnly)
            {
                return SiteLockStatus.ReadOnly;
            }

            if (site.WriteLocked)
            {
                return SiteLockStatus.AddContentPrevented;
            }

            return !site.ReadLocked && !site.WriteLocked ? SiteLockStatus.NoLocked : SiteLockStatus.Unknown;
        }

        /// <summary>
        /// Hidden definitions are skipped. A feature counts as Activated when TryGetFeature finds
        /// it by Id, otherwise as Deactivated. The title is read in the given culture, and the
        /// results are sorted by Id.
        /// </summary>
        public IEnumerable<FeatureData> GetFarmFeatureInstances(CultureInfo cultureInfo)
        {
            var rtn = new HashSet<FeatureData>();

            var features = dataManager.GetFarmFeatureDefinitions().Where(i => !i.Hidden);
            foreach (var feature in features)
            {
                var definition = dataManager.TryGetFeature(feature.Id);

                var featureData = new FeatureData(
                    feature.Id,
                    definition == null ? FeatureStatus.Deactivated : FeatureStatus.Activated);

                SetObjectProperties(featureData, feature,
                    (dest, sourceFeature) => { SetFeatureProperties(dest, sourceFeature, cultureInfo); });

                rtn.Add(featureData);
            }

            return rtn.OrderBy(i => i.Id);
        }

        private SharePointAccount GetFarmAccount(Guid farmId)
        {
            var account = dataManager.GetFarmAccount(farmId);

            // The account's security identifier is stored together with the name that LookupName
            // resolves.
            return new SharePointAccount(account.SecurityIdentifier, account.LookupName());
        }

        private static void SetFeatureProperties(FeatureData feature, SPFeatureDefinition source,
            CultureInfo cultureInfo)
        {
            feature.Name = source.GetTitle(cultureInfo);
        }

        public IEnumerable<SolutionData> GetFarmSolutions()
        {
            return dataManager.GetSolutions().Select(GetSolutionData).OrderBy(i => i.Id);
        }

        private static SolutionData GetSolutionData(SPSolution solution)
        {
            var result = new SolutionData(solution.SolutionId, solution.DisplayName);

            SetObjectProperties(result, solution, SetSolutionProperties);
            return result;
        }

        private static void SetSolutionProperties(SolutionData data, SPSolution solution)
        {
            // SpecifyKind only marks the value as local time; the clock value itself is not
            // converted.
            data.LastOperationTime = DateTime.SpecifyKind(solution.LastOperationEndTime, DateTimeKind.Local);
            data.DeploymentState = SharePointTypesConverter.ConvertType(solution.DeploymentState);
        }

        public IEnumerable<ServiceData> GetServices()
        {
            // Keyed by Id so an account or pool reached through more than one farm service is
            // recorded once; the first entry wins.
            var servicesData = new Dictionary<Guid, ServiceData>();

            foreach (SPService service in dataManager.Farm.Services)
            {
                // Every farm service is passed to all three adders, and each one acts only when
                // the service is of its own type.
                AddWindowsService(service, servicesData);
                AddWebAppService(service, servicesData);
                AddIisService(service, servicesData);
            }

            return servicesData.Select(i => i.Value).OrderBy(i => i.Id);
        }

        private static void AddWindowsService(SPService service, IDictionary<Guid, ServiceData> collection)
        {
            var windowsService = service as SPWindowsService;

            // Services already recorded are skipped before any property is read.
            if (windowsService != null && !collection.ContainsKey(service.Id))
            {
                var result = new ServiceData(windowsService.Id, ServiceType.WindowsService);

                if (SetServiceProperties(result, windowsService))
                {
                    collection.Add(result.Id, result);
                }
            }
        }

        private static bool SetServiceProperties(ServiceData service, SPWindowsService source)
        {
            // Database services, and services without both credential update and deployment
            // enabled, are treated as inaccessible. For these no Account or Name is set and false
            // is returned, so AddWindowsService leaves them out.
            var hasAccess = !(source is SPDatabaseService) &&
                            source.ProcessIdentity.IsCredentialUpdateEnabled &&
                            source.ProcessIdentity.IsCredentialDeploymentEnabled;

            if (hasAccess)
            {
                service.Account = new SharePointAccount(source.ProcessIdentity.CurrentSecurityIdentifier,
                    source.ProcessIdentity.Username);
                service.Name = source.TypeName;
            }

            return hasAccess;
        }

        private static void AddWebAppService(SPService service, Dictionary<Guid, ServiceData> collection)
        {
            var webService = service as SPWebService;

            if (webService != null)
            {
                foreach (var item in webService.ApplicationPools)
                {
                    // Application pools are added only when both credential flags are enabled and
                    // their Id is not yet recorded; they are keyed by pool Id.
                    if (item.IsCredentialUpdateEnabled && item.IsCredentialDeploymentEnabled &&
                        !collection.ContainsKey(item.Id))
                    {
                        var account = new SharePointAccount(item.ProcessAccount.SecurityIdentifier,
                            item.ProcessAccount.LookupName());
                        collection.Add(item.Id,
                            new ServiceData(item.Id, ServiceType.WebService)
                            {
                                Account = account,
                                Name = item.DisplayName
                            });
                    }
                }
            }
        }

        private static void AddIisService(SPService service, Dictionary<Guid, ServiceData> collection)
        {
            var iisService = service as SPIisWebService;

            if (iisService != null)
            {
                foreach (var item in iisService.Applications)
                {
                    // Only SPIisWebServiceApplication entries count. Their application pool is
                    // recorded when it is non-null and new, without the credential flag checks
                    // used for web service pools.
                    var iisApplication = item as SPIisWebServiceApplication;
                    if (iisApplication != null)
                    {
                        var applicationPool = iisApplication.ApplicationPool;

                        if (applicationPool != null && !collection.ContainsKey(applicationPool.Id))
                        {
                            var account = new SharePointAccount(applicationPool.ProcessAccount.SecurityIdentifier,
                                applicationPool.ProcessAccount.LookupName());
                            collection.Add(applicationPool.Id,
                                new ServiceData(applicationPool.Id, ServiceType.IssService) {Account = account, Name = applicationPool.DisplayName});
                        }
                    }
                }
            }
        }

        private static void SetObjectProperties<T>(T obj, Action<T> action)
            where T : ObjectIdentifier
        {
            // Any exception is caught here, so callers always get the object back, with the
            // properties set before the failure kept.
            try
            {
                action.Invoke(obj);
            }
            catch (Exception ex)
            {
                logger.Error(string.Format(CultureInfo.InvariantCulture,
                    "Cannot full load data for '{0}'",
                    obj.GetType().Name),
                    ex);
                // An exception with an empty or null message is recorded as "Unknown error." so
                // LoadError is never empty after a failure.
                obj.ObjectStatus.LoadError = string.IsNullOrEmpty(ex.Message) ? "Unknown error." : ex.Message;
            }
        }

        private static void SetObjectProperties<T, TSource>(T obj, TSource source, Action<T, TSource> action)
            where T : ObjectIdentifier
        {
            // Binds the source into a closure so the one-argument overload's error handling also
            // covers builders that read from a source object.
            SetObjectProperties(obj, (i) => action.Invoke(i, source));
        }
    }
}
