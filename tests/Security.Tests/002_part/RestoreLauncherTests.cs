using System;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Security.Tests.AdcrAgent;
using Security.Tests.AuditCore;
using Xunit;

namespace Security.Tests.AdcrRestoreLauncher
{
    [Collection("AuditCore store")]
    public class RestoreLauncherTests : StoreFolderTest
    {
        // The product GUID the run traces and checks the licence under is a hidden string: the
        // launcher stops at it with its error box (closed here after the wait).
        [Fact]
        public void TheLauncherStopsAtTheHiddenProductGuid()
        {
            string exe = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(Agent).Assembly.Location), "ADCR.Agent2.exe");
            var run = Agent.Run(exe, Dir, 20);
            Assert.Contains("-1229085790Guid should contain 32 digits", run.Trace);
            Assert.Contains("Program.Main", run.Trace);
        }

        [Fact]
        public void NoStoredLicenceReadsUnavailable()
        {
            Guid product = Guid.NewGuid();
            Assert.True(new LicenseManager(product).Unavailable);
            Assert.False(new LicenseVerifier().CheckLicense(product));

            using (IACNode licences = ACNodeFactory.CreateNode("LicenseCounters"))
            {
                IACNode info = licences.AddChild(product.ToString()).AddChild("LicenseInfo");
                info.SetAttribute("Type", "Enterprise");
                info.SetAttribute("ExpirationDate", "INT_MAX");
                ConfigServerFactory.GetInstance().Store(licences, EnumStoreMode.esmUpdate);
            }
            var licence = new LicenseManager(product);
            Assert.False(licence.Unavailable || licence.Expired || licence.Freeware);
            Assert.True(new LicenseVerifier().CheckLicense(product));
        }
    }
}
