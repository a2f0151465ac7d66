/// <summary>
/// Declares internal contracts for a small cursor and sequence model, a collector status holder,
/// and an application service locator. A typed cursor combines the plain cursor with a Release
/// step. A typed sequence hands out such cursors, and its base sequence hands out untyped ones. The
/// service locator returns policies, factories, managers and providers, and it exposes setters so
/// the user-agent processor and bundle settings can be replaced.
/// </summary>
internal interface ITypedCursor<T0> : ICursor, IReleasable
{
    /// <summary>
    /// The new modifier hides the object-returning Current of ICursor with a typed one. An
    /// implementer therefore provides both, and callers holding only an ICursor get the untyped
    /// value.
    /// </summary>
    new T0 Current();
}

internal interface ICursor
{
    bool MoveNext();
    object Current();
    void Reset();
}

internal interface IReleasable
{
    void Release();
}

internal interface ITypedSequence<T0> : ISequence
{
    /// <summary>
    /// Unlike GetCursor on the base sequence, this returns a cursor that also carries Release.
    /// </summary>
    ITypedCursor<T0> GetEnumerator();
}

internal interface ISequence
{
    ICursor GetCursor();
}

internal interface ICollectorStatusHolder
{
    /// <summary>
    /// Takes a refresh flag, whereas GetCurrentStatus below takes no arguments.
    /// </summary>
    Ellavan.Spa.Common.Core.Configurations.Nodes.CollectorStatus GetStatus(bool refresh);
    Ellavan.Spa.Common.Core.Configurations.Nodes.CollectorStatus GetCurrentStatus();
}

internal interface IAppServices
{
    Ellavan.Spa.Common.ILockPolicy LockPolicy();
    Ellavan.Spa.Common.ICreationPolicy<Ellavan.Spa.Common.Core.Configurations.Nodes.IConfigurationRootNode> ConfigurationRootCreationPolicy();
    Ellavan.Spa.Common.ICreationPolicy<Ellavan.Spa.Common.Core.Configurations.Nodes.IAuditArchiveRootNode> AuditArchiveRootCreationPolicy();
    Ellavan.Spa.Common.Core.Configurations.Nodes.IRootNode RootNode();
    System.Func<Ellavan.AuditCore.IConfigServer> ConfigServerFactory();
    System.Func<Ellavan.AuditCore.IConfigSubscriptionsMgr> SubscriptionsManagerFactory();
    Ellavan.Spa.Common.Core.ManagedObject ManagedObjectInstance();
    Ellavan.Spa.Common.Core.License.ILicenseManager LicenseManager2();
    Ellavan.Spa.Common.Core.License.ILicenseManager SecondaryLicenseManager();
    Ellavan.Spa.Common.Core.Health.IHealthDataProvider HealthDataProvider();
    Ellavan.Spa.Common.ContextFactory.IDisposableContextFactory<Ellavan.Spa.Common.Core.Health.IHealthDataProvider, Ellavan.Spa.Common.Core.Configurations.HostItemKey> HealthContextFactory();
    Ellavan.Common.DataPathResolver.IDataPathResolver DataPathResolver();
    Ellavan.Spa.Common.Core.Configurations.IHostConfigurationManager<Ellavan.Spa.Common.Core.Configurations.HostItemKey, Ellavan.O365.Spa.Core.Configurations.InstanceConfiguration> HostConfigurationManager2();
    Ellavan.Spa.Common.Sit.Config.Provider.IConfigurationNodesHolder ConfigurationNodesHolder2();
    Ellavan.Spa.Common.IContextCreationPolicy<Ellavan.O365.Spa.Core.Configurations.IManagedObjectConfiguration, Ellavan.AuditCore.IACNode, Ellavan.Spa.Common.Core.Configurations.HostItemKey> ManagedObjectContextPolicy();
    Ellavan.Spa.Common.Sit.StatusStorage.StatusProvider.IStatusProvider StatusProvider2();
    Ellavan.Spa.Common.UserAgent.Interfaces.IUserAgentProcessor<string> UserAgentProcessor();
    /// <summary>
    /// Pairs with UserAgentProcessor above, so the processor that getter returns can be replaced at
    /// run time.
    /// </summary>
    void SetUserAgentProcessor(Ellavan.Spa.Common.UserAgent.Interfaces.IUserAgentProcessor<string> processor);
    DataClassificationHost BundleSettings();
    /// <summary>
    /// Pairs with BundleSettings, letting the bundle settings object be swapped.
    /// </summary>
    void SetBundleSettings(DataClassificationHost settings);
    Ellavan.Spa.Common.ILockPolicy SecondaryLockPolicy();
}
