using System;

namespace Ellavan.Spa.Common.Services
{
    /// <summary>
    /// Makes WCF clients from a configuration the configuration factory gives, through a client
    /// factory; the wrapper closes the client (aborts a faulted one) when disposed.
    /// </summary>
    public class ServiceFactory<TConfiguration>
    {
        private readonly ICreationPolicy<TConfiguration> configurationFactory;

        public ServiceFactory(ICreationPolicy<TConfiguration> configurationFactory)
        {
            if (configurationFactory == null) throw new ArgumentNullException("configurationFactory");
            this.configurationFactory = configurationFactory;
        }

        public CustomResourceWrapper<TService> GetServiceEx<TService, TClientFactory, TClient>()
            where TService : class
            where TClient : class, TService
            where TClientFactory : IContextCreationPolicy<TClient, TConfiguration>, new()
        {
            TService client = new TClientFactory().Create(configurationFactory.Create());
            return new CustomResourceWrapper<TService>(client, WcfServiceUtils.DisposeService<TService>);
        }
    }
}
