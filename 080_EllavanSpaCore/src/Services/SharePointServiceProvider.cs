namespace Ellavan.Spa.Core.Services
{
  using System;
  using System.Configuration;
  using System.Net;

  using Ellavan.SharePoint.Audit.Services.Interfaces;
  using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime;
  using Ellavan.Spa.Common;
  using Ellavan.Spa.Common.Services;

  /// <summary>
  /// WCF-specific implementation for <see cref="ISharePointServiceProvider"/> interface.
  /// </summary>
  public sealed class SharePointServiceProvider
    : ISharePointServiceProvider,
      ICreationPolicy<CustomResourceWrapper<ISharePointDataService>>,
      ICreationPolicy<CustomResourceWrapper<IConfigurationService>>,
      ICreationPolicy<CustomResourceWrapper<IStateInTimeService>>,
      IGroupMembershipServiceProvider,
      ICreationPolicy<GroupMembershipServiceClient>
  {
    #region Class operations

    /// <summary>
    /// Makes service client configuration creation policy based on Configuration creation policy.
    /// </summary>
    private sealed class ConfigurationBasedCredentialPolicy : ICreationPolicy<ServiceClientConfiguration>
    {
      #region Data

      /// <summary>
      /// The authentication credentials for the services.
      /// </summary>
      private readonly System.Net.NetworkCredential credential;

      /// <summary>
      /// <see cref="IConfigurationFactory"/> instance to support returned policy.
      /// </summary>
      private readonly ICreationPolicy<Configuration> configurationFactory;

      #endregion // Data

      #region Constructors

      /// <summary>
      /// Standard constructor.
      /// </summary>
      /// <param name="factory">Configuration factory creation policy. Cannot be null.</param>
      /// <param name="credential">The authentication credentials for the services.</param>
      public ConfigurationBasedCredentialPolicy(ICreationPolicy<Configuration> factory, NetworkCredential credential)
      {
        // A null credential is accepted and passed through, leaving the client on its configured
        // credentials.
        if (factory == null)
        {
          throw new ArgumentNullException("factory");
        }

        this.configurationFactory = factory;
        this.credential = credential;
      }

      #endregion // Constructors

      #region Operations

      /// <summary>
      /// Returns the authentication credentials for the services.
      /// </summary>
      /// <returns>The authentication credentials for the services.</returns>
      public NetworkCredential GetCredential()
      {
        return this.credential;
      }

      #endregion // Operations

      #region ICreationPolicy<ServiceClientConfiguration> Members

      /// <summary>
      /// Creates data item or fails with appropriate exception.
      /// </summary>
      /// <returns>New object for current context.</returns>
      public ServiceClientConfiguration Create()
      {
        // A configuration is built on every call, so each client gets its own settings object and
        // nothing is cached between calls.
        var config = this.configurationFactory.Create();
        return new ServiceClientConfiguration(config, this.GetCredential());
      }


      #endregion
    }

    #endregion // Class operations


    #region Data

    /// <summary>
    /// Configuration file path.
    /// </summary>
    private readonly string configurationFile;

    /// <summary>
    /// The authentication credentials for the services; may be null, in which case clients use
    /// their configured credentials.
    /// </summary>
    private readonly NetworkCredential credential;

    #endregion // Data

    #region Constructors

    /// <summary>
    /// Standard constructor.
    /// </summary>
    /// <param name="configFile">Configuration file path.</param>
    /// <param name="credential">The authentication credentials for the services.</param>
    public SharePointServiceProvider(string configFile, NetworkCredential credential)
    {
      // Neither value is checked here; a bad path surfaces only when a service connection is
      // requested.
      this.configurationFile = configFile;
      this.credential = credential;
    }

    #endregion // Constructors

    #region ISharePointServiceProvider Members

    /// <summary>
    /// Creates a connection to the <see cref="ISharePointDataService"/>.
    /// </summary>
    /// <returns>Connection to <see cref="ISharePointDataService"/>.</returns>
    /// <exception cref="ConfigurationException">Current configuration is invalid.</exception>
    public CustomResourceWrapper<ISharePointDataService> GetDataService()
    {
      // A new configuration factory is built per call, so no configuration state is shared between
      // connections.
      var x = new WcfConfigurationFactory(this.configurationFile);
      // The last type argument names the concrete client type the client factory builds for this
      // contract.
      return new ServiceFactory<ServiceClientConfiguration>(new ConfigurationBasedCredentialPolicy(x, this.credential))
 .GetServiceEx<ISharePointDataService, SharePointServiceClientFactory, SharePointDataServiceClient>();
    }

    /// <summary>
    /// Creates a connection to the <see cref="IConfigurationService"/>.
    /// </summary>
    /// <returns>Connection to <see cref="IConfigurationService"/>.</returns>
    /// <exception cref="ConfigurationException">Current configuration is invalid.</exception>
    public CustomResourceWrapper<IConfigurationService> GetConfigurationService()
    {
      var x = new WcfConfigurationFactory(this.configurationFile);
      return new ServiceFactory<ServiceClientConfiguration>(new ConfigurationBasedCredentialPolicy(x, this.credential))
            .GetServiceEx<IConfigurationService, SharePointServiceClientFactory, ConfigurationServiceClient>();
    }

    /// <summary>
    /// Creates a connection to the <see cref="IStateInTimeService"/>.
    /// </summary>
    /// <returns>Connection to <see cref="IStateInTimeService"/>.</returns>
    /// <exception cref="ConfigurationException">Current configuration is invalid.</exception>
    public CustomResourceWrapper<IStateInTimeService> GetStateInTimeService()
    {
      var x = new WcfConfigurationFactory(this.configurationFile);
      // The client type is the interface itself here, because the client factory returns the
      // state-in-time client wrapped in a decorator.
      return new ServiceFactory<ServiceClientConfiguration>(new ConfigurationBasedCredentialPolicy(x, this.credential))
          .GetServiceEx<IStateInTimeService, SharePointServiceClientFactory, IStateInTimeService>();
    }

    /// <summary>
    /// Creates a connection to the <see cref="GroupMembershipServiceClient"/>.
    /// </summary>
    /// <returns>Connection to <see cref="GroupMembershipServiceClient"/>.</returns>
    /// <exception cref="ConfigurationException">Current configuration is invalid.</exception>
    public GroupMembershipServiceClient GetGroupMembershipService()
    {
      var x = new WcfConfigurationFactory(this.configurationFile);
      // The client factory builds the group membership client with the same credential handling as
      // the other services.
      WrapperTemplate<GroupMembershipServiceClient> wrapper =
        new ServiceFactory<ServiceClientConfiguration>(new ConfigurationBasedCredentialPolicy(x, this.credential))
          .GetServiceEx<GroupMembershipServiceClient, SharePointServiceClientFactory, GroupMembershipServiceClient>();
      // Unlike the other getters, this hands out the bare client rather than a wrapper, so closing
      // it is the caller's job.
      return wrapper.Detach();
    }
    #endregion // ISharePointServiceProvider Members

    #region ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> Members

    /// <summary>
    /// Creates data item or fails with appropriate exception.
    /// </summary>
    /// <returns>New object for current context.</returns>
    CustomResourceWrapper<ISharePointDataService> ICreationPolicy<CustomResourceWrapper<ISharePointDataService>>.Create()
    {
      // These policy implementations delegate to the public getters, so both routes build
      // connections the same way.
      return this.GetDataService();
    }

    /// <summary>
    /// Creates data item or fails with appropriate exception.
    /// </summary>
    /// <returns>New object for current context.</returns>
    CustomResourceWrapper<IConfigurationService> ICreationPolicy<CustomResourceWrapper<IConfigurationService>>.Create()
    {
      return this.GetConfigurationService();
    }

    /// <summary>
    /// Creates data item or fails with appropriate exception.
    /// </summary>
    /// <returns>New object for current context.</returns>
    CustomResourceWrapper<IStateInTimeService> ICreationPolicy<CustomResourceWrapper<IStateInTimeService>>.Create()
    {
      return this.GetStateInTimeService();
    }

    #endregion

    #region ICreationPolicy<GroupMembershipServiceClient> Members

    /// <summary>
    /// Creates group membership service client instance.
    /// </summary>
    /// <returns>Group membership service client instance.</returns>
    public GroupMembershipServiceClient Create()
    {
      // This is the one public Create; the other three policy signatures are implemented
      // explicitly, so only this one can be called on the class directly.
      return this.GetGroupMembershipService();
    }

    #endregion
  }
}
