using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Vma.Common.Configurations.Host;
using Security.Tests.SpaCoreCommonConfigurations;
using Xunit;

namespace Security.Tests.SpaCore
{
    [Collection("AuditCore store")]
    public class EventPagingTests : SpaStore
    {
        private static readonly SiteKey Site = new SiteKey(Guid.NewGuid(), Guid.NewGuid());
        private static readonly DateTime Start = new DateTime(2026, 1, 1, 8, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The agent's content events of one site: two at 9:00 and 9:01, more at 9:02, then none.
        /// </summary>
        private sealed class Events : RealProxy
        {
            public readonly List<DateTime> Asked = new List<DateTime>();

            public Events() : base(typeof(ISharePointDataService))
            {
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                if (call.MethodName != "GetAuditEvents")
                    throw new NotSupportedException(call.MethodName);
                var filter = (AuditEventFilter)call.InArgs[0];
                Asked.Add(filter.StartRange);
                var page = new AuditEventCollection();
                if (filter.StartRange == Start)
                {
                    page.Items.Add(Event(9, 0));
                    page.Items.Add(Event(9, 1));
                    page.HasMoreItems = true;
                    page.LastEventsInfo = new EventsInfo(Start.AddHours(1).AddMinutes(1)) { Count = 1 };
                }
                else if (filter.StartRange == Start.AddHours(1).AddMinutes(1))
                {
                    page.Items.Add(Event(9, 2));
                    page.LastEventsInfo = new EventsInfo(Start.AddHours(1).AddMinutes(2)) { Count = 1 };
                }
                return new ReturnMessage(page, null, 0, call.LogicalCallContext, call);
            }

            private static EventData Event(int hour, int minute)
            {
                var time = new DateTime(2026, 1, 1, hour, minute, 0, DateTimeKind.Utc);
                return new EventData(new WebSiteEvent(new WebSiteKey(Guid.NewGuid(), Site), WebAuditOperation.WebMoved) { Time = time }) { DatabaseTime = time };
            }
        }

        private sealed class Received : IEventProcessor<Event>
        {
            public readonly List<DateTime> Times = new List<DateTime>();

            public void ProcessEvent(Event source) => Times.Add(source.Time);

            public void Dispose()
            {
            }
        }

        [Fact]
        public void ContentEventsArePagedFromTheLastPositionUntilNoneAreLeft()
        {
            Store();
            var item = new SpaServiceConfiguration(new HostItemKey { ContainerId = "farm1", ItemId = "item1", ItemValue = Url }) { FolderName = "item1" };
            IManagedObjectConfiguration configuration;
            using (var farm = Farm())
                configuration = new ConfigurationManager(Path.Combine(Dir, "config")).CreateItemConfiguration(farm, item, new NoLockPolicy());
            var agent = new Events();
            var service = (ISharePointDataService)agent.GetTransparentProxy();
            var received = new Received();
            var log = new List<LogEventInfo>();
            var manager = new AuditStorageManager(configuration, received, new LogEventsCollection(log),
                CreationPolicyFactory.Create(() => CreationPolicyFactory.Create(() => new CustomResourceWrapper<ISharePointDataService>(service, Utils.NoDisposeStrategy))),
                CancellationToken.None);

            var changed = false;
            Assert.True(manager.StoreEvents(new AuditEventFilter(Site) { StartRange = Start, EndRange = Start.AddHours(2) }, ref changed));

            Assert.Equal(new[] { Start, Start.AddHours(1).AddMinutes(1), Start.AddHours(1).AddMinutes(2) }, agent.Asked);
            Assert.Equal(new[] { Start.AddHours(1), Start.AddHours(1).AddMinutes(1), Start.AddHours(1).AddMinutes(2) }, received.Times);
            Assert.Empty(log);
        }
    }
}
