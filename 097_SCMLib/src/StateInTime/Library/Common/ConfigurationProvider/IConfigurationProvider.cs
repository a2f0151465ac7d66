/*
 * Supplies audit archive settings and a sequence of container configurations, raises an event when
 * the configuration changes, and is disposable.
 */
using SCMLib.StateInTime.Library.Common.Configuration;

using System;
using System.Collections.Generic;

namespace SCMLib.StateInTime.Library.Common.ConfigurationProvider
{
    public interface IConfigurationProvider : IDisposable
    {
        event EventHandler ConfigurationHasBeenChanged;

        IAuditArchiveSettings GetAuditArchiveSettings();
        IEnumerable<IContainerConfiguration> GetConfiguration();
    }

    /// <summary>
    /// Adds to the provider contract a parameterless Refresh that returns nothing.
    /// </summary>
    public interface IRefrashableConfigurationProvider : IConfigurationProvider, IDisposable
    {
        void Refresh();
    }
}
