using System;
using System.Threading;
using Ellavan.Spa.Common.Services;
using Ellavan.Spa.Services.Interfaces;

// The ping check the host makes before it uses an item's service (001's clients): the service is
// pinged up to Attempts times, SleepTimeout milliseconds apart. Written from its callers.

namespace Ellavan.Spa.Common.Configurations
{
    public interface IServicePingConfiguration
    {
        int Attempts { get; }

        int SleepTimeout { get; }
    }

    public class ServicePingConfiguration : IServicePingConfiguration
    {
        public int Attempts { get; set; }

        public int SleepTimeout { get; set; }
    }

    [Serializable]
    public class PingServiceFailedException : Exception
    {
        public PingServiceFailedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public static class ServiceFactoryExtensions
    {
        /// <summary>
        /// A client of the service that answered its ping; PingServiceFailedException when it
        /// answered none of the attempts.
        /// </summary>
        public static CustomResourceWrapper<TService> GetPingService<TService, TClientFactory, TClient>(
            this ServiceFactory<System.Configuration.Configuration> factory,
            Ellavan.Spa.Common.CancellationToken cancellationToken,
            IServicePingConfiguration pingConfiguration)
            where TService : class, IPingService
            where TClient : class, TService
            where TClientFactory : IContextCreationPolicy<TClient, System.Configuration.Configuration>, new()
        {
            int attempts = pingConfiguration == null || pingConfiguration.Attempts < 1 ? 1 : pingConfiguration.Attempts;
            Exception last = null;
            for (int attempt = 0; attempt < attempts; attempt++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                CustomResourceWrapper<TService> client = factory.GetServiceEx<TService, TClientFactory, TClient>();
                try
                {
                    client.Get().Ping();
                    return client;
                }
                catch (Exception ex)
                {
                    client.Dispose();
                    last = ex;
                }
                if (attempt + 1 < attempts && pingConfiguration != null)
                {
                    cancellationToken.WaitHandle.WaitOne(pingConfiguration.SleepTimeout);
                }
            }
            throw new PingServiceFailedException(string.Format("The service {0} did not answer its ping", typeof(TService).Name), last);
        }
    }
}
