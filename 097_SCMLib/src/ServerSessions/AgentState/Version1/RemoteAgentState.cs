/*
 * Version1 agent state adds an AgentTokenInfo, which holds a binary token and its expiry, and can
 * be built from a Version0 state. CanConvertFrom names the Version0 RemoteAgentState as the only
 * source type. ConvertFrom checks the exact runtime type and copies the matching fields into a new
 * Version1 object.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SCMLib.ServerSessions.AgentState.Version1 {
	[Serializable()]
	public class AgentTokenInfo {
		public byte[] BinaryToken {
			get; set;
		} = new byte[0];

		public System.DateTime ValidTo {
			get; set;
		} = DateTime.MinValue;

	}

	[Serializable()]
	public class RemoteAgentState: SCMLib.ConfigVersion.IConverter {
		/// <summary>
		/// Same rebuild as in Version0: a null array, a null plan id or a duplicate plan id makes
		/// ToDictionary throw.
		/// </summary>
		[XmlArray(ElementName = "PlansStatuses")]
		public Version0.RemotePlanState[] PlansStatusesForSerialization {
			get {
				return PlanToStatuses.Values.ToArray();
			}
			set {
				Version0.RemotePlanState[] remotePlanStates = value;
				PlanToStatuses = new ConcurrentDictionary<string, Version0.RemotePlanState>(remotePlanStates.ToDictionary(a => a.MonitoringPlanId, a => a));
			}
		}

		[XmlIgnore]
		public ConcurrentDictionary<string, Version0.RemotePlanState> PlanToStatuses {
			get; private set;
		} = new ConcurrentDictionary<string, Version0.RemotePlanState>(StringComparer.Ordinal);

		/// <summary>
		/// Unlike Version0, this set can be assigned, which lets ConvertFrom hand over the old set.
		/// </summary>
		[XmlArray]
		public HashSet<string> AgentAliases {
			get; set;
		} = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		public string AgentId {
			get; set;
		}

		/// <summary>
		/// A new state holds an empty token array whose ValidTo is DateTime.MinValue.
		/// </summary>
		public AgentTokenInfo Token {
			get; set;
		} = new AgentTokenInfo();

		public DateTime LastAttemptToDeploy {
			get; set;
		} = DateTime.MinValue;

		public DateTime LastCompletedAttemptToDeploy {
			get; set;
		} = DateTime.MinValue;

		public DateTime LastAgentConnection {
			get; set;
		} = DateTime.MinValue;

		public RemoteAgentState(string agentServerName) {
			AgentAliases.Add(agentServerName);
		}

		public RemoteAgentState(string agentServerName, string agentId)
			: this(agentServerName) {
			AgentId = agentId;
		}

		protected RemoteAgentState() { }

		public System.Collections.Generic.ICollection<Type> CanConvertFrom() {
			return new Type[] { typeof(SCMLib.ServerSessions.AgentState.Version0.RemoteAgentState) };
		}

		public object ConvertFrom(
			object remoteAgentState) {
			if(remoteAgentState == null) {
				throw new System.ArgumentNullException(nameof(remoteAgentState));
			}

			// The check compares exact types, so a subclass of the Version0 class is also
			// rejected.
			if(remoteAgentState.GetType() != typeof(SCMLib.ServerSessions.AgentState.Version0.RemoteAgentState)) {
				throw new ArgumentOutOfRangeException(Funcs.Formatter("Expected SCMLib.ServerSessions.AgentState.Version0.RemoteAgentState, but got {0}", remoteAgentState.GetType()));
			}

			var oldState = (SCMLib.ServerSessions.AgentState.Version0.RemoteAgentState)remoteAgentState;
			// The alias set and the plan dictionary are assigned by reference, so the old and new
			// objects share them. Token keeps its empty default. DeploymentRequired has no
			// Version1 property and is dropped.
			var newState = new RemoteAgentState {
				AgentAliases = oldState.AgentAliases,
				PlanToStatuses = oldState.PlanToState,
				AgentId = oldState.AgentId,
				LastAttemptToDeploy = oldState.LastAttemptToDeploy,
				LastCompletedAttemptToDeploy = oldState.LastCompletedAttemptToDeploy,
				LastAgentConnection = oldState.LastAgentConnection,
			};

			return newState;
		}
	}
}
