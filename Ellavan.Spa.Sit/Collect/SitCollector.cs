using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Common.Logging;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals;
using Ellavan.Spa.Common;
using Ellavan.Spa.Services.Interfaces.StateInTime;
using Ellavan.Spa.Sit.GroupMembers;
using Ellavan.Spa.Sit.Snapshot.Processor;
using Ellavan.Spa.Common.Sit.StatusStorage;
using AgentSitConfiguration = Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Configuration.SitConfiguration;

namespace Ellavan.Spa.Sit.Collect
{
    /// <summary>
    /// Reads the farm's state in time from the agent (farm, web applications, site collections,
    /// webs and their content) into the path snapshot file, one line per object with the
    /// principals given access, then the members of each Active Directory group among them.
    /// </summary>
    public class SitCollector : IDisposable
    {
        private readonly string _dataPath;
        private readonly string _snapPath;
        private readonly CustomResourceWrapper<IStateInTimeService> _service;
        private readonly IGroupMembersPagedAsyncLookup _lookup;
        private readonly SitConfiguration _configuration;
        private readonly ICollectStatus _collectStatus;
        private readonly CancellationToken _token;
        private readonly ILog _logger;
        private readonly Dictionary<string, byte[]> _adGroups = new Dictionary<string, byte[]>();

        public SitCollector(string dataPath, string snapPath, CustomResourceWrapper<IStateInTimeService> service, IGroupMembersPagedAsyncLookup lookup,
            SitConfiguration configuration, ICollectStatus collectStatus, CancellationToken token, ILog logger)
        {
            _dataPath = dataPath;
            _snapPath = snapPath;
            _service = service;
            _lookup = lookup;
            _configuration = configuration;
            _collectStatus = collectStatus;
            _token = token;
            _logger = logger;
        }

        public void Collect()
        {
            IStateInTimeService service = _service.Get();
            service.UpdateConfiguration(new AgentSitConfiguration
            {
                AllFarm = _configuration.AllFarm,
                CollectListItems = _configuration.CollectListItems,
                RowLimit = (uint)_configuration.ListItemQueryRowLimit,
                IncludeSiteCollections = new HashSet<string>(),
                ExcludeSiteCollections = new HashSet<string>(),
                IncludeWebApplications = new HashSet<string>(),
                ExcludeWebApplications = new HashSet<string>(),
                OmitUrls = new Collection<string>()
            });

            using (var writer = new StreamWriter(_snapPath))
            {
                STFarm farm = service.GetFarm();
                Write(writer, farm, farm.FarmAccount == null ? new Principal[0] : new Principal[] { farm.FarmAccount });
                foreach (STWebApplication webApp in service.GetWebApplications())
                {
                    _token.ThrowIfCancellationRequested();
                    Write(writer, webApp, webApp.ManagedAccount == null ? new Principal[0] : new Principal[] { webApp.ManagedAccount });
                    foreach (STSiteCollection site in service.GetSiteCollections(webApp.Id))
                    {
                        _token.ThrowIfCancellationRequested();
                        Write(writer, site, site.Administrators ?? new Principal[0]);
                        CollectWebs(writer, service, site);
                    }
                }
                WriteGroupMembers(writer);
            }
        }

        private void CollectWebs(StreamWriter writer, IStateInTimeService service, STSiteCollection site)
        {
            foreach (STWebSite web in service.GetWebSites(site.Id))
            {
                _token.ThrowIfCancellationRequested();
                try
                {
                    Write(writer, web, GetAssigned(web, web));
                    foreach (SiteContentObject content in service.GetSiteContent(web.Id.WebSiteKey))
                    {
                        Write(writer, content, GetAssigned(web, content));
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // A web that can't be read is left out with a warning; the rest of the farm is collected.
                    _logger.Warn(string.Format("Cannot collect {0}: {1}", web.Url, ex));
                    _collectStatus.AddCollectWarning(string.Format("Cannot collect {0}: {1}", web.Url, ex.Message));
                }
            }
        }

        private static IEnumerable<Principal> GetAssigned(STWebSite web, SiteContentObject content)
        {
            var assigned = new HashSet<int>((content.RoleAssignments ?? new RoleAssignment[0]).Select(r => r.PrincipalId));
            return web.Principals.Where(p => assigned.Contains(p.Id));
        }

        private void Write<TKey>(StreamWriter writer, SitObject<TKey> item, IEnumerable<Principal> principals) where TKey : IEquatable<TKey>
        {
            var names = new List<string>();
            foreach (Principal principal in principals)
            {
                names.Add(principal.Name);
                if (principal.GetPrincipalType() == PrincipalType.AdGroup && principal.Sid != null)
                {
                    _adGroups[principal.Name] = principal.Sid;
                }
            }
            writer.WriteLine(PathSnapshotProcessor.FormatObject(item.GetObjectType().ToString(), item.Url, item.Name, names));
        }

        /// <summary>
        /// Pages the members of every AD group met, and of the groups among them, once each.
        /// </summary>
        private void WriteGroupMembers(StreamWriter writer)
        {
            var pending = new Queue<PrincipalInfo>(_adGroups.Select(g => new PrincipalInfo { LogonName = g.Key, BinarySid = g.Value, IsGroup = true }));
            var done = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            int pageSize = _configuration.ResolveAdRowLimit > 0 ? _configuration.ResolveAdRowLimit : 1000;
            while (pending.Count > 0)
            {
                PrincipalInfo group = pending.Dequeue();
                if (!done.Add(group.LogonName))
                {
                    continue;
                }
                byte[] mark = null;
                do
                {
                    _token.ThrowIfCancellationRequested();
                    MemberSearchResult page = _lookup.EndSearch(_lookup.BeginSearch(new MemberSearchRequest(group, pageSize, mark), null, null));
                    if (page == null)
                    {
                        _collectStatus.AddCollectWarning(string.Format("Cannot resolve the members of {0}.", group.LogonName));
                        break;
                    }
                    foreach (PrincipalInfo member in page.Members)
                    {
                        writer.WriteLine(PathSnapshotProcessor.FormatMember(group.LogonName, member.LogonName));
                        if (member.IsGroup == true)
                        {
                            pending.Enqueue(member);
                        }
                    }
                    mark = page.ContinuationMark;
                }
                while (mark != null);
            }
        }

        public void Dispose()
        {
            _service.Dispose();
        }
    }
}
