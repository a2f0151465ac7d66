using System;
using System.Linq;
using Ellavan.AuditCore;
using EllaVan.ChangeReporterConfigurator;
using Xunit;

namespace Security.Tests.ChangeReporterConfigurator
{
    [Collection("AuditCore store")]
    public class ServicesTests : ConfiguratorStore
    {
        [Fact]
        public void LicencesServiceAddsALicenceAndReadsItBack()
        {
            using (IACNode counters = ACNodeFactory.CreateNode("LicenseCounters"))
                Server.Store(counters, EnumStoreMode.esmReplace);
            Guid system = Guid.NewGuid();
            var expires = new DateTime(2027, 3, 1, 12, 0, 0, DateTimeKind.Local);

            using (var configurator = new EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator())
            {
                ILicensesService service = configurator.GetLicensesService();
                service.Add(new LicenseInfo
                {
                    AuditedSystem = system,
                    CounterName = "Mailboxes",
                    CompanyName = "Example Ltd",
                    Type = LicenseInfo.LicenseType.Enterprise,
                    ExpirationDate = expires,
                    MaintenanceExpirationDate = expires,
                    LicenseCount = int.MaxValue,
                    Version = new Version(5, 3, 1),
                    IssuedAt = expires.AddYears(-1),
                });
            }

            using (var configurator = new EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator())
            {
                ILicensesService licences = configurator.GetLicensesService();
                Assert.True(licences.TryRead(system, out LicenseInfo read));
                Assert.Equal(system, read.Id);
                Assert.Equal(system, read.AuditedSystem);
                Assert.Equal("Mailboxes", read.CounterName);
                Assert.Equal("Example Ltd", read.CompanyName);
                Assert.Equal(LicenseInfo.LicenseType.Enterprise, read.Type);
                Assert.Equal(expires, read.ExpirationDate);
                Assert.Equal(int.MaxValue, read.LicenseCount);
                Assert.Equal(new Version(5, 3), read.Version);
                Assert.Equal(expires.AddYears(-1), read.IssuedAt);
                Assert.False(licences.TryRead(Guid.NewGuid(), out LicenseInfo _));
                Assert.Equal("Mailboxes", Assert.Single(licences.ReadLicenseCounterStore()).CounterName);
            }
        }

        static void AddUsage(IACNode system, string scope, int count, int excluded)
        {
            IACNode counter = system.AddChild(scope).AddChild("Counter");
            counter.SetAttribute("CounterName", "Mailboxes");
            counter.SetAttribute("LicenseCount", count);
            counter.SetAttribute("ExcludeCount", excluded);
        }

        [Fact]
        public void LicenceUsageSumsTheGivenScopeItemsUnlessATotalIsStored()
        {
            Guid perObject = Guid.NewGuid(), withTotal = Guid.NewGuid(), mo1 = Guid.NewGuid(), mo2 = Guid.NewGuid(), mo3 = Guid.NewGuid();
            using (IACNode usage = ACNodeFactory.CreateNode("LicenseUsage"))
            {
                IACNode first = usage.AddChild(perObject.ToString());
                AddUsage(first, mo1.ToString(), 10, 1);
                AddUsage(first, mo2.ToString(), 5, 2);
                AddUsage(first, mo3.ToString(), 100, 0);
                IACNode second = usage.AddChild(withTotal.ToString());
                AddUsage(second, mo1.ToString(), 10, 0);
                AddUsage(second, "TotalLicenseCount", 42, 3);
                Server.Store(usage, EnumStoreMode.esmReplace);
            }

            using (var configurator = new EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator())
            {
                ILicensesService licences = configurator.GetLicensesService();
                Assert.True(licences.TryRead(perObject, new[] { mo1, mo2 }, out LicenseUsageInfo sum));
                Assert.Equal(15, sum.LicenseCount);
                Assert.Equal(3, sum.ExcludedCount);

                Assert.True(licences.TryRead(withTotal, new[] { mo1 }, out int total));
                Assert.Equal(42, total);
                Assert.True(licences.TryRead(withTotal, out System.Collections.Generic.IEnumerable<LicenseUsageInfo> entries));
                Assert.Equal(LicenseUsageType.ByTotal, Assert.Single(entries).Type);

                Assert.False(licences.TryRead(Guid.NewGuid(), new[] { mo1 }, out int _));
            }
        }

        [Fact]
        public void AuditArchiveAccountServiceReadsUpdatesAndSavesTheAccount()
        {
            using (var configurator = new EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator())
            {
                IAuditArchiveAccountService accounts = configurator.GetAuditArchiveAccountService();
                AuditArchiveAccount account = accounts.Read();
                Assert.Equal("archiver", account.AccountName);
                Assert.Equal("secret", account.AccountPassword);
                Assert.False(account.UseCustomAccount);

                accounts.Update(new AuditArchiveAccount { AccountName = "svc-archive", AccountPassword = "p@ss", UseCustomAccount = true });
                accounts.Save();
            }

            using (var configurator = new EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator())
            {
                AuditArchiveAccount saved = configurator.GetAuditArchiveAccountService().Read();
                Assert.Equal("svc-archive", saved.AccountName);
                Assert.Equal("p@ss", saved.AccountPassword);
                Assert.True(saved.UseCustomAccount);
            }
        }

        [Fact]
        public void ContainerServiceListsManagedObjectContainers()
        {
            Guid container = Guid.NewGuid(), system = Guid.NewGuid(), scopeItem = Guid.NewGuid();
            IACNode mo = Configuration.GetChildByName("ManagedObjects").AddChild(container.ToString());
            mo.SetAttribute("Name", "Head office");
            mo.AddChild("AuditedSystems").AddChild(system.ToString()).AddChild("ScopeItems").AddChild(scopeItem.ToString());
            StoreConfiguration();

            using (var configurator = new EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator())
            {
                Container read = Assert.Single(configurator.GetContainerService().Read());
                Assert.Equal(container, read.Id);
                Assert.Equal("Head office", read.Name);
                AuditedSystemInfo audited = Assert.Single(read.AuditedSystems);
                Assert.Equal(system, audited.Id);
                Assert.Equal(scopeItem, Assert.Single(audited.ScopeItems));
            }
        }
    }
}
