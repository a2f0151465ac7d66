using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using SCMLib.StateInTime.Helpers;
using SCMLib.StateInTime.Library.Common;
using SCMLib.StateInTime.Library.EllavanLogging;

namespace SCMLib.StateInTime.StorageAuditConfiguration
{
    /// <summary>
    /// Implements <see cref="IStateInTimeConfigurator"/> interface
    /// </summary>
    /// <remarks>
    /// StateInTime configuration are stored in the configuration server
    /// The tree structure is as follows:
    ///     - AuditedSystemIdentificator -- StateInTime state of the repository with the identificator from the AuditedSystemIdentificator node.
    ///             - Attributes:
    ///                 State -- forcibly required attribute
    ///                 UpdateCommandGUID -- identificator of the last update command
    ///                 Description -- description of the current state
    ///                 StatusDateTime -- time of the status
    ///             - Nodes:
    ///                 LongTermStorage -- container nodes from long term storage.
    ///                     - Node with name equal to string representation of Identificator of StateInTime container from long term storage:
    ///                         - Attributes:
    ///                             ZeroSession -- optional attribute containing the zero session identificator
    ///                         - Nodes: Every node represent a session
    ///                             - Node with name equal to string representation of StateInTime session identificator:
    ///                                 Attributes: 
    ///                                     SessionTime -- attribute containing the time of session
    ///                 Database -- container nodes from database.
    ///                     - The same
    ///     
    ///     - StateInTime update command for the StateInTime task.
    ///         Attributes:
    ///             CommandGUID -- forcibly required attribute
    ///             CommandName -- forcibly required attribute
    ///         Nodes:
    ///             LongTermStorage -- optional node.
    ///                 - The same structure for every container as in the state configuration.
    ///             Database -- required node.
    ///                 - The same
    /// </remarks>
    public partial class StateInTimeConfigurator : IStateInTimeConfigurator
    {
        private readonly string auditedSystem;
        private readonly IConfigServer configServer;
        private readonly ITraceLogger trace;
        private IACNode stateNode;

        /// <summary>
        /// Keys are the stored attribute texts. Every StateInTimeState that is written needs an
        /// entry here, and every stored text must be a key, or reading and writing throw.
        /// </summary>
        private readonly Dictionary<string, StateInTimeState> StateStringRepresentations =
            new Dictionary<string, StateInTimeState>
            {
                { StateInTimeConfigStorePaths.StateRunInProgressValue, StateInTimeState.RunInProgress },
                { StateInTimeConfigStorePaths.StateStopInProgressValue, StateInTimeState.StopInProgress },
                { StateInTimeConfigStorePaths.StateCompletedValue, StateInTimeState.Completed },
                { StateInTimeConfigStorePaths.StateFailedValue, StateInTimeState.Failed },
                { StateInTimeConfigStorePaths.StateCompletedPartiallyValue, StateInTimeState.PartialCompleted },
                { StateInTimeConfigStorePaths.StateStoppedValue, StateInTimeState.Stopped }
            };

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="auditedSystemIdentificator">
        /// "AuditedSystem" attribute of top-level node of people record repository
        /// </param>
        /// <param name="configServer">
        /// Configuration server
        /// </param>
        /// <param name="trace">
        /// Trace logger
        /// </param>
        public StateInTimeConfigurator(string auditedSystemIdentificator, IConfigServer configServer, ITraceLogger trace)
        {
            this.auditedSystem = auditedSystemIdentificator;
            this.configServer = configServer;
            this.trace = trace;
        }

        /// <summary>
        /// Path to the configuration server node with the state of StateInTime for the repository
        /// </summary>
        private string sitStateNodePath =>
            SitNodePathAccessor.SitStateStatusNodePath(auditedSystem);

        /// <summary>
        /// Path to the configuration server node with the command for StateInTime task
        /// </summary>
        private string updateCommandNodePath =>
            SitNodePathAccessor.UpdateSitCommandNodePath(auditedSystem);

        /// <summary>
        /// Shows whether the StateInTime configuration for the repository exists
        /// </summary>
        public bool HasStateConfiguration()
        {
            // Only checks for the node. Unlike ReadState, it never creates a default state.
            return configServer.RetrieveByPathIfExists(sitStateNodePath) != null;
        }

        /// <summary>
        /// Shows whether the StateInTime configuration for the task exists
        /// </summary>
        public bool HasUpdateCommandConfiguration()
        {
            return configServer.RetrieveByPathIfExists(updateCommandNodePath) != null;
        }
        /// <summary>
        /// Reads the state of StateInTime
        /// </summary>
        public StateInTimeStateConfiguration ReadState()
        {
            // Forces a reread so that values changed since the last read are picked up. This also
            // replaces the cached node.
            return ReadStateFromNode(GetStateNode(true));
        }

        /// <summary>
        /// Updates the entire state of StateInTime
        /// </summary>
        public void UpdateState(StateInTimeStateConfiguration sitState)
        {
            IACNode stateNode = GetStateNode();

            SetStatusAndDescription(stateNode, sitState.Status, sitState.Description);
            stateNode.SetAttribute(StateInTimeConfigStorePaths.UpdateCommandGUIDAttribute,
                sitState.UpdateCommandIdentificator);

            IACNode longTermSessions = stateNode.CheckChildByName(StateInTimeConfigStorePaths.LongTermStorageNodeName) ??
                                       stateNode.AddChild(StateInTimeConfigStorePaths.LongTermStorageNodeName);

            IACNode databaseSessions = stateNode.CheckChildByName(StateInTimeConfigStorePaths.DatabaseNodeName) ??
                                       stateNode.AddChild(StateInTimeConfigStorePaths.DatabaseNodeName);

            // Both lists are replaced as a whole. Clearing first keeps containers that are no
            // longer in sitState from staying stored.
            FlushNodeChildren(longTermSessions);
            FlushNodeChildren(databaseSessions);

            sitState.LongTermContainers.ToList().ForEach(cont => { longTermSessions.AddChild(ContainerToNode(cont)); });

            sitState.DatabaseContainers.ToList().ForEach(cont => { databaseSessions.AddChild(ContainerToNode(cont)); });

            StoreChanges();
        }

        /// <summary>
        /// Updates the status date and time attribute value
        /// </summary>
        public void UpdateStatusDateTime(DateTime statusDateTime)
        {
            IACNode stateNode = GetStateNode();

            SetStatusDateTimeCore(stateNode, statusDateTime);
            configServer.Store(stateNode, EnumStoreMode.esmUpdate);
        }

        /// <summary>
        /// Updates the state and description attribute values
        /// </summary>
        public void UpdateState(StateInTimeState status, string description)
        {
            IACNode stateNode = GetStateNode();

            SetStatusAndDescription(stateNode, status, description);
            configServer.Store(stateNode, EnumStoreMode.esmUpdate);
        }

        /// <summary>
        /// Reads command configuration for StateInTime task
        /// </summary>
        public StateInTimeCommandConfiguration ReadUpdateCommand()
        {
            IACNode commandNode = GetUpdateCommandNode();
            // No command yields null. Unlike the state node, the command node is never created
            // here.
            return commandNode == null ? null : ReadUpdateCommandFromNode(commandNode);
        }

        #region Converters

        private static void FlushNodeChildren(IACNode node)
        {
            foreach (IACNode child in node.ChildrenDict.Values.ToList())
            {
                node.RemoveChild(child);
            }
        }

        private static void SetStatusDateTimeCore(IACNode stateNode, DateTime statusDateTime)
        {
            // The value is stored as local time in ISO 8601, so UTC input is converted before
            // writing.
            stateNode.SetAttribute(StateInTimeConfigStorePaths.StatusDateTimeAttribute,
                statusDateTime.ToLocalTime().DateTimeToIso8601String());
        }

        private void SetStatusAndDescription(IACNode stateNode, StateInTimeState status, string description)
        {
            // Logs the node as it was before status and description are overwritten.
            trace.TraceVerbose("Converted to node:" + stateNode.ToStringPresentation(true));

            // First throws InvalidOperationException for a status that has no entry in
            // StateStringRepresentations.
            stateNode.SetAttribute(StateInTimeConfigStorePaths.StateAttribute,
                StateStringRepresentations.First(nameState => nameState.Value == status).Key);
            stateNode.SetAttribute(StateInTimeConfigStorePaths.DescriptionAttribute, description);
        }

        private void StoreChanges()
        {
            trace.TraceVerbose("Will be stored:" + GetStateNode().ToStringPresentation(true));

            // GetStateNode returns the cached node here, so this stores what UpdateState built.
            configServer.Store(GetStateNode(), EnumStoreMode.esmUpdate);
        }

        private IACNode ContainerToNode(StateInTimeContainerInfo container)
        {
            IACNode containerNode = ACNodeFactory.CreateNode(container.ContainerGuid.ToString());
            // An empty zero session is left out rather than written. NodeToContainer reads a
            // missing attribute back as Guid.Empty.
            if (container.ZeroSessionIdentificator != Guid.Empty)
            {
                containerNode.SetAttribute(StateInTimeConfigStorePaths.ZeroSessionIdentificatorAttribute,
                    container.ZeroSessionIdentificator.ToString());
            }

            container.Sessions.ToList()
                .ForEach(session => { containerNode.AddChild(SessionToNode(session)); });

            return containerNode;
        }

        private IACNode SessionToNode(StateInTimeSessionInfo session)
        {
            Guid idetificator = session.Identificator;

            IACNode sessionNode = ACNodeFactory.CreateNode(idetificator.ToString());

            sessionNode.SetAttribute(StateInTimeConfigStorePaths.SessionTimeDateTimeAttribute,
                session.SessionDateTime.ToLocalTime().DiscardSeconds().DateTimeToIso8601String());

            return sessionNode;
        }

        private StateInTimeStateConfiguration ReadStateFromNode(IACNode stateNode)
        {
            trace.TraceVerbose("Converting from node:" + stateNode.ToStringPresentation(true));
            
            // The indexer throws KeyNotFoundException if either child node is missing. UpdateState
            // always creates both.
            IACNode longTermSessionsNode = stateNode.ChildrenDict[StateInTimeConfigStorePaths.LongTermStorageNodeName];
            IACNode databaseSessionsNode = stateNode.ChildrenDict[StateInTimeConfigStorePaths.DatabaseNodeName];

            StateInTimeStateConfiguration sitState = new StateInTimeStateConfiguration
            {
                Status = StateStringRepresentations[
                    stateNode.GetAttributeString(StateInTimeConfigStorePaths.StateAttribute)],
                Description = stateNode.GetAttributeString(StateInTimeConfigStorePaths.DescriptionAttribute),
                UpdateCommandIdentificator = new Guid(stateNode.GetAttributeString(StateInTimeConfigStorePaths.UpdateCommandGUIDAttribute))
            };

            sitState.LongTermContainers.AddRange(longTermSessionsNode.ChildrenDict.Values.Select(NodeToContainer));
            sitState.DatabaseContainers.AddRange(databaseSessionsNode.ChildrenDict.Values.Select(NodeToContainer));

            return sitState;
        }

        private StateInTimeCommandConfiguration ReadUpdateCommandFromNode(IACNode commandNode)
        {
            IACNode longTermSessionsNode;
            // LongTermStorage is optional in a command and is read only when present. Database is
            // required, and its indexer throws if it is absent.
            commandNode.ChildrenDict.TryGetValue(StateInTimeConfigStorePaths.LongTermStorageNodeName,
                out longTermSessionsNode);

            IACNode databaseSessionsNode = commandNode.ChildrenDict[StateInTimeConfigStorePaths.DatabaseNodeName];

            StateInTimeCommandConfiguration command = new StateInTimeCommandConfiguration
            {
                UpdateCommandIdentificator = new Guid(commandNode.GetAttributeString(StateInTimeConfigStorePaths.CommandGUIDAttribute)),
                CommandName = commandNode.GetAttributeString(StateInTimeConfigStorePaths.CommandNameAttribute)
            };

            command.DatabaseContainers.AddRange(databaseSessionsNode.ChildrenDict.Values.Select(NodeToContainer));

            if (longTermSessionsNode != null)
                command.LongTermContainers.AddRange(longTermSessionsNode.ChildrenDict.Values.Select(NodeToContainer));

            return command;
        }

        private StateInTimeContainerInfo NodeToContainer(IACNode containerNode)
        {
            StateInTimeContainerInfo container = new StateInTimeContainerInfo
            {
                ContainerGuid = new Guid(containerNode.GetName()),
                ZeroSessionIdentificator = new Guid(containerNode.GetAttributeString(StateInTimeConfigStorePaths.ZeroSessionIdentificatorAttribute, Guid.Empty.ToString())),
            };
            container.Sessions.AddRange(containerNode.ChildrenDict.Values.Select(NodeToSession));

            return container;
        }

        private StateInTimeSessionInfo NodeToSession(IACNode sessionNode)
        {
            StateInTimeSessionInfo session = new StateInTimeSessionInfo();

            session.Identificator = new Guid(sessionNode.GetName());
            session.SessionDateTime = GetDateTimeFromString(sessionNode.GetAttributeString(StateInTimeConfigStorePaths.SessionTimeDateTimeAttribute));

            return session;
        }

        private DateTime GetDateTimeFromString(string stringDateTime)
        {
            // The parse result is ignored. On failure, whatever the out value holds is returned
            // instead of an error.
            DateTimeFunctions.TryParceIso8601String(stringDateTime, out DateTime resultDateTime);

            return resultDateTime;
        }
        #endregion Converters

        #region Low-level configuration changes

        /// <summary>
        /// Caches the node across calls. Without forceReread, the node from an earlier read or
        /// creation is reused.
        /// </summary>
        private IACNode GetStateNode(bool forceReread = false)
        {
            if (stateNode != null && !forceReread)
                return stateNode;

            IACNode containerNode =
                configServer.RetrieveByPath(StateInTimeConfigStorePaths.SitStateNodeName);

            stateNode = containerNode.CheckChildByName(auditedSystem);
            if (stateNode != null)
                return stateNode;

            // stateNode must be assigned before UpdateState runs. UpdateState calls GetStateNode
            // again, and with the cache set that call returns this node instead of recursing.
            stateNode = containerNode.AddChild(auditedSystem);

            // A missing state is created as Completed with an empty description and Guid.Empty
            // command, and is stored immediately.
            UpdateState(CreateDefaultState());

            return stateNode;
        }

        private StateInTimeStateConfiguration CreateDefaultState()
        {
            return new StateInTimeStateConfiguration
            {
                Status = StateInTimeState.Completed,
                StatusDateTime = DateTime.UtcNow,
                Description = string.Empty,
                UpdateCommandIdentificator = Guid.Empty
            };
        }

        private IACNode GetUpdateCommandNode()
        {
            return configServer.RetrieveByPathIfExists(updateCommandNodePath);
        }

        #endregion Low-level configuration changes
    }
}
