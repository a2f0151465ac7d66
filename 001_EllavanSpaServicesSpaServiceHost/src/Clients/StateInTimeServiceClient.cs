/*
 * Client for the state-in-time service. Each IStateInTimeService member passes its arguments
 * unchanged to the Channel inherited from ClientBaseEx and returns the channel's result. Through
 * one object built from a Configuration, callers can ping, read the collect status level, list
 * snapshots, query task state, and start or cancel a collect.
 */
using System.Collections.Generic;
using System.ServiceModel;

using Common.Logging;

using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Services.Interfaces.StateInTime;
using Ellavan.Spa.Common.Services;

namespace Ellavan.Spa.Services.SpaServiceHost.Clients
{
	internal class StateInTimeServiceClient : ClientBaseEx<IStateInTimeService>, IStateInTimeService
	{
		public StateInTimeServiceClient(System.Configuration.Configuration configuration)
			: base(configuration)
		{
		}

		private static readonly ILog log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Ping is implemented explicitly, so callers can reach it only through an IPingService
		/// reference.
		/// </summary>
		void IPingService.Ping()
		{
			Channel.Ping();
		}

		public LogEventLevel GetCollectStatusLevel()
		{
			return Channel.GetCollectStatusLevel();
		}

		public List<string> GetAvailableSnapshots()
		{
			return Channel.GetAvailableSnapshots();
		}

		public InstanceTaskStates GetTaskState()
		{
			return Channel.GetTaskState();
		}

		public bool StartCollect(SitConfiguration sitConfiguration)
		{
			return Channel.StartCollect(sitConfiguration);
		}

		public bool CancelCollect()
		{
			return Channel.CancelCollect();
		}
	}
}
