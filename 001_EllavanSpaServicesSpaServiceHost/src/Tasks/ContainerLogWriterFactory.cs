/*
 * Builds and caches health providers for host containers and for the items inside them, each
 * backed by an event log writer kept per container. A provider is looked up first and, if absent,
 * created through HostHealthDataProviderFactory over the shared storage accessor, wrapping the
 * container's writer from GetLogWriter. Writers live in a plain dictionary guarded by a monitor
 * lock, while providers sit in two lock-backed dictionaries keyed by container name and by
 * HostItemKey. Writer display names are read from the configuration root node, so
 * ConfigurationRootNode must be assigned before any writer is created or refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.HostHealth;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Logging;
using ConfigurationHelper = Ellavan.Spa.Common.Core.Configurations.ConfigurationHelper;
using ManagedObjectNode2 = Ellavan.Spa.Core.Common.Configurations.Nodes.ManagedObjectNode2;
namespace Ellavan.Spa.Services.SpaServiceHost.Tasks
{
    internal sealed class ContainerLogWriterFactory : IDisposable
    {
        private readonly IStorageAccessor<HostHealthData> _storageAccessor;
        private readonly IEventLogWriter _eventLogWriter;
        /// <summary>
        /// One writer per container identifier, created lazily by GetLogWriter and shared by the
        /// container's provider and all of its item providers; only container removal disposes it,
        /// and every access goes through _containerWritersLock.
        /// </summary>
        private readonly Dictionary<string, EventWriterHostDecorator> _containerLogWriters;
        private readonly ConcurrentDictionary<string, HealthProviderProxy> _containerItemHealthProviders;
        private readonly ConcurrentDictionary<HostItemKey, HealthProviderProxy> _itemHealthProviders;
        private readonly ILockPolicy _lockPolicy;
        private readonly ILockPolicy _containerWritersLock;
        private IConfigurationRootNode _configurationRootNode;

        public IConfigurationRootNode ConfigurationRootNode
        {
            get { return _configurationRootNode; }
            // Assigning a new root disposes the previous one, so the factory owns whichever node
            // was assigned last and callers must not keep using a replaced node.
            set
            {
                if (_configurationRootNode != null)
                    _configurationRootNode.Dispose();
                _configurationRootNode = value;
            }
        }

        public Dictionary<HostItemKey, HealthProviderProxy> ItemHealthProviders
        {
            // Returns a copy, so callers can enumerate it while providers are being added or
            // removed.
            get { return _itemHealthProviders.ToDictionary(pair => pair.Key, pair => pair.Value); }
        }

        /// <summary>
        /// Sets up only the writer cache and its lock; the public constructor chains here before
        /// filling in the other fields.
        /// </summary>
        private ContainerLogWriterFactory()
        {
            _containerWritersLock = new MonitorResourceLock();
            _containerLogWriters = new Dictionary<string, EventWriterHostDecorator>();
        }

        public ContainerLogWriterFactory(IStorageAccessor<HostHealthData> storageAccessor,
            IEventLogWriter eventLogWriter, IThreadingModel threadingModel, ILockPolicy lockPolicy) : this()
        {
            _storageAccessor = storageAccessor;
            _eventLogWriter = eventLogWriter;
            _lockPolicy = lockPolicy;
            _itemHealthProviders = new ConcurrentDictionary<HostItemKey, HealthProviderProxy>(
                threadingModel.CreateLockObject());
            _containerItemHealthProviders = new ConcurrentDictionary<string, HealthProviderProxy>(
                threadingModel.CreateLockObject());
        }

        public HealthProviderProxy GetHealthProvider(string containerName)
        {
            HealthProviderProxy healthProvider;
            if (_containerItemHealthProviders.TryGetValue(containerName, out healthProvider))
            {
                return healthProvider;
            }

            var factory = new HostHealthDataProviderFactory(_lockPolicy);
            var logWriter = new ResourceWrapper<IDataSetWriter<LogEventInfo>>(GetLogWriter(containerName), false);
            // The event IDs given here repeat two of the three IDs placed in
            // GetDefaultExcludeFilter.
            healthProvider = new HealthProviderProxy(factory.CreateContainer(_storageAccessor, logWriter, containerName), true)
            {
                ExcludeFilter = GetDefaultExcludeFilter(),
                CustomExcludeEvents = new HashSet<int>
                {
                    2013,
                    2012
                },
            };
            // If another caller stored a provider under the same name in the meantime, the update
            // delegate disposes the one built here and switches the local variable to the stored
            // instance, so all callers end up holding the same cached provider.
            _containerItemHealthProviders.AddOrUpdate(containerName, healthProvider, (key, oldValue) =>
            {
                healthProvider.Dispose();
                return healthProvider = oldValue;
            });
            return healthProvider;
        }

        public HealthProviderProxy GetHealthProvider(HostItemKey key)
        {
            HealthProviderProxy healthProvider;
            if (_itemHealthProviders.TryGetValue(key, out healthProvider))
            {
                return healthProvider;
            }

            var factory = new HostHealthDataProviderFactory(_lockPolicy);
            // Item providers reuse their container's writer, looked up by key.ContainerId.
            var logWriter = new ResourceWrapper<IDataSetWriter<LogEventInfo>>(GetLogWriter(key.ContainerId), false);
            healthProvider = new HealthProviderProxy(factory.CreateItem(_storageAccessor, logWriter, key.ContainerId, key.ItemId), true)
            {
                ExcludeFilter = GetDefaultExcludeFilter(),
                CustomExcludeEvents = new HashSet<int>
                {
                    2013,
                    2012
                },
            };
            _itemHealthProviders.AddOrUpdate(key, healthProvider, (key1, oldValue) =>
            {
                healthProvider.Dispose();
                return healthProvider = oldValue;
            });
            return healthProvider;
        }

        public void RefreshAllLogWriters(IEnumerable<string> newContainerNames)
        {
            // Selects only cached names missing from newContainerNames; for example, cached {a, b}
            // with new {b, c} refreshes only a, while c gets a writer when it is first requested.
            var deletedWriters = _containerLogWriters.Keys.Except(newContainerNames);
            foreach (var writer in deletedWriters)
            {
                // The name is already cached, so RefreshLogWriter fetches the existing writer and
                // re-reads its display name; if the configuration no longer has that container,
                // the writer keeps its current name.
                RefreshLogWriter(writer);
            }
        }

        public void RefreshLogWriter(string containerName)
        {
            var logWriter = GetLogWriter(containerName);

            ResetContainerName(logWriter, containerName);
        }

        public void TryRemoveHealthProvider(string containerName)
        {
            HealthProviderProxy healthProvider = null;
            if (_containerItemHealthProviders.TryRemove(containerName, out healthProvider))
            {
                // Delete is called while the proxy is still undisposed.
                healthProvider.Delete();
                healthProvider.Dispose();
            }
            // Runs even when no provider was cached, because an item provider or RefreshLogWriter
            // may have created the container's writer on its own.
            TryRemoveLogWriter(containerName);
        }

        public void TryRemoveHealthProvider(HostItemKey key)
        {
            HealthProviderProxy healthProvider = null;
            // The container's writer is left in place here because other items of the same
            // container share it.
            if (_itemHealthProviders.TryRemove(key, out healthProvider))
            {
                healthProvider.Delete();
                healthProvider.Dispose();
            }
        }

        public void Dispose()
        {
            var readers = _itemHealthProviders.Select(x => x.Value).ToList();
            bool preserveResource = false;
            // Passes false as the preserve flag for every provider before the dictionary is
            // cleared.
            readers.Dispose(preserveResource);
            _itemHealthProviders.Clear();

            _containerItemHealthProviders.Select(x => x.Value).ToList().Dispose(false);
            _containerItemHealthProviders.Clear();

            // The factory owns the last assigned root node, so it is released along with the
            // providers.
            _configurationRootNode.Dispose();
        }

        private EventWriterHostDecorator GetLogWriter(string containerName)
        {
            EventWriterHostDecorator eventWriterHost;
            using (new AutoLock(_containerWritersLock))
            {
                if (!_containerLogWriters.ContainsKey(containerName))
                {
                    // A new writer starts with the raw identifier as its name, so its events still
                    // name the container when the configuration has no matching node.
                    eventWriterHost = new EventWriterHostDecorator(new EventLogAdapter(_eventLogWriter,
                        new NoLockPolicy()), HostEventsHelper.HostSpecialInsertionStringIds);
                    eventWriterHost.ContainerName = containerName;
                    // Called while the lock is held, so the configuration lookup finishes before
                    // any other thread can see the new writer.
                    ResetContainerName(eventWriterHost, containerName);
                    _containerLogWriters.Add(containerName, eventWriterHost);
                }
                else
                {
                    eventWriterHost = _containerLogWriters[containerName];
                }
            }
            return eventWriterHost;
        }

        private bool TryRemoveLogWriter(string containerName)
        {
            using (new AutoLock(_containerWritersLock))
            {
                if (!_containerLogWriters.ContainsKey(containerName))
                {
                    return false;
                }
                // The writer is disposed before its entry is dropped, both under the lock, so no
                // other caller can fetch it between the two steps.
                _containerLogWriters[containerName].Dispose();
                _containerLogWriters.Remove(containerName);
            }
            return true;
        }

        private void ResetContainerName(EventWriterHostDecorator logWriter, string containerId)
        {
            string containerName = null;
            // When the lookup fails, the writer's current name is left unchanged.
            if (GetContainerName(containerId, ref containerName))
            {
                logWriter.ContainerName = containerName;
            }

        }

        private bool GetContainerName(string containerId, ref string containerName)
        {
            ICollection<IACNode> containers = _configurationRootNode.GetManagedObjectNodes();
            // The wrapper disposes the fetched nodes when the using block ends, including on the
            // early return when no node matches.
            using (var container = new CustomResourceWrapper<ICollection<IACNode>>(containers,
                (managedObjectNodes, _) => managedObjectNodes.Dispose(false)))
            {
                var managedObjectNode =
                    container.Get().FirstOrDefault(node => node.Name == containerId);

                if (managedObjectNode == null)
                    return false;

                using (var managedObject = new ManagedObjectNode2(managedObjectNode, false))
                {
                    var configurationHelper = new ConfigurationHelper();
                    // containerName is written only on this successful path, which is why the
                    // caller checks the return value before using it.
                    containerName = configurationHelper.GetManagedObjectName(managedObject);
                    return true;
                }
            }
        }

        /// <summary>
        /// Gets the set of log events which should be excluded from reporting to the health tables.
        /// </summary>
        private static ExcludeEventsFilter GetDefaultExcludeFilter()
        {
            // A new filter is built on each call, so every provider gets its own set and changing
            // one provider's filter does not affect the others.
            var excludeFilter = new ExcludeEventsFilter();
            excludeFilter.NotReportedEvents.Add(1121);
            excludeFilter.NotReportedEvents.Add(2013);
            excludeFilter.NotReportedEvents.Add(2012);
            return excludeFilter;
        }
    }
}
