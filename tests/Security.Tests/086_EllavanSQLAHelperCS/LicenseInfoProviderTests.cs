using System;
using System.Globalization;
using Ellavan.AuditCore;
using Ellavan.SQLA.Helper.CS.License;
using Security.Tests.AuditCore;
using Xunit;

namespace Security.Tests.SQLAHelper
{
    [Collection("AuditCore store")]
    public class LicenseInfoProviderTests : StoreFolderTest
    {
        readonly IConfigServer server = ConfigServerFactory.GetInstance();

        void StoreLicense(string type, string expiration, bool outOfCompliance = false)
        {
            using (IACNode licenses = ACNodeFactory.CreateNode("LicenseCounters"))
            {
                licenses.SetAttribute("OutOfCompliance", outOfCompliance);
                IACNode info = licenses.AddChild("SQLA").AddChild("LicenseInfo", "LicenseInfo");
                info.SetAttribute("Type", type);
                info.SetAttribute("ExpirationDate", expiration);
                server.Store(licenses, EnumStoreMode.esmReplace);
            }
        }

        static string InDays(double days) =>
            DateTime.UtcNow.AddDays(days).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);

        [Fact]
        public void ReportsAnExpiredLicence()
        {
            StoreLicense("Enterprise", InDays(-3));
            var licence = new LicenseInfoProvider();

            Assert.True(licence.IsExpired);
            Assert.True(licence.DaysLeft < 0);
            Assert.False(licence.IsEvaluation);
            Assert.False(licence.IsUnavailable);
            Assert.Equal("Enterprise", licence.Type);
        }

        [Fact]
        public void ReportsAnEvaluationLicence()
        {
            StoreLicense("Trial", InDays(10.5));
            var licence = new LicenseInfoProvider();

            Assert.True(licence.IsEvaluation);
            Assert.False(licence.IsExpired);
            Assert.Equal(10, licence.DaysLeft);
            Assert.False(licence.IsOutOfCompliance);
        }

        [Fact]
        public void ReportsAnOutOfComplianceLicenceOnEachRead()
        {
            StoreLicense("Enterprise", "INT_MAX");
            var licence = new LicenseInfoProvider();
            Assert.False(licence.IsOutOfCompliance);
            Assert.Equal(long.MaxValue, licence.DaysLeft);

            StoreLicense("Enterprise", "INT_MAX", outOfCompliance: true);
            Assert.True(licence.IsOutOfCompliance);
            Assert.False(licence.IsExpired);
        }

        [Fact]
        public void ASystemWithoutLicenceIsUnavailableAndNoStoreFails()
        {
            Assert.Throws<Hrx>(() => new LicenseInfoProvider());

            using (IACNode licenses = ACNodeFactory.CreateNode("LicenseCounters"))
                server.Store(licenses, EnumStoreMode.esmUpdate);
            var licence = new LicenseInfoProvider();
            Assert.True(licence.IsUnavailable);
            Assert.False(licence.IsFreeware);
        }
    }
}
