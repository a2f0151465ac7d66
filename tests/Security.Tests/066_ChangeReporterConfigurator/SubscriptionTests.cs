using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using EllaVan.ChangeReporterConfigurator;
using Xunit;

namespace Security.Tests.ChangeReporterConfigurator
{
    [Collection("AuditCore store")]
    public class SubscriptionTests : ConfiguratorStore
    {
        [Fact]
        public void RaisesConfigurationChangedWhenTheWatchedNodeChanges()
        {
            var seen = new List<SubscriptionEventArgs>();
            using (var subscription = new ScheduleConfigurationSubscription())
            {
                subscription.ConfigurationChanged += (sender, e) => seen.Add(e);
                subscription.Subscribe();

                // A change below the watched node is not one of its own settings.
                Common("AccountInfo").AddChild("Schedules").SetAttribute("Interval", 5);
                StoreConfiguration();
                Assert.Empty(seen);

                Common("AccountInfo").SetAttribute("UserName", "scheduler");
                StoreConfiguration();
                SubscriptionEventArgs changed = Assert.Single(seen);
                Assert.Equal("Configuration/CommonSettings/AccountInfo", changed.SubscribeModification.Path);

                subscription.Unsubscribe();
                Common("AccountInfo").SetAttribute("UserName", "other");
                StoreConfiguration();
                Assert.Single(seen);
            }
        }
    }
}
