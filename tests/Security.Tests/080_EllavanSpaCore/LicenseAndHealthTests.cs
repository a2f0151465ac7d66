using System;
using System.IO;
using System.Linq;
using System.Text;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.License;
using Ellavan.Spa.Core.Logging;
using Security.Tests.AuditCore;
using Xunit;

namespace Security.Tests.SpaCore
{
    [Collection("AuditCore store")]
    public class LicenseAndHealthTests : StoreFolderTest
    {
        [Fact]
        public void WithNoLicenceStoredTheLicenceIsUnavailable()
        {
            var server = ConfigServerFactory.GetInstance();
            using (var root = ACNodeFactory.CreateNode("LicenseCounters"))
                server.Store(root, EnumStoreMode.esmReplace);

            var license = new LicenseManager(Ellavan.Spa.Core.ProductInfo.Get().AuditSystemId.ToString(), new RootNode(server)).GetLicense();

            Assert.True(license.IsUnavailable);
            Assert.False(license.IsExpired);
            Assert.False(license.IsOutOfComplience);
            Assert.False(license.IsRiskAssessmentEnabled);
            Assert.Equal(long.MaxValue, license.DaysLeft);
        }

        [Fact]
        public void HealthEntriesWrittenToADataSetAreReadBack()
        {
            var file = Path.Combine(Dir, "Health", "health.dat");
            var accessor = new DataSetAccessorFactory(new Version(1, 0), new UTF8Encoding(false))
                .GetDataSet(file, new JsonObjectSerializer<LogEventInfo>(), DataSetUtils.GetDefaultTextTraits());
            using (var writer = accessor.Create())
            {
                LogUtils.LogEvent(writer, EventsHelper.GetAgentNotFoundEvent("http://ca.example:2013"));
                HostLogUtils.LogUnexpectedError(writer, new InvalidOperationException("disk full"));
            }

            var read = new DataSetCustomReader(new LogEventFactory()).GetRecords(new[] { (IDataSetAccessor<LogEventInfo>)accessor }, null).ToList();

            Assert.Equal(2, read.Count);
            Assert.Equal(NativeConstants.AGENT_NOT_FOUND_ERROR, read[0].Id);
            Assert.Equal("http://ca.example:2013", read[0].Parameters[0]);
            Assert.Equal(NativeConstants.HOST_UNEXPECTED_ERROR, read[1].Id);
            Assert.Equal(LogEventLevel.Error, read[1].Level);
            Assert.Contains("disk full", read[1].Parameters.Last());
        }
    }
}
