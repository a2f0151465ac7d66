/*
 * Supplies the container configurations that state-in-time processing should handle. It takes what
 * the configuration provider returns and keeps those that pass
 * FactoriesAndHelpers.IsStateInTimeShouldBeProcessed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SCMLib.StateInTime.Helpers;
using SCMLib.StateInTime.Library.Common.Configuration;
using SCMLib.StateInTime.Library.Common.ConfigurationProvider;

namespace SCMLib.StateInTime.Library.SnapshotSync
{
	public class ContainerConfigurationReader
	{
		private readonly IConfigurationProvider _configurationProvider;

		public ContainerConfigurationReader(IConfigurationProvider configurationProvider)
		{
			if (configurationProvider == null) throw new ArgumentNullException("configurationProvider");

			_configurationProvider = configurationProvider;
		}

		public IEnumerable<IContainerConfiguration> Read(Guid auditedSystem)
		{
			// The provider is called here, but the filter runs lazily each time the returned
			// sequence is enumerated.
			return GetConfiguration(auditedSystem).Where(FactoriesAndHelpers.IsStateInTimeShouldBeProcessed);
		}

		private IEnumerable<IContainerConfiguration> GetConfiguration(Guid auditedSystem) { return _configurationProvider.GetConfiguration(); }
	}
}
