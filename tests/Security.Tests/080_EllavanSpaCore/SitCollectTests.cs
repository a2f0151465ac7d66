using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading.Tasks;
using Common.Logging;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.Interfaces.StateInTime;
using Ellavan.Spa.Sit.Collect;
using Ellavan.Spa.Sit.GroupMembers;
using Ellavan.Spa.Sit.GroupMembers.Helpers;
using Ellavan.Spa.Sit.Snapshot.Processor;
using Ellavan.Spa.Sit.StatusStorage;
using Ellavan.Spa.Common.Sit.StatusStorage;
using Security.Tests.SpaCommonData;
using Xunit;
using AgentSitConfiguration = Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Configuration.SitConfiguration;
using Task = System.Threading.Tasks.Task;
using SharePointUser = Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals.SharePointUser;

namespace Security.Tests.SpaCore
{
    /// <summary>
    /// The agent's state-in-time service: one web application, one site collection, one web with
    /// an AD group and a user, and a list shared with the group only.
    /// </summary>
    public class SitFarm : IStateInTimeService
    {
        private static readonly SiteKey Site = new SiteKey(Guid.NewGuid(), Guid.NewGuid());
        private static readonly WebSiteKey Web = new WebSiteKey(Guid.NewGuid(), Site);
        public AgentSitConfiguration Configuration;

        public void UpdateConfiguration(AgentSitConfiguration configuration) => Configuration = configuration;

        public STFarm GetFarm() => new STFarm { Id = Guid.NewGuid(), Name = "Farm", Url = "farm" };

        public ICollection<STWebApplication> GetWebApplications() =>
            new[] { new STWebApplication { Id = Site.WebApplicationId, Name = "Intranet", Url = "http://sp" } };

        public ICollection<STSiteCollection> GetSiteCollections(Guid webApp) =>
            new[] { new STSiteCollection { Id = Site, Name = "HR", Url = "http://sp/sites/hr", Administrators = new Principal[] { new SharePointUser { Id = 1, Name = @"CORP\admin" } } } };

        public ICollection<STWebSite> GetWebSites(SiteKey site)
        {
            var web = new STWebSite { Id = new SiteContentKey(Web.Id, Guid.Empty, Web), Name = "HR", Url = "http://sp/sites/hr/web" };
            web.Principals.Add(new AdGroup { Id = 7, Name = @"CORP\sales", Sid = new byte[] { 1, 2 } });
            web.Principals.Add(new SharePointUser { Id = 8, Name = @"CORP\ann" });
            web.RoleAssignments = new[] { new RoleAssignment { PrincipalId = 7 }, new RoleAssignment { PrincipalId = 8 } };
            return new[] { web };
        }

        public ICollection<SiteContentObject> GetSiteContent(WebSiteKey web) =>
            new SiteContentObject[] { new STList { Id = new SiteContentKey(Guid.NewGuid(), web.Id, web), Name = "Deals", Url = "http://sp/sites/hr/web/Deals", RoleAssignments = new[] { new RoleAssignment { PrincipalId = 7 } } } };
    }

    /// <summary>
    /// The agent's paged member search: CORP\sales holds bob, eve and the group ops; ops holds dan.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class SitGroups : IGroupMembersPagedAsyncLookupService
    {
        public static readonly List<int> PageSizes = new List<int>();

        private static readonly Dictionary<string, PrincipalInfo[]> Members = new Dictionary<string, PrincipalInfo[]>
        {
            [@"CORP\sales"] = new[] { new PrincipalInfo { LogonName = @"CORP\bob" }, new PrincipalInfo { LogonName = @"CORP\eve" }, new PrincipalInfo { LogonName = @"CORP\ops", IsGroup = true } },
            [@"CORP\ops"] = new[] { new PrincipalInfo { LogonName = @"CORP\dan" } },
        };

        public IAsyncResult BeginSearch(MemberSearchRequest request, AsyncCallback callback, object asyncState)
        {
            var task = Task.Factory.StartNew(_ =>
            {
                lock (PageSizes) PageSizes.Add(request.PageSize);
                int first = ContinuationMark.ToIndex(request.ContinuationMark);
                PrincipalInfo[] all = Members[request.Principal.LogonName];
                var page = all.Skip(first).Take(request.PageSize).ToList();
                return new MemberSearchResult(request.Principal, page, first + page.Count < all.Length ? ContinuationMark.FromIndex(first + page.Count) : null);
            }, asyncState);
            if (callback != null)
                task.ContinueWith(t => callback(t));
            return task;
        }

        public MemberSearchResult EndSearch(IAsyncResult asyncResult) => ((Task<MemberSearchResult>)asyncResult).Result;

        public void Abort(IAsyncResult asyncResult) { }
    }

    public class SitCollectTests
    {
        private static string Address()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "net.tcp://127.0.0.1:" + port + "/groups";
        }

        [Fact]
        public void TheCollectorDumpsTheFarmWithGroupMembersPagedThroughTheAgentAndTheProcessorGivesEachPathItsAccounts()
        {
            using (var temp = new TempFolder())
            {
                string address = Address();
                var host = new ServiceHost(typeof(SitGroups));
                host.AddServiceEndpoint(typeof(IGroupMembersPagedAsyncLookupService), new NetTcpBinding(SecurityMode.None), address);
                host.Open();
                try
                {
                    // The item's service configuration file, as the instance's client reads it.
                    string configFile = Path.Combine(temp.Path, "service.config");
                    File.WriteAllText(configFile,
                        "<?xml version=\"1.0\"?>\n<configuration>\n  <system.serviceModel>\n" +
                        "    <bindings><netTcpBinding><binding name=\"plain\"><security mode=\"None\" /></binding></netTcpBinding></bindings>\n" +
                        "    <behaviors><endpointBehaviors><behavior name=\"plain\" /></endpointBehaviors></behaviors>\n" +
                        "    <client><endpoint address=\"" + address + "\" binding=\"netTcpBinding\" bindingConfiguration=\"plain\" behaviorConfiguration=\"plain\" contract=\"" +
                        typeof(IGroupMembersPagedAsyncLookupService).FullName + "\" /></client>\n" +
                        "  </system.serviceModel>\n</configuration>\n");

                    var farm = new SitFarm();
                    var logger = LogManager.GetLogger<SitCollectTests>();
                    var events = new List<LogEventInfo>();
                    ICollectStatus status = Factory.GetCollectStatus(Path.Combine(temp.Path, "status"), new LogEventsCollection(events), new StateInTimeLogEventFactory());
                    string data = Directory.CreateDirectory(Path.Combine(temp.Path, "data")).FullName;
                    string snap = Path.Combine(temp.Path, "snap");
                    var configuration = new SitConfiguration { AllFarm = true, ResolveAdOnAgent = true, ResolveAdRowLimit = 2, ListItemQueryRowLimit = 100 };

                    status.NotifyCollectionStarted();
                    using (var lookup = new GroupMembersPagedAsyncLookupSpSide(new GroupMembershipServiceClientWrapper(new SharePointServiceProvider(configFile, null), 50, 500, logger)))
                    using (var collector = SitCollectorFactory.GetSitCollector(data, snap, new CustomResourceWrapper<IStateInTimeService>(farm, Utils.NoDisposeStrategy), lookup, configuration, null, status, CancellationToken.None, logger))
                    {
                        collector.Collect();
                    }
                    status.NotifyCollectFinished();
                    new PathSnapshotProcessor(snap).Process();

                    Assert.True(farm.Configuration.AllFarm);
                    Assert.Equal(100u, farm.Configuration.RowLimit);
                    Assert.Equal(new[] { 2, 2, 2 }, SitGroups.PageSizes);
                    Assert.Empty(events);
                    Assert.Equal(Ellavan.Spa.Common.Core.Logging.LogEventLevel.Info, Factory.GetCollectStatusLevelProvider(Path.Combine(temp.Path, "status")).Get());
                    var access = File.ReadAllLines(snap).Select(l => l.Split('\t')).Where(l => l[0] == "A").Select(l => l[1] + " " + l[2]).ToList();
                    Assert.Equal(new[]
                    {
                        @"http://sp/sites/hr CORP\admin",
                        @"http://sp/sites/hr/web CORP\ann",
                        @"http://sp/sites/hr/web CORP\bob",
                        @"http://sp/sites/hr/web CORP\dan",
                        @"http://sp/sites/hr/web CORP\eve",
                        @"http://sp/sites/hr/web/Deals CORP\bob",
                        @"http://sp/sites/hr/web/Deals CORP\dan",
                        @"http://sp/sites/hr/web/Deals CORP\eve",
                    }, access);
                }
                finally
                {
                    host.Abort();
                }
            }
        }
    }
}
