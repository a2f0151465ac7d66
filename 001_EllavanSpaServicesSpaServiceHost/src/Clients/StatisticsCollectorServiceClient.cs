/*
 * Client for the statistics collector service that forwards each call, keyed by a sitId Guid,
 * straight to the inherited Channel.
 */
using System;

using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Sit.CollectUsageStatistics;
using Ellavan.Spa.Common.Services;

namespace Ellavan.Spa.Services.SpaServiceHost.Clients
{
	internal class StatisticsCollectorServiceClient : ClientBaseEx<IStatisticsCollectorService>, IStatisticsCollectorService
	{
		public StatisticsCollectorServiceClient(System.Configuration.Configuration configuration)
			: base(configuration)
		{
		}

		public void StartCollect(Guid sitId)
		{
			Channel.StartCollect(sitId);
		}

		/// <summary>
		/// The out statistics value and the boolean result both come from the channel call.
		/// </summary>
		public bool TryGetCollectedStatistics(Guid sitId, out SPAUsageStatistics statistics)
		{
			return Channel.TryGetCollectedStatistics(sitId, out statistics);
		}

		public void CancelCollect(Guid sitId)
		{
			Channel.CancelCollect(sitId);
		}

		public void Ping()
		{
			Channel.Ping();
		}
	}
}
