using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Xunit;

namespace Security.Tests.SharePointAuditServices
{
    public class AuditConfigurationTests
    {
        private static AuditConfiguration Build(SiteKey site, Guid web, Guid list)
        {
            var listConfiguration = new ListAuditConfiguration { Id = list };
            listConfiguration.ItemOperations.Add(ItemAuditOperation.ItemDeleted);
            var webConfiguration = new WebAuditConfiguration { Id = web };
            webConfiguration.ListConfigurations.Add(listConfiguration);
            var siteConfiguration = new SiteAuditConfiguration { Id = site, SecurityOperations = SecurityOperations.None };
            siteConfiguration.WebConfigurations.Add(webConfiguration);
            var configuration = new AuditConfiguration();
            configuration.SiteConfigurations.Add(siteConfiguration);
            return configuration;
        }

        [Fact]
        public void EntriesAreTheSameEntryWhenTheirIdsAre()
        {
            var site = new SiteKey(Guid.NewGuid(), Guid.NewGuid());
            var configuration = Build(site, Guid.NewGuid(), Guid.NewGuid());

            // A second entry for the same site collection is not added, whatever it audits.
            Assert.False(configuration.SiteConfigurations.Add(new SiteAuditConfiguration { Id = new SiteKey(site) }));
            Assert.True(configuration.SiteConfigurations.Add(new SiteAuditConfiguration { Id = new SiteKey(Guid.NewGuid(), site.WebApplicationId) }));
            Assert.False(new WebAuditConfiguration().Equals(new ListAuditConfiguration()));
        }

        [Fact]
        public void CopyAndDataContractRoundTripGiveEqualEntries()
        {
            var site = new SiteKey(Guid.NewGuid(), Guid.NewGuid());
            var source = Build(site, Guid.NewGuid(), Guid.NewGuid());

            var copy = new AuditConfiguration(source);
            var serializer = new DataContractSerializer(typeof(AuditConfiguration));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, source);
            stream.Position = 0;
            var read = (AuditConfiguration)serializer.ReadObject(stream);

            foreach (var other in new[] { copy, read })
            {
                Assert.True(source.SiteConfigurations.SetEquals(other.SiteConfigurations));
                var list = other.SiteConfigurations.Single().WebConfigurations.Single().ListConfigurations.Single();
                Assert.Equal(ItemAuditOperation.ItemDeleted, list.ItemOperations.Single());
            }

            copy.SiteConfigurations.Single().WebConfigurations.Clear();
            Assert.Single(source.SiteConfigurations.Single().WebConfigurations);
        }
    }
}
