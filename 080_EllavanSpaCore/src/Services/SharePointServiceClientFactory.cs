namespace Ellavan.Spa.Core.Services
{
    using System;
    using System.Net;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    using global::Common.Logging;
    using Ellavan.SharePoint.Audit.Services.Interfaces;
    using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Core.Configurations.Interfaces;
    using Ellavan.Spa.Core.Services.StateInTime;

    /// <summary>
    /// Factory-type class for creating service clients. 
    /// Requires passing <see cref="ServiceClientConfiguration"/> instance as a settings parameter.
    /// </summary>
    public sealed class SharePointServiceClientFactory
        : IContextCreationPolicy<SharePointDataServiceClient, ServiceClientConfiguration>,
          IContextCreationPolicy<ConfigurationServiceClient, ServiceClientConfiguration>,
          IContextCreationPolicy<IStateInTimeService, ServiceClientConfiguration>,
          IContextCreationPolicy<GroupMembershipServiceClient, ServiceClientConfiguration>
    {
        /// <summary>
        /// Creates data service object.
        /// </summary>
        /// <param name="configuration">Service client configuration. Cannot be null.</param>
        /// <returns>Data service object with the specified configuration settings.</returns>
        public SharePointDataServiceClient CreateDataService(ServiceClientConfiguration configuration)
        {
            // Validate before constructing, so a null argument never leaves a half-built client
            // that would need closing.
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            // The endpoint, binding and behaviours all come from the loaded configuration; only
            // Windows credentials can be overridden here.
            var result = new SharePointDataServiceClient(configuration.Configuration);

            // With no credential supplied, the client keeps whatever credentials its configuration
            // and the process identity give it.
            if (configuration.WindowsCredential != null)
            {
                this.AssignCredential(result, configuration.WindowsCredential);
            }

            return result;
        }

        /// <summary>
        /// Creates configuration service object.
        /// </summary>
        /// <param name="configuration">Service client configuration. Cannot be null.</param>
        /// <returns>New <see cref="IConfigurationService"/> instance with the specified configuration.</returns>
        public ConfigurationServiceClient CreateConfigurationService(ServiceClientConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            var result = new ConfigurationServiceClient(configuration.Configuration);
            if (configuration.WindowsCredential != null)
            {
                this.AssignCredential(result, configuration.WindowsCredential);
            }

            return result;
        }

        /// <summary>
        /// Creates object to access state-in-time service.
        /// </summary>
        /// <param name="configuration">Configuration to be used for object initialization. Cannot be null.</param>
        /// <returns>New <see cref="IStateInTimeService"/> object.</returns>
        private IStateInTimeService CreateStateInTimeService(ServiceClientConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            var result = new StateInTimeServiceClient(configuration.Configuration);
            if (configuration.WindowsCredential != null)
            {
                this.AssignCredential(result, configuration.WindowsCredential);
            }

            // Credentials must be set on the concrete client before wrapping, because the
            // decorator is only seen as IStateInTimeService and exposes no ClientCredentials.
            return new StateInTimeServiceClientDecorator(result);
        }

        /// <summary>
        /// Creates object to access group membership service.
        /// </summary>
        /// <param name="configuration">Configuration to be used for object initialization. Cannot be null.</param>
        /// <returns>New <see cref="GroupMembershipServiceClient"/> object.</returns>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="configuration"/> is null.</exception>
        private GroupMembershipServiceClient CreateGroupMembershipService(ServiceClientConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            } 

            var result = new GroupMembershipServiceClient(configuration.Configuration);
            if (configuration.WindowsCredential != null)
            {
                this.AssignCredential(result, configuration.WindowsCredential);
            }

            return result;
        }

        #region Private methods

        /// <summary>
        /// Assigns network credential to service client.
        /// </summary>
        /// <typeparam name="TChannel">Service contract corresponding to service client.</typeparam>
        /// <param name="serviceClient">Valid service client. Cannot be null.</param>
        /// <param name="credential">Specifies authentication credentials. Cannot be null.</param>
        private void AssignCredential<TChannel>(ClientBase<TChannel> serviceClient, NetworkCredential credential)
            where TChannel : class
        {
            // WCF makes client credentials read-only once the channel opens, so this must run on a
            // freshly built client, as every caller here does.
            if (serviceClient.ClientCredentials != null)
            {
                // Copy the three values into the client's own credential object instead of handing
                // it the caller's instance.
                serviceClient.ClientCredentials.Windows.ClientCredential.UserName = credential.UserName;
                serviceClient.ClientCredentials.Windows.ClientCredential.Password = credential.Password;
                serviceClient.ClientCredentials.Windows.ClientCredential.Domain = credential.Domain;
            }
            else
            {
                throw new InvalidOperationException("ClientCredentials is not initialized.");
            }
        }

        #endregion

        #region Instance implementation of service clients creation policies

        /// <summary>
        /// The four Create methods differ only by return type, so each must be an explicit
        /// interface implementation.
        /// </summary>
        SharePointDataServiceClient IContextCreationPolicy<
            SharePointDataServiceClient, ServiceClientConfiguration>.Create(ServiceClientConfiguration settings)
        {
            return this.CreateDataService(settings);
        }

        ConfigurationServiceClient IContextCreationPolicy<ConfigurationServiceClient, ServiceClientConfiguration>.Create(
            ServiceClientConfiguration settings)
        {
            return this.CreateConfigurationService(settings);
        }

        /// <summary>
        /// The state-in-time and group membership creators are private, so these implementations
        /// are their only entry point.
        /// </summary>
        IStateInTimeService IContextCreationPolicy<IStateInTimeService, ServiceClientConfiguration>.Create(
            ServiceClientConfiguration settings)
        {
            return this.CreateStateInTimeService(settings);
        }

        GroupMembershipServiceClient IContextCreationPolicy<
            GroupMembershipServiceClient, ServiceClientConfiguration>.Create(ServiceClientConfiguration settings)
        {
            return this.CreateGroupMembershipService(settings);
        }
        #endregion
    }
}
