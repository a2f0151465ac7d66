/*
 * Serves health data and a ping for a WCF service host. The parameterless constructor gets its
 * health data provider from the host that serves the current operation, while the other
 * constructor takes one directly. The log summary call reads per-level counts from the provider
 * and converts each level into the service's own level type. Ping only writes a trace entry.
 */
using System.Linq;
using System.ServiceModel;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Common.Services;
using Ellavan.Spa.Services.Interfaces;

using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Sit;
using Ellavan.Spa.Common;

using Common.Logging;

namespace Ellavan.Spa.Services
{
    [ErrorHandlerBehavior(typeof(ErrorHandler<DefaultLogManager>), DefaultExceptionType = typeof(ServerRuntimeException))]
    public class HealthService : IHealthService, IPingService
    {
		readonly Ellavan.Spa.Common.Core.Health.IHealthDataProvider provider;
        private static readonly ILog logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// WCF makes the service per call: the provider is the serving host's.
        /// </summary>
        public HealthService() : this(CreateProvider(OperationContext.Current))
        {
        }

        public HealthService(Ellavan.Spa.Common.Core.Health.IHealthDataProvider provider)
        {
            this.provider = provider;
        }

        public System.Collections.Generic.IDictionary<LogEventLevel, uint> GetLogEventsSummary()
        {
            var data = this.provider.GetLogEventsSummary();
            // Keys go through the converter and counts are copied as they are; a summary holding
            // two levels with counts 5 and 0 gives two entries with those counts. If two source
            // levels convert to the same level, ToDictionary throws.
            return data.Select(kvp => new System.Collections.Generic.KeyValuePair<LogEventLevel, uint>(TypeConverter.Convert(kvp.Key), kvp.Value)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        private static IHealthDataProvider CreateProvider(OperationContext context)
        {
            // Reads the serving host's parameters from the operation context and calls Create on
            // their health data provider to get the instance this service uses.
            var result = SpaService.CustomServiceHostBase.GetParameters(context, true).HealthDataProvider.Create();
            return result;
        }

        void IPingService.Ping()
        {
            logger.Trace("Ping");
        }
    }
}
