/*
 * Supplies the default lock policy and file name for host configuration, and builds host
 * configuration managers that store their data in an XML file.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Storage;
using Ellavan.Spa.Common.Storage;
using Ellavan.Spa.Core.Services;

namespace Ellavan.Spa.Core.Configurations
{
    public class HostConfigurationManagerFactory
    {
        public static MutexLockPolicy GetDefaultLockPolicy()
        {
            // The lock is keyed by the host configuration mutex name from ServiceConfiguration.
            return new MutexLockPolicy(ServiceConfiguration.HostConfigMutexName);
        }

        public static string GetDefaultFileName()
        {
            return ProductConfigurationHelper.GetHostConfigurationFileName(ProductInfo.Get());
        }

        /// <summary>
        /// Wraps XML file storage in a decorator that holds fileName as its context, so the manager
        /// works against that one file under the given lock policy.
        /// </summary>
        public static HostConfigurationManager<HostItemKey, SpaServiceConfiguration> Create(string fileName, ILockPolicy lockPolicy)
        {
            var storage = new ContextStorageDecorator<string, HostConfiguration<SpaServiceConfiguration>>(
                new XmlFileContextStorage<HostConfiguration<SpaServiceConfiguration>>(),
                fileName);
            return new HostConfigurationManager<HostItemKey, SpaServiceConfiguration>(lockPolicy, storage);
        }
    }
}
