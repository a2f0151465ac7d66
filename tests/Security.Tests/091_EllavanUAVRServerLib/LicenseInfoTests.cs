using System;
using System.Globalization;
using Ellavan.AuditCore;
using Ellavan.UAVR.ConfigurationModel;
using Ellavan.UAVR.ServerLib.Licensing;
using Security.Tests.AuditCore;
using Xunit;

namespace Security.Tests.UAVRServerLib
{
    [Collection("AuditCore store")]
    public class LicenseInfoTests : StoreFolderTest
    {
        readonly IConfigServer server = ConfigServerFactory.GetInstance();

        void StoreLicense(string type, string expiration, string count, string maintenance, bool outOfCompliance = false)
        {
            using (IACNode licenses = ACNodeFactory.CreateNode("LicenseCounters"))
            {
                licenses.SetAttribute("OutOfCompliance", outOfCompliance);
                IACNode info = licenses.AddChild(ConfigSettingsConstants.CollectorGuid).AddChild("LicenseInfo", "LicenseInfo");
                info.SetAttribute("Type", type);
                info.SetAttribute("ExpirationDate", expiration);
                info.SetAttribute("LicenseCount", count);
                info.SetAttribute("MaintenanceExpirationDate", maintenance);
                server.Store(licenses, EnumStoreMode.esmReplace);
            }
        }

        static string InDays(double days) =>
            DateTime.UtcNow.AddDays(days).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);

        [Fact]
        public void ReportsAnEvaluationLicenceWithItsDaysAndCount()
        {
            StoreLicense("Trial", InDays(10.5), "25", InDays(20.5));
            var licence = new LicenseInfo();

            Assert.True(licence.IsEval);
            Assert.True(licence.IsValid);
            Assert.False(licence.IsOutOfCompliance);
            Assert.Equal(10, licence.LicenseDaysLeft);
            Assert.Equal(20, licence.SupportDaysLeft);
            Assert.Equal(25, licence.LicenseComputerCount);
            Assert.Equal("25", licence.ComputerLicenseViolationMessage);
        }

        [Fact]
        public void ReportsAnExpiredLicenceAndEndedSupport()
        {
            StoreLicense("Enterprise", InDays(-3), "INT_MAX", InDays(-1));
            var licence = new LicenseInfo();

            Assert.False(licence.IsValid);
            Assert.False(licence.IsEval);
            Assert.True(licence.LicenseDaysLeft < 0);
            Assert.Equal(0, licence.SupportDaysLeft);
            Assert.Equal(int.MaxValue, licence.LicenseComputerCount);
        }

        [Fact]
        public void ReportsAnOutOfComplianceAndAnUnavailableLicence()
        {
            StoreLicense("Enterprise", "INT_MAX", "10", "INT_MAX", outOfCompliance: true);
            var licence = new LicenseInfo();
            Assert.True(licence.IsOutOfCompliance);
            Assert.True(licence.IsValid);
            Assert.Equal((int.MaxValue, int.MaxValue), (licence.LicenseDaysLeft, licence.SupportDaysLeft));

            using (IACNode licenses = ACNodeFactory.CreateNode("LicenseCounters"))
                server.Store(licenses, EnumStoreMode.esmReplace);
            var none = new LicenseInfo();
            Assert.True(none.IsUnavaiable);
            Assert.False(none.IsValid);
            Assert.Equal(0, none.LicenseComputerCount);
        }
    }
}
