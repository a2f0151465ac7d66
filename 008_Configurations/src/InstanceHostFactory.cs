/*
 * Creates instance hosts for instance configurations, keeping the shared collaborators given to
 * its constructor and handing them to each ServiceHostProxy it builds. CreateInstanceHost first
 * has the configuration manager create a new item configuration under a fresh lock object, then
 * stamps that configuration's tenants' default start time with the current UTC time.
 * CreateExistingInstanceHost instead asks the manager for the item configuration, passing true.
 * Each host gets its own lock object from the threading model, along with the caller's host
 * configuration manager, parent lock policy and global lock factory.
 */
using System;
using Common.Logging;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Configurations.Nodes;
using Ellavan.O365.Spa.Core.DataClassification;
using Ellavan.O365.Spa.Core.Instance;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.UserAgent.Interfaces;

#pragma warning disable 1591
internal sealed class InstanceHostFactory
{
    /// <summary>
    /// Together with m_managedObjectNode, this locates the item configuration that is created or
    /// fetched for each instance.
    /// </summary>
    private readonly ConfigurationManager m_configurationManager;
    private readonly IManagedObjectNode m_managedObjectNode;
    private readonly IThreadingModel m_threadingModel;
    private readonly IUserAgentProcessor<string> m_userAgentProcessor;
    private readonly ICreationPolicy<IEventLogWriter> m_eventLogWriterFactory;
    private readonly ICreationPolicy<IAuditRecordClassifier> m_auditRecordClassifierFactory;
    private readonly Func<IHealthDataProvider, bool> m_filter;
    private readonly IOmitHolder m_omitHolder;
    private readonly ISpSourceHolder m_spSourceHolder;

    public InstanceHostFactory(ConfigurationManager configurationManager, IManagedObjectNode managedObjectNode, IThreadingModel threadingModel,
        IUserAgentProcessor<string> userAgentProcessor, ICreationPolicy<IAuditRecordClassifier> auditRecordClassifier, IOmitHolder omitHolder,
        ISpSourceHolder spSourceHolder, Func<IHealthDataProvider, bool> filter, ICreationPolicy<IEventLogWriter> eventLogWriterFactory)
    {
        // Only the configuration manager, the managed object node and the threading model are
        // null-checked. The other six arguments are stored as given and passed on, possibly null,
        // to every ServiceHostProxy.
        m_configurationManager = Throw.IfNullElseReturn(configurationManager, nameof(configurationManager));
        m_managedObjectNode = Throw.IfNullElseReturn(managedObjectNode, nameof(managedObjectNode));
        m_threadingModel = Throw.IfNullElseReturn(threadingModel, nameof(threadingModel));
        m_auditRecordClassifierFactory = auditRecordClassifier;
        m_filter = filter;
        m_omitHolder = omitHolder;
        m_spSourceHolder = spSourceHolder;
        m_userAgentProcessor = userAgentProcessor;
        m_eventLogWriterFactory = eventLogWriterFactory;
    }

    public IInstanceHost CreateInstanceHost(InstanceConfiguration configuration, Ellavan.Spa.Common.Core.Configurations.IHostConfigurationManager<HostItemKey, InstanceConfiguration> hostConfigurationManager, ILockPolicy parentLockPolicy, ICreationPolicy<IManagedObjectNode> globalLockFactory)
    {
        var managedObjectConfiguration = CreateNewConfiguration(configuration);
        // The host receives its own new lock object, separate from the one given to the item
        // configuration in CreateNewConfiguration.
        return new ServiceHostProxy(configuration, hostConfigurationManager, m_threadingModel.CreateLockObject(), parentLockPolicy, globalLockFactory, m_userAgentProcessor, m_omitHolder, m_spSourceHolder, m_auditRecordClassifierFactory, m_filter,  m_eventLogWriterFactory);
    }

    /// <summary>
    /// This differs from CreateInstanceHost only in fetching the item configuration instead of
    /// creating it and stamping it.
    /// </summary>
    public IInstanceHost CreateExistingInstanceHost(InstanceConfiguration configuration, Ellavan.Spa.Common.Core.Configurations.IHostConfigurationManager<HostItemKey, InstanceConfiguration> hostConfigurationManager, ILockPolicy parentLockPolicy, ICreationPolicy<IManagedObjectNode> globalLockFactory)
    {
        var managedObjectConfiguration = GetOrCreateConfiguration(configuration);
        return new ServiceHostProxy(configuration, hostConfigurationManager, m_threadingModel.CreateLockObject(), parentLockPolicy, globalLockFactory, m_userAgentProcessor, m_omitHolder, m_spSourceHolder, m_auditRecordClassifierFactory, m_filter, m_eventLogWriterFactory);
    }

    private IManagedObjectConfiguration CreateNewConfiguration(InstanceConfiguration configuration)
    {
        var result = m_configurationManager.CreateItemConfiguration(m_managedObjectNode, configuration, m_threadingModel.CreateLockObject());
        // TenantsInfo is read, changed and assigned back while the configuration's lock is held,
        // so others using that lock never see a half-done update. The assignment is what stores
        // the changed value on the configuration.
        result.ExecuteWithLock(() =>
        {
            var ti = result.TenantsInfo;
            // UTC keeps the stamped start time independent of the server's time zone.
            ti.DefaultStartTime = DateTime.UtcNow;
            result.TenantsInfo = ti;
        });
        return result;
    }

    private IManagedObjectConfiguration GetOrCreateConfiguration(InstanceConfiguration configuration)
    {
        // Unlike CreateNewConfiguration, this leaves TenantsInfo untouched, so any default start
        // time already stored is kept.
        return m_configurationManager.GetItemConfiguration(m_managedObjectNode, configuration, m_threadingModel.CreateLockObject(), true);
    }

}
