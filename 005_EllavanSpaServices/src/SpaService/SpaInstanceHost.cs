/*
 * Hosts one SPA instance. The constructor builds six WCF service hosts (management, configuration,
 * task, health, state-in-time and statistics) from one shared parameter set. Open starts them and
 * the background task manager, and Close shuts them down and stops background work. Parameters
 * reach the hosts through a static registry keyed by the generic host type. The registry is filled
 * just before the hosts are built and emptied right after, under a process-wide lock. Dispose
 * calls Close only while the host is marked open, and passes a zero timeout.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Services.SpaService.Properties;
using Ellavan.Spa.Services.SpaService.Tasks.BackgroundTaskManager;
using Ellavan.Spa.Services.SpaService.Tasks.SitInstanceManager;
using Ellavan.Spa.Sit.CollectUsageStatistics;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Services.SpaService
{
	/// <summary>
	/// Spa Instance host
	/// </summary>
	sealed class SpaInstanceHost : IServiceHost
	{
		#region Constructors

		/// <summary>
		/// SPA instance host.
		/// </summary>
		/// <param name="managedObjectConfiguration">Managed object configuration.</param>
		/// <param name="eventProcessorFactory">Audit event processor factory.</param>
		/// <param name="backgroundTaskManager">Background job task manager.</param>
		/// <param name="healthProviderFactory">Health data provider factory.</param>
		/// <param name="consoleConfigurationFactory">Console configuration factory.</param>
		/// <param name="dataSetWriter">Data set writer.</param>
		/// <param name="instanceName">Name of instance.</param>
		/// <param name="sitInstanceManager">Manager of SIT instances.</param>
		/// <param name="statisticsCollectorFactory">Statistics collector factory.</param>
		public SpaInstanceHost(
			IManagedObjectConfiguration managedObjectConfiguration,
			ICreationPolicy<IEventProcessor<Event>> eventProcessorFactory,
			IBackgroundTaskManager backgroundTaskManager,
			ICreationPolicy<IHealthDataProvider> healthProviderFactory,
			ICreationPolicy<IConsoleConfiguration> consoleConfigurationFactory,
			IDataSetWriter<LogEventInfo> dataSetWriter,
			string instanceName,
			SitInstanceManager sitInstanceManager,
			IContextCreationPolicy<IStatisticsCollector, Guid> statisticsCollectorFactory)
		{
			// The registry is a static, unsynchronized Dictionary shared by every SpaInstanceHost,
			// and every instance uses the same key. The lock keeps one constructor's Register,
			// host creation and Unregister from interleaving with another's.
			lock (syncRoot)
			{
				// Adds Validator to the process-wide ServicePointManager callback on each
				// construction, before any host exists.
				Prepare();

				IManagedObjectConfiguration configuration = managedObjectConfiguration;
				this.backgroundTaskManager = backgroundTaskManager;
				this.dataSetWriter = dataSetWriter;
				this.instanceName = instanceName;
				this.sitInstanceManager = sitInstanceManager;
				this.isOpened = false;

				HostParameters parameters = new HostParameters(
					configuration,
					eventProcessorFactory,
					this.backgroundTaskManager,
					healthProviderFactory,
					consoleConfigurationFactory,
					sitInstanceManager,
					statisticsCollectorFactory);

				// All six hosts below are of type CustomServiceHost<HostParametersRegistry>, so
				// one key serves them all. Register overwrites any earlier entry under that key.
				HostParametersRegistry.Register(typeof(CustomServiceHost<HostParametersRegistry>), parameters);

				try
				{
					this.managementServiceHost = new CustomServiceHost<HostParametersRegistry>(typeof(ManagementService));
					this.configurationServiceHost = new CustomServiceHost<HostParametersRegistry>(typeof(ConfigurationService));
					this.taskServiceHost = new CustomServiceHost<HostParametersRegistry>(typeof(TaskService));
					this.healthServiceHost = new CustomServiceHost<HostParametersRegistry>(typeof(HealthService));
					this.stateInTimeServiceHost = new CustomServiceHost<HostParametersRegistry>(typeof(StateInTimeService));
					this.statisticsServiceHost = new CustomServiceHost<HostParametersRegistry>(typeof(StatisticsCollectorService));
				}
				finally
				{
					// Runs even when a host constructor throws, so this instance's parameters are
					// not left in the static registry for the next construction.
					HostParametersRegistry.Unregister(typeof(CustomServiceHost<HostParametersRegistry>));
				}
			}
		}

		#endregion Constructors

		#region Public methods

		/// <summary>
		/// Open service host.
		/// </summary>
		public void Open()
		{
            log.Info("Service host is opening...");

			// Hosts open in a fixed order. If one throws, the hosts before it stay open, the
			// background task manager is not started and isOpened stays false.
			this.managementServiceHost.Open();
			this.configurationServiceHost.Open();
			this.taskServiceHost.Open();
			this.healthServiceHost.Open();
            this.stateInTimeServiceHost.Open();
            this.statisticsServiceHost.Open();
            // Background tasks start only after all six endpoints are open.
            this.backgroundTaskManager.Start();

            LogUtils.LogEvent(this.dataSetWriter, EventsHelper.GetStartServiceEvent(this.GetInstanceName()));

			// Set last, so a failure anywhere above leaves the host marked closed and Dispose will
			// not try to close it.
			this.isOpened = true;
		}

		/// <summary>
		/// Close service host.
		/// </summary>
		/// <param name="timeout">The time within which the host must be closed.</param>
		public void Close(TimeSpan timeout)
		{
			log.Info("Service host is closing...");

			// Statistics closes before state-in-time, the reverse of their order in Open. Each
			// Trace shows how far shutdown got if a later Close throws.
			this.managementServiceHost.Close();
            log.Trace("Closed management service");
			this.configurationServiceHost.Close();
            log.Trace("Closed configuration service");
			this.taskServiceHost.Close();
            log.Trace("Closed task service");
			this.healthServiceHost.Close();
            log.Trace("Closed health service");
            this.statisticsServiceHost.Close();
            log.Trace("Closed statistics service");
			this.stateInTimeServiceHost.Close();
            log.Trace("Closed state in time service");

            // The SIT instance manager is disposed only after every endpoint is closed, and before
            // the background task manager gets up to the timeout to stop.
            this.sitInstanceManager.Dispose();
			this.backgroundTaskManager.Stop(timeout);
			// Cleared before the stop event is logged, so if that logging throws, a later Dispose
			// will not run Close a second time.
			this.isOpened = false;

			LogUtils.LogEvent(this.dataSetWriter, EventsHelper.GetStopServiceEvent(this.GetInstanceName()));
		}

		#endregion Public methods

		#region Private methods

		/// <summary>
		/// Gets instance name.
		/// </summary>
		private string GetInstanceName()
		{
			return this.instanceName;
		}

		/// <summary>
		/// Disposes all resources of single instance
		/// Typically this instance is disposed
		/// when services stops or instacnce is removed (disabled).
		/// </summary>
		public void Dispose()
		{
			// Skips hosts that were never opened or are already closed. The zero TimeSpan gives
			// the background task manager no wait time to stop.
			if (this.isOpened)
			{
				this.Close(new TimeSpan());
			}
		}

        static void Prepare()
        {
            // ServicePointManager's callback is process-wide, so Validator judges every
            // certificate checked through ServicePointManager in this process, not only this
            // host's.
            ServicePointManager.ServerCertificateValidationCallback += Validator;
        }

        static bool Validator(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
        {
            // Only the first matching flag in this chain of checks is logged. With chain errors
            // and a name mismatch together, only the chain statuses are written, one warning per
            // ChainStatus entry, naming the certificate subject.
            if ((error & SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.RemoteCertificateChainErrors)
            {
                foreach (var status in chain.ChainStatus)
                {
                    periodicalLogger.WriteWarning(String.Format(CultureInfo.InvariantCulture, "Certificate '{0}' has an error {1} '{2}'", cert.Subject, status.Status, status.StatusInformation));
                }
            }
            else if ((error & SslPolicyErrors.RemoteCertificateNotAvailable) == SslPolicyErrors.RemoteCertificateNotAvailable)
            {
                periodicalLogger.WriteWarning(Resources.SSLCertrificateNoAvailableMessage);
            }
            else if ((error & SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateNameMismatch)
            {
                periodicalLogger.WriteWarning(Resources.SSLCertrificateNameMismatchMessage);
            }
            
            // Logging does not change the outcome: the certificate is accepted only when there are
            // no policy errors at all.
            return error == SslPolicyErrors.None;
        }

		#endregion Private methods

		#region Private types

		/// <summary>
		/// Registry of host parameters used while the service hosts are created.
		/// </summary>
		private sealed class HostParametersRegistry : IServiceParametersProvider
		{
		    /// <summary>
		    /// Static, so it is shared by all SpaInstanceHost objects. It is not thread-safe on its
		    /// own and relies on the constructor's lock.
		    /// </summary>
		    static readonly IDictionary<Type, HostParameters> container = new Dictionary<Type, HostParameters>();

			#region IServiceParametersProvider Members

			/// <summary>
			/// Returns null for a type that is not registered, for example after Unregister has
			/// run.
			/// </summary>
			public HostParameters GetParameters(Type type)
			{
				HostParameters value = null;
				if (container.TryGetValue(type, out value))
				{
					return value;
				}
				return null;
			}

			#endregion IServiceParametersProvider Members

			#region Public static methods

			/// <summary>
			/// Replaces the entry for a type that is already present instead of throwing, as Add
			/// alone would.
			/// </summary>
			public static void Register(Type type, HostParameters parameters)
			{
				if (container.ContainsKey(type))
				{
					container[type] = parameters;
				}
				else
				{
					container.Add(type, parameters);
				}
			}

			/// <summary>
			/// Returns false when nothing was registered under the type.
			/// </summary>
			public static bool Unregister(Type type)
			{
				return container.Remove(type);
			}

			#endregion Public static methods
		}

		#endregion Private types

		#region Private fields

		private static readonly object syncRoot = new object();
        static readonly ILog log = LogManager.GetCurrentClassLogger();
	    /// <summary>
	    /// Constructed with a 24-hour span and shared by the static Validator.
	    /// </summary>
	    static readonly PeriodicalLogger periodicalLogger = new PeriodicalLogger(log, new TimeSpan(24, 0, 0));

		private readonly ServiceHost managementServiceHost;
		private readonly ServiceHost configurationServiceHost;
		private readonly ServiceHost taskServiceHost;
		private readonly ServiceHost healthServiceHost;
        private readonly ServiceHost stateInTimeServiceHost;
        private readonly ServiceHost statisticsServiceHost;
		private readonly IBackgroundTaskManager backgroundTaskManager;
		private readonly IDataSetWriter<LogEventInfo> dataSetWriter;
		private readonly SitInstanceManager sitInstanceManager;
	    private readonly string instanceName;
		private bool isOpened;

		#endregion Private fields
	}
}
