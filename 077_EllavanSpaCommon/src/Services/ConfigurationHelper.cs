using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;

namespace Ellavan.Spa.Common.Services
{
	/// <summary>
	/// Reads the system.serviceModel group of a given configuration rather than the application's
	/// own.
	/// </summary>
	internal sealed class ConfigurationHelper
	{
		private readonly Configuration configuration;

		public ConfigurationHelper(Configuration configuration)
		{
			this.configuration = Throw.IfNullElseReturn(configuration, "configuration");
		}

		public ServiceModelSectionGroup GetServiceModelSection()
		{
			return ServiceModelSectionGroup.GetSectionGroup(this.configuration);
		}

		/// <summary>
		/// The client endpoints whose contract is the contract's configuration name; a null
		/// endpoint name takes every such endpoint, in configuration order.
		/// </summary>
		public IEnumerable<ChannelEndpointElement> GetClientChannelEndpoints(Type contractType, string endpointConfigurationName)
		{
			string contractName = ContractDescription.GetContract(contractType).ConfigurationName;

			return this.GetServiceModelSection().Client.Endpoints.Cast<ChannelEndpointElement>()
				.Where(i => i.Contract == contractName &&
				            (endpointConfigurationName == null || i.Name == endpointConfigurationName));
		}
	}
}
