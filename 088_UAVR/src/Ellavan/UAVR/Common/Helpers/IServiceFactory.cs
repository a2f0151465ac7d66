/*
 * A service locator base class for registering and looking up services by type and for a
 * configuration logger. Instance returns the shared object held by the Impl class of the same
 * name.
 */
namespace Ellavan.UAVR.Common.Helpers
{
    using global::UAVR.Common;

    public abstract class IServiceFactory
    {
        /// <summary>
        /// Singleton instance of IServiceFactory implementation 
        /// </summary>
        public static IServiceFactory Instance => Impl.IServiceFactory.Instance;

        public abstract bool RegisterService<T>(T obj) where T: class;

        /// <summary>
        /// The service is returned through the out parameter, alongside a bool result.
        /// </summary>
        public abstract bool GetService<T>(out T obj) where T: class;

        public abstract bool RegisterConfigurationLogger(ILogger obj);

        public abstract ILogger GetConfigurationLogger();
    }
}
