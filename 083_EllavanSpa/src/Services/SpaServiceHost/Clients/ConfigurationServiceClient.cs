/*
 * WCF client proxy for the configuration service contract. Every operation forwards its arguments
 * unchanged to the channel from ClientBaseEx and returns the channel's result, with no caching,
 * retries or error handling. Faults and communication errors therefore reach the caller as thrown
 * by the channel. The constructors choose where endpoint settings come from: the default
 * configuration, a supplied Configuration object, a named endpoint, a remote address, or an
 * explicit binding.
 */
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Ellavan.Spa.Common.Services;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Services.SpaServiceHost.Clients
{
	/// <summary>
	/// WCF client for ConfigurationService.
	/// </summary>
	internal class ConfigurationServiceClient : ClientBaseEx<IConfigurationService>, IConfigurationService
	{
		public ConfigurationServiceClient()
		{
		}

		/// <summary>
		/// Passes the supplied Configuration to ClientBaseEx for endpoint settings;
		/// SharePointServiceClientFactory creates clients through this overload.
		/// </summary>
		public ConfigurationServiceClient(Configuration configuration)
			: base(configuration)
		{
		}

		/// <summary>
		/// The endpoint is chosen by its configuration name; the two overloads that follow also
		/// override its address.
		/// </summary>
		public ConfigurationServiceClient(string endpointConfigurationName)
			: base(endpointConfigurationName)
		{
		}

		public ConfigurationServiceClient(string endpointConfigurationName, string remoteAddress)
			: base(endpointConfigurationName, remoteAddress)
		{
		}

		public ConfigurationServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress)
			: base(endpointConfigurationName, remoteAddress)
		{
		}

		/// <summary>
		/// Uses the binding and address directly, without reading any endpoint configuration.
		/// </summary>
		public ConfigurationServiceClient(Binding binding, EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		public AuditConfiguration GetAuditConfiguration()
		{
			return Channel.GetAuditConfiguration();
		}

		/// <summary>
		/// force is passed through unchanged; the service alone decides what it changes.
		/// </summary>
		public void SetAuditConfiguration(AuditConfiguration configuration, bool force)
		{
			Channel.SetAuditConfiguration(configuration, force);
		}

		public AuditConfiguration GetRealTimeConfiguration()
		{
			return Channel.GetRealTimeConfiguration();
		}

		public void SetRealTimeConfiguration(AuditConfiguration configuration)
		{
			Channel.SetRealTimeConfiguration(configuration);
		}

		public CommonConfiguration GetCommonConfiguration()
		{
			return Channel.GetCommonConfiguration();
		}

		public void SetCommonConfiguration(CommonConfiguration configuration)
		{
			Channel.SetCommonConfiguration(configuration);
		}

		public CustomAuditItems GetSelectedAuditItems()
		{
			return Channel.GetSelectedAuditItems();
		}

		public void SetSelectedAuditItems(CustomAuditItems items)
		{
			Channel.SetSelectedAuditItems(items);
		}

		public void SetDeliverySettings(DeliverySettings settings)
		{
			Channel.SetDeliverySettings(settings);
		}

		public DeliverySettings GetDeliverySettings()
		{
			return Channel.GetDeliverySettings();
		}

		/// <summary>
		/// Forwarded as-is; the client keeps no audit state between StartAudit and StopAudit.
		/// </summary>
		public void StartAudit()
		{
			Channel.StartAudit();
		}

		public void StopAudit()
		{
			Channel.StopAudit();
		}

		public void UpdateEventServiceConnection()
		{
			Channel.UpdateEventServiceConnection();
		}

		/// <summary>
		/// force is forwarded unchanged to the service, like SetAuditConfiguration.
		/// </summary>
		public void ApplyCurrentConfiguration(bool force)
		{
			Channel.ApplyCurrentConfiguration(force);
		}

		/// <summary>
		/// Explicit IPingService member, so Ping can be called only through an interface reference.
		/// </summary>
		void IPingService.Ping()
		{
			Channel.Ping();
		}
	}
}
