using Common.Logging;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime;
using Ellavan.Spa.Common;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.Interfaces.StateInTime;
using Ellavan.Spa.Sit.GroupMembers;
using Ellavan.Spa.Common.Sit.StatusStorage;

namespace Ellavan.Spa.Sit.Collect
{
    public static class SitCollectorFactory
    {
        public static SitCollector GetSitCollector(string dataPath, string snapPath, CustomResourceWrapper<IStateInTimeService> service,
            IGroupMembersPagedAsyncLookup lookup, SitConfiguration configuration, IManagedObjectConfiguration mo,
            ICollectStatus collectStatus, CancellationToken token, ILog logger)
        {
            return new SitCollector(dataPath, snapPath, service, lookup, configuration, collectStatus, token, logger);
        }
    }
}
