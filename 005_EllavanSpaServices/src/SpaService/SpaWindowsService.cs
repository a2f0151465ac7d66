using System;
using System.Globalization;
using System.ComponentModel;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Services;

namespace Ellavan.Spa.Services.SpaService
{
	/// <summary>
	/// Represents the Spa windows service.
	/// </summary>
	public class SpaWindowsService : WindowsService
	{
		#region Constructors

		/// <summary>
		/// Spa instance service.
		/// </summary>
		/// <param name="spaServiceConfiguration">Configuration of spa service</param>
		/// <param name="hostConfigurationManager">Host configuration manager.</param>
		/// <param name="waitTimeout">Wait timeout.</param>
		/// <param name="cancellationTokenSource">Cancellation token source.</param>
		public SpaWindowsService(
			SpaServiceConfiguration spaServiceConfiguration,
			HostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager,
			TimeSpan waitTimeout,
			CancellationTokenSource cancellationTokenSource)
			: base(SpaWindowsService.CreatePolicy(spaServiceConfiguration, hostConfigurationManager, waitTimeout, cancellationTokenSource), cancellationTokenSource)
		{
			// The check runs after the base constructor, which has already been given a policy
			// built from this configuration; that policy only uses it later, when a host is
			// created.
			if (spaServiceConfiguration == null)
			{
				throw new ArgumentNullException("spaServiceConfiguration");
			}

			this.InitializeComponent();

			// The instance name comes from the configuration key and is used in every start and
			// stop log message.
			this.instanceName = spaServiceConfiguration.Key.ItemValue;
		}

		#endregion Constructors

		#region Protected methods

		/// <summary>
		/// When implemented in derived class, performs actions to start the service and then completes synchronously.
		/// </summary>
		protected override void OnStartCore(string[] args)
		{
			SpaWindowsService.log.Info(SpaWindowsService.GetStartMessage(this.instanceName));

			SystemInfoLogger.LogCommonInfo(ProductInfo.Get());

			// Start-up runs between the two messages, so a missing finish message in the log marks
			// a start that did not complete.
			base.OnStartCore(args);

			SpaWindowsService.log.Info(SpaWindowsService.GetFinishStartMessage(this.instanceName));
		}

		/// <summary>
		/// Performs the error handling logic when service startup fails.
		/// </summary>
		/// <param name="args">Startup arguments.</param>
		/// <param name="ex">Exception that was raised on service startup.</param>
		/// <returns><c>True</c> to actually give up and stop the service; otherwise <c>false</c> (default).</returns>
		protected override bool HandleStartError(string[] args, Exception ex)
		{
			// Returning false keeps the service running after a failed start instead of giving up.
			ExceptionHelper.LogException<Exception>(SpaWindowsService.log, ex, SpaWindowsService.GetStartErrorMessage(this.instanceName));

			return false;
		}

		/// <summary>
		/// When implemented in derived class, performs actions to stop the service and then completes synchronously.
		/// </summary>
		protected override void OnStopCore()
		{
			SpaWindowsService.log.Info(SpaWindowsService.GetStopMessage(this.instanceName));

			// The finish message is written only when the base stop returns without throwing.
			base.OnStopCore();

			SpaWindowsService.log.Info(SpaWindowsService.GetFinishStopMessage(this.instanceName));
		}

		/// <summary>
		/// Performs the error handling logic when service stop fails.
		/// </summary>
		/// <param name="ex">Exception that was raised on service stop.</param>
		protected override void HandleStopError(Exception ex)
		{
			ExceptionHelper.LogException<Exception>(SpaWindowsService.log, ex, SpaWindowsService.GetStopErrorMessage(this.instanceName));
		}

		/// <summary>
		/// When implemented in derived class, performs additional cleanup before your service shuts down completes synchronously.
		/// </summary>
		/// <remarks>
		/// This method performs actions immediately before the operating system shuts down. The method does not return until the service is prepared to be shut down, 
		/// and then the service enab1es the shutdown process to continue
		/// </remarks>
		protected override void OnShutdownCore()
		{
			// Shutdown logs the same messages as a normal stop, so both look alike in the log.
			SpaWindowsService.log.Info(SpaWindowsService.GetStopMessage(this.instanceName));

			base.OnShutdownCore();

			SpaWindowsService.log.Info(SpaWindowsService.GetFinishStopMessage(this.instanceName));
		}

		#endregion Protected methods

		#region Private methods

		/// <summary>
		/// Create service host creation policy.
		/// </summary>
		private static ICreationPolicy<IServiceHost> CreatePolicy(
			SpaServiceConfiguration spaConfiguration,
			HostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager,
			TimeSpan timeout,
			CancellationTokenSource cancellationTokenSource)
		{
			// Checked here because this runs inside the base constructor call, before the
			// constructor body can validate anything.
			if (cancellationTokenSource == null)
			{
				throw new ArgumentNullException("cancellationTokenSource");
			}
			// The host is created lazily by the base class, and each creation reads the token at
			// that time.
			return new CreationPolicyAdapter<IServiceHost>(
				() => SpaWindowsService.CreateHost(spaConfiguration, hostConfigurationManager, timeout, cancellationTokenSource.Token));
		}

		/// <summary>
		/// Create host.
		/// </summary>
		private static IServiceHost CreateHost(SpaServiceConfiguration configuration, HostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager, TimeSpan timeout, CancellationToken cancellationToken)
		{
			return new ServiceHostProxy(configuration, hostConfigurationManager, timeout, cancellationToken);
		}

		/// <summary>
		/// Gets start message.
		/// </summary>
		/// <param name="instanceName">The name of SPA instance.</param>
		private static string GetStartMessage(string instanceName)
		{
			return String.Format(CultureInfo.InvariantCulture, "The SPA service for instance {0} is starting.", instanceName);
		}

		/// <summary>
		/// Gets start error message.
		/// </summary>
		/// <param name="instanceName">The name of SPA instance.</param>
		private static string GetStartErrorMessage(string instanceName)
		{
			// Error and finish messages extend the start message, so every start line for an
			// instance shares the same prefix.
			return SpaWindowsService.GetStartMessage(instanceName) + " An error occurred.";
		}

		/// <summary>
		/// Gets finish start message.
		/// </summary>
		/// <param name="instanceName">The name of SPA instance.</param>
		private static string GetFinishStartMessage(string instanceName)
		{
			return SpaWindowsService.GetStartMessage(instanceName) + " Finished.";
		}

		/// <summary>
		/// Gets stop message.
		/// </summary>
		/// <param name="instanceName">The name of SPA instance.</param>
		private static string GetStopMessage(string instanceName)
		{
			return String.Format(CultureInfo.InvariantCulture, "The SPA service for instance {0} is stopping.", instanceName);
		}

		/// <summary>
		/// Gets stop error message.
		/// </summary>
		/// <param name="instanceName">The name of SPA instance.</param>
		private static string GetStopErrorMessage(string instanceName)
		{
			return SpaWindowsService.GetStopMessage(instanceName) + " An error occurred.";
		}

		/// <summary>
		/// Gets stop finish message.
		/// </summary>
		/// <param name="instanceName">The name of SPA instance.</param>
		private static string GetFinishStopMessage(string instanceName)
		{
			return SpaWindowsService.GetStopMessage(instanceName) + " Finished.";
		}

		#endregion Private methods

		#region Protected methods

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">True if managed resources should be disposed, otherwise false.</param>
		protected override void Dispose(bool disposing)
		{
			// components is never assigned in the shown code, so this branch runs only if
			// something else sets it.
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion Protected methods

		#region Private methods

		/// <summary>
		/// Initialize the component.
		/// </summary>
		private void InitializeComponent()
		{
			this.ServiceName = "SPA";
		}

		#endregion Private methods

		#region Private fields

		private static readonly ILog log = LogManager.GetCurrentClassLogger();
		private readonly string instanceName;
		private IContainer components;

		#endregion Private fields
	}
}
