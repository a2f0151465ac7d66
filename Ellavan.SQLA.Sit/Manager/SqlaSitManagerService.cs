using System;
using System.Collections.Generic;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Common.Sit;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Service;
using Ellavan.Common.Sit.Status.Calculator;
using Ellavan.Common.Sit.Status.EventViewer;
using Ellavan.Common.Sit.Tracer;
using Ellavan.Interop.PublicTypes;

namespace Ellavan.SQLA.Sit.Manager
{
    /// <summary>
    /// The state in time of the SQL auditing containers. A container is a monitoring object
    /// ("monitoringobjects/&lt;id&gt;" in the configuration server), its items the scope's items of
    /// the types the check lets through. The levels come from the states the collectors publish
    /// under STATE/&lt;id&gt;: a container's is the worst of its agents', an item's the worst of the
    /// targets of its name. A changed level is reported through the event writer once it has lasted
    /// the delay, or at once when the container is forced (Forcer); the running service looks for
    /// forced containers every second and reports the others every minute.
    /// </summary>
    public sealed class SqlaSitManagerService : IService, IStatusCalculator
    {
        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan ReportInterval = TimeSpan.FromMinutes(1);

        private readonly ITracer tracer;
        private readonly ICreationPolicy<IConfigServer> configServerPolicy;
        private readonly ICreationPolicy<ISitEventWriter> eventWriterPolicy;
        private readonly Func<string, bool> checkItemType;
        private readonly bool ignoreUnknownStatuses;
        private readonly TimeSpan delay;
        private readonly SitCancellationTokenSource cancellation;
        private readonly object sync = new object();
        private readonly Dictionary<object, StatusLevel> reported = new Dictionary<object, StatusLevel>();
        private readonly Dictionary<object, KeyValuePair<StatusLevel, DateTime>> pending = new Dictionary<object, KeyValuePair<StatusLevel, DateTime>>();
        private IConfigServer configServer;
        private ISitEventWriter eventWriter;
        private Thread worker;
        private volatile bool running;

        public SqlaSitManagerService(ITracer tracer, ICreationPolicy<IConfigServer> configServer, ICreationPolicy<ISitEventWriter> eventWriter,
            Func<string, bool> checkItemType, bool ignoreUnknownStatuses, TimeSpan delay, SitCancellationTokenSource cancellation)
        {
            this.tracer = tracer;
            configServerPolicy = configServer;
            eventWriterPolicy = eventWriter;
            this.checkItemType = checkItemType;
            this.ignoreUnknownStatuses = ignoreUnknownStatuses;
            this.delay = delay;
            this.cancellation = cancellation;
        }

        public void Start()
        {
            running = true;
            worker = new Thread(Loop) { IsBackground = true, Name = "SQLA state in time" };
            worker.Start();
        }

        public void Stop()
        {
            running = false;
            worker?.Join();
        }

        public void Dispose()
        {
            running = false;
        }

        public StatusState CalculateCurrentStatus()
        {
            var state = new StatusState();
            lock (sync)
            {
                if (configServer == null)
                    configServer = configServerPolicy.Create();
                using (var containers = configServer.RetrieveByPathIfExists("monitoringobjects"))
                {
                    if (containers == null)
                        return state;
                    for (uint i = 0; i < containers.GetChildCount(); i++)
                    {
                        using (var container = containers.GetChildByIndex(i))
                            AddContainer(state, container);
                    }
                }
            }
            return state;
        }

        private void AddContainer(StatusState state, IACNode container)
        {
            if (!Guid.TryParse(container.GetName(), out var id))
                return;
            var key = new ContainerKey(id, container.GetAttributeString("Name", container.GetName()));
            var containerLevel = StatusLevel.Information;
            var targetLevels = new Dictionary<string, StatusLevel>(StringComparer.OrdinalIgnoreCase);
            using (var agents = configServer.RetrieveByPathIfExists(StateManagerDefinitions.ROOT_STATE_NODE_NAME + "/" + container.GetName()))
            {
                for (uint a = 0; agents != null && a < agents.GetChildCount(); a++)
                {
                    using (var agent = agents.GetChildByIndex(a))
                    {
                        containerLevel = Worst(containerLevel, Level(agent));
                        using (var targets = agent.CheckChildByName(StateManagerDefinitions.NODE_TARGETS))
                        {
                            for (uint t = 0; targets != null && t < targets.GetChildCount(); t++)
                            {
                                using (var target = targets.GetChildByIndex(t))
                                {
                                    targetLevels.TryGetValue(target.GetName(), out var level);
                                    targetLevels[target.GetName()] = Worst(level, Level(target));
                                }
                            }
                        }
                    }
                }
            }
            state.ContainersStatusesLevels[key] = containerLevel;
            using (var scope = container.CheckChildByName("scope"))
            {
                for (uint s = 0; scope != null && s < scope.GetChildCount(); s++)
                {
                    using (var item = scope.GetChildByIndex(s))
                    {
                        if (!checkItemType(item.GetNodeType()))
                            continue;
                        var name = item.GetAttributeString("Name", item.GetName());
                        if (!targetLevels.TryGetValue(name, out var level))
                            targetLevels.TryGetValue(item.GetName(), out level);
                        state.ItemsStatusesLevels[new ItemKey(key, name)] = level;
                    }
                }
            }
        }

        private StatusLevel Level(IACNode node)
        {
            var text = node.GetAttributeString(StateManagerDefinitions.ATTR_CUSTOM_STATE, StateManagerDefinitions.STATUS_OK);
            switch (text)
            {
                case StateManagerDefinitions.STATUS_OK:
                    return StatusLevel.Information;
                case StateManagerDefinitions.STATUS_WARNING:
                    return StatusLevel.Warning;
                case StateManagerDefinitions.STATUS_ERROR:
                    return StatusLevel.Error;
            }
            tracer.Warning("Unknown status '" + text + "' of " + node.GetName());
            return ignoreUnknownStatuses ? StatusLevel.Information : StatusLevel.Warning;
        }

        private static StatusLevel Worst(StatusLevel one, StatusLevel other)
        {
            return one > other ? one : other;
        }

        private void Loop()
        {
            var sinceReport = ReportInterval;
            while (running && !cancellation.IsCancellationRequested)
            {
                try
                {
                    var forced = Forcer.TakeRequests();
                    if (forced.Count > 0 || sinceReport >= ReportInterval)
                    {
                        sinceReport = TimeSpan.Zero;
                        Report(CalculateCurrentStatus(), forced);
                    }
                }
                catch (Exception ex)
                {
                    tracer.Error("Status calculation failed: " + ex);
                }
                cancellation.WaitHandle.WaitOne(PollInterval);
                sinceReport += PollInterval;
            }
        }

        /// <summary>
        /// Reports each level that differs from the one reported last, once it has lasted the delay
        /// or its container is forced.
        /// </summary>
        public void Report(StatusState state, ICollection<Guid> forced)
        {
            if (eventWriter == null)
                eventWriter = eventWriterPolicy.Create();
            var now = DateTime.UtcNow;
            foreach (var container in state.ContainersStatusesLevels)
                Report(container.Key, container.Key, null, container.Value, forced.Contains(container.Key.Id), now);
            foreach (var item in state.ItemsStatusesLevels)
                Report(item.Key, item.Key.Container, item.Key.Name, item.Value, forced.Contains(item.Key.Container.Id), now);
        }

        private void Report(object key, ContainerKey container, string itemName, StatusLevel level, bool forced, DateTime now)
        {
            reported.TryGetValue(key, out var last);
            if (last == level)
            {
                pending.Remove(key);
                return;
            }
            if (!pending.TryGetValue(key, out var since) || since.Key != level)
            {
                since = new KeyValuePair<StatusLevel, DateTime>(level, now);
                pending[key] = since;
            }
            if (!forced && now - since.Value < delay)
                return;
            eventWriter.WriteStatusChanged(container.Name, itemName, level, last + " -> " + level);
            reported[key] = level;
            pending.Remove(key);
        }
    }
}
