using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Interop.PublicTypes;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.StateProvider;
using Ellavan.SQLA.Library.ServerSessions.Version2;
using CancellationToken = Ellavan.Spa.Common.CancellationToken;

internal sealed class TaskRunner
{
    private readonly string _rootNodeName;
    private readonly string _agentName;
    private readonly EventWriter _eventWriter;
    private readonly CancellationToken _cancel;
    private readonly TimeSpan _sleepInterval = TimeSpan.FromMinutes(1);
    private volatile bool _initialized = false;
    private readonly object _locker = new object();
    private IDictionary<string, string> _nodePaths = new Dictionary<string, string>();
    private IConfigServer _configServer;

    public TaskRunner(string rootNodeName, string agentName, EventWriter eventWriter, CancellationToken cancel) {
        if (string.IsNullOrEmpty(rootNodeName))
            throw new ArgumentNullException("rootNodeName");
        if (string.IsNullOrEmpty(agentName))
            throw new ArgumentNullException("agentName");
        if (eventWriter == null)
            throw new ArgumentNullException("eventWriter");

        _rootNodeName = rootNodeName;
        _agentName = agentName;
        _eventWriter = eventWriter;
        _cancel = cancel;
    }

    public void Initialize(TaskInfo taskInfo) {
        lock (_locker) {
            if (_initialized)
                return;

            _nodePaths = taskInfo.ScopeProvider.GetAllItems().ToDictionary(i => i.Name, i => i.Id);

            _initialized = true;

            Trace.TraceInformation("[StateSetter]: Initialized for agent " + _agentName);
        }

        new Thread(SetStatesInBackground) { IsBackground = true, Name = "Background thread to set agent\\targets state" }.Start();
    }

    /// <summary>
    /// Publishes the run's task state: the agent's and each target's.
    /// </summary>
    public void ComputeMessage(IList<Ellavan.SQLA.Common.ErrorReporting.Common.Event> events, TaskState state) {
        PublishState(state.State, state.Targets.ToDictionary(t => t.Name, t => t.State, StringComparer.OrdinalIgnoreCase));
    }

    public void PublishState(State agentState, IDictionary<string, State> targetStates) {
        try {
            lock (_locker) {
                if (!_initialized)
                    return;

                _initialized = false;
                Trace.TraceInformation("Uninitialized for agent " + _agentName);

                var combinedState = agentState;
                var targetsAsDictionary = new Dictionary<string, string>();
                foreach (var state in targetStates) {
                    if (_nodePaths.ContainsKey(state.Key)) {
                        targetsAsDictionary.Add(_nodePaths[state.Key], AgentStateOf(state.Value));
                        combinedState = combinedState | state.Value;
                    }
                }

                SetCustomStates(AgentStateOf(combinedState), targetsAsDictionary);
            }
        }
        catch (Exception e) {
            Trace.TraceError(string.Format("[StateSetter] for agent {0}: error setting agent state. Agent status: [{1}]. Exception: [{2}]", _agentName, agentState, e));
        }
    }

    private void SetStatesInBackground() {
        Dictionary<string, string> targets = null;

        try {
            do {
                targets = _nodePaths.Values.ToDictionary(path => path, path => AgentStateOf(State.None));

                lock (_locker) {
                    if (!_initialized)
                        break;

                    SetCustomStates(AgentStateOf(State.None), targets);
                }
            } while (!_cancel.WaitHandle.WaitOne(_sleepInterval));
        }
        catch (Exception e) {
            Trace.TraceError(string.Format("[StateSetter] for agent {0}: background status setting failed. Exception: [{1}]", _agentName, e));
        }
    }

    private void SetCustomStates(string agentStateMessage, IDictionary<string, string> targetsAsDictionary) {
        if (_configServer == null)
            _configServer = ConfigServerFactory.GetInstance();

        var stateNode = _configServer.RetrieveByPath(StateManagerDefinitions.ROOT_STATE_NODE_NAME + "/" + _rootNodeName);
        try {
            var nodeAgent = stateNode.CheckChildByName(_agentName) ?? stateNode.AddChild(_agentName);
            try {
                var timeStamp = DateTime.UtcNow.ToString("u", CultureInfo.InvariantCulture);
                nodeAgent.SetAttribute(StateManagerDefinitions.ATTR_ASSIGN_TIME, timeStamp);
                nodeAgent.SetAttribute(StateManagerDefinitions.ATTR_CUSTOM_STATE, agentStateMessage);

                var targetsNode = nodeAgent.CheckChildByName(StateManagerDefinitions.NODE_TARGETS) ?? nodeAgent.AddChild(StateManagerDefinitions.NODE_TARGETS);
                try {
                    var childCount = targetsNode.ChildCount;
                    for (uint i = 0; i < childCount; i++)
                        targetsNode.RemoveChildByIndex(0);

                    foreach (var targetState in targetsAsDictionary)
                    {
                        var targetId = targetState.Key;
                        using (var targetNode = targetsNode.AddChild(targetId))
                            targetNode.SetAttribute(StateManagerDefinitions.ATTR_CUSTOM_STATE, targetState.Value);
                    }
                }
                finally {
                    if (targetsNode != null)
                        targetsNode.Dispose();
                }

                _configServer.Store(nodeAgent, EnumStoreMode.esmUpdate);
                Trace.TraceInformation("[StateSetter] updated status for agent " + _agentName + " to '" + agentStateMessage + "' with timestamp " + timeStamp);
            }
            finally {
                if (nodeAgent != null)
                    nodeAgent.Dispose();
            }
        }
        finally {
            if (stateNode != null)
                stateNode.Dispose();
        }
    }

    private static string AgentStateOf(State state) {
        return HasState(state, State.Error)
            ? StateManagerDefinitions.STATUS_ERROR
            : (HasState(state, State.Warning)
                ? StateManagerDefinitions.STATUS_WARNING
                : StateManagerDefinitions.STATUS_OK);
    }

    private static bool HasState(State combinedState, State state) {
        var hasState = (combinedState & state) == state;
        return hasState;
    }
}
