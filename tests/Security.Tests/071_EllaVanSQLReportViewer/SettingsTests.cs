using System;
using System.IO;
using EllaVan.SQLReportViewer;
using Microsoft.SqlServer.ReportingServices2005;
using ReportServerStub;
using Xunit;

namespace Security.Tests.SQLReportViewer
{
    public class SettingsTests
    {
        [Fact]
        public void PolicyManagerSavesTheRootPoliciesAndReadsThemBack()
        {
            string catalog = Path.Combine(Path.GetTempPath(), "catalog-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(catalog);
            try
            {
                using (var server = new ReportServer(catalog))
                {
                    using (var manager = new PolicyManager(server.Url, @"REPORTS\admin", "secret"))
                    {
                        manager.Load();
                        Assert.Empty(manager.Policies);
                        Role browser = PolicyManager.GetRole(manager.RoleList, "Browser");
                        manager.Policies.Add(new Policy { GroupUserName = @"REPORTS\auditors", Roles = new[] { browser } });
                        manager.Save();
                    }

                    using (var manager = new PolicyManager(server.Url))
                    {
                        manager.Load();
                        Policy policy = Assert.Single(manager.Policies);
                        Assert.Equal(@"REPORTS\auditors", policy.GroupUserName);
                        Assert.True(PolicyManager.IsPolicyContainsRole(policy, "Browser"));
                        Assert.False(PolicyManager.IsPolicyContainsRole(policy, "Publisher"));
                    }
                }
            }
            finally
            {
                Directory.Delete(catalog, true);
            }
        }

        [Fact]
        public void RenderingSettingsAreSavedBesideTheLibraryAndReloadedWithTheCultureNormalized()
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(RenderingSettingsManager).Assembly.Location), "RenderingSettings.xml");
            try
            {
                var manager = new RenderingSettingsManager();
                Assert.Equal(string.Empty, manager.Load().AcceptLanguage);

                manager.Save(new RenderingSettings { AcceptLanguage = "de-de" });
                Assert.Equal("de-DE", new RenderingSettingsManager().Load().AcceptLanguage);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
