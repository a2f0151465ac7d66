/*
 * Creates WCF clients for the SharePoint data service and the configuration service from a given
 * Configuration object. They are reachable through named methods and through explicit
 * implementations of the two creation-policy interfaces. Each call returns a new client.
 */
using System.Configuration;
using Ellavan.Spa.Common;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.SpaServiceHost.Clients;

namespace Ellavan.Spa.Install.CustomActions
{
	class SharePointServiceClientFactory : IContextCreationPolicy<SharePointDataServiceClient, Configuration>, IContextCreationPolicy<ConfigurationServiceClient, Configuration>
	{
		public SharePointDataServiceClient CreateDataService(Configuration configuration)
		{
			return new SharePointDataServiceClient(configuration);
		}

		public ConfigurationServiceClient CreateConfigurationService(Configuration configuration)
		{
			return new ConfigurationServiceClient(configuration);
		}

		/// <summary>
		/// Explicit implementations let one factory act as the creation policy for both client
		/// types, since both interfaces declare Create with the same parameter type.
		/// </summary>
		SharePointDataServiceClient IContextCreationPolicy<SharePointDataServiceClient, Configuration>.Create(Configuration context)
		{
			return new SharePointDataServiceClient(context);
		}

		ConfigurationServiceClient IContextCreationPolicy<ConfigurationServiceClient, Configuration>.Create(Configuration context)
		{
			return new ConfigurationServiceClient(context);
		}
	}
}
