/*
 * Contract to start and stop listening for configuration changes, reported through
 * ConfigurationChanged.
 */
using System;

namespace EllaVan.ChangeReporterConfigurator
{
    public interface IConfigurationSubscription
    {
        event EventHandler<SubscriptionEventArgs> ConfigurationChanged;

        void Subscribe();
        void Unsubscribe();
    }
}
