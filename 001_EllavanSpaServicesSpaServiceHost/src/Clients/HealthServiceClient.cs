/*
 * Gives IHealthService access through the Channel of its base client, returning the service's
 * per-level count of log events as it arrives. Like the configuration client, it adds an explicit
 * IPingService.Ping that forwards the ping and then writes a trace.
 */
using System.Collections.Generic;

using Common.Logging;

using Ellavan.Spa.Common.Services;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Services.SpaServiceHost.Clients
{
    internal class HealthServiceClient 
        : ClientBaseEx<IHealthService>, IHealthService, IPingService
    {
    	public HealthServiceClient(System.Configuration.Configuration configuration)
    		: base(configuration)
    	{
    	}


        #region Fields

        /// <summary>
        /// Shared by all instances; written to only by Ping.
        /// </summary>
        private static readonly ILog log = LogManager.GetCurrentClassLogger();
        #endregion

        

        #region IHealthService methods

        public IDictionary<LogEventLevel, uint> GetLogEventsSummary()
        {
            return Channel.GetLogEventsSummary();
        }

        #endregion

        #region IPingService methods

        void IPingService.Ping()
        {
            ((IPingService)Channel).Ping();
            // Runs only if the forwarded Ping returned without throwing.
            log.Trace($@"Calling {nameof(IHealthService)}::{nameof(IPingService)}::Ping()...");
            return;
        }

        #endregion
    }
}
