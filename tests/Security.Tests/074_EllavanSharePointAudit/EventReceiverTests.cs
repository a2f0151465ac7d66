using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using IEventService = Ellavan.Spa.Services.Interfaces.IEventService;
using Microsoft.SharePoint;
using Xunit;
using Event = Ellavan.SharePoint.Audit.Services.Interfaces.Event;

namespace Security.Tests.SharePointAudit
{
    [Collection("SharePoint farm")]
    public class EventReceiverTests : SharePointFarm
    {
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        private sealed class EventService : IEventService
        {
            public readonly List<Event> Events = new List<Event>();

            public void AddEvents(ICollection<Event> events)
            {
                lock (Events)
                    Events.AddRange(events);
            }
        }

        private static SPList TasksList()
        {
            using (var site = new SPSite(SiteId))
                return site.RootWeb.Lists[ListId];
        }

        private static void AddItem(string title)
        {
            var item = TasksList().Items.Add();
            item["Title"] = title;
            item.Update();
        }

        [Fact]
        public void AnAddedItemGoesToTheEventServiceElseIntoTheAuditLog()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var address = "net.tcp://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/Spa/EventService";
            probe.Stop();
            var events = new EventService();
            var eventHost = new ServiceHost(events);
            eventHost.AddServiceEndpoint(typeof(IEventService), new NetTcpBinding(SecurityMode.None), address);
            eventHost.Open();

            var configuration = Client<IConfigurationService>("Ellavan.SharePoint.Audit.Services.Interfaces.IConfigurationService");
            configuration.SetEventServiceConfiguration(
                "<configuration><system.serviceModel><client><endpoint name='EventService' address='" + address +
                "' binding='netTcpBinding' contract='Ellavan.Spa.Services.Interfaces.IEventService' /></client></system.serviceModel></configuration>");
            var list = new ListAuditConfiguration { Id = ListId };
            list.ItemOperations.Add(ItemAuditOperation.ItemAdded);
            var web = new WebAuditConfiguration { Id = RootWebId };
            web.ListConfigurations.Add(list);
            var site = new SiteAuditConfiguration { Id = new SiteKey(SiteId, WebAppId) };
            site.WebConfigurations.Add(web);
            var audit = new AuditConfiguration();
            audit.SiteConfigurations.Add(site);
            configuration.SetAuditConfiguration(audit, false, new AuditConfiguration());
            var start = DateTime.UtcNow.AddMinutes(-1);

            AddItem("Sent");
            for (var i = 0; i < 100 && events.Events.Count == 0; i++)
                Thread.Sleep(100);
            var sent = (ListItemAddedEvent)events.Events.Single();
            Assert.Equal(ListId, sent.Id.ListKey.Id);
            Assert.Equal("Sent", sent.DisplayName);
            eventHost.Abort();

            AddItem("Logged");
            var data = Client<ISharePointDataService>("Ellavan.SharePoint.Audit.Services.Interfaces.ISharePointDataService");
            AuditEventCollection logged = null;
            for (var i = 0; i < 100 && (logged == null || logged.Items.Count == 0); i++)
            {
                Thread.Sleep(100);
                logged = data.GetAuditEvents(new AuditEventFilter(new SiteKey(SiteId, WebAppId)) { StartRange = start, EndRange = DateTime.UtcNow.AddMinutes(1), RowLimit = 10 });
            }
            Assert.Single(logged.Items);

            Assert.Equal(1, data.DeleteEvents(new SiteKey(SiteId, WebAppId), DateTime.UtcNow.AddMinutes(1)));
            Assert.Empty(data.GetAuditEvents(new AuditEventFilter(new SiteKey(SiteId, WebAppId)) { StartRange = start, EndRange = DateTime.UtcNow.AddMinutes(1), RowLimit = 10 }).Items);
        }
    }
}
