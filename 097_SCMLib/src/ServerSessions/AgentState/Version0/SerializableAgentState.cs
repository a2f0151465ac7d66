/*
 * Keeps per-agent state in a form XmlSerializer can write and read. RemoteAgentState holds the
 * agent's aliases, id, deployment and connection timestamps, and a concurrent dictionary of
 * per-plan states keyed by MonitoringPlanId. XmlSerializer reaches that dictionary only through an
 * array property, which rebuilds it on read. RemotePlanState wraps an ItemStatusData and converts
 * it to and from a plain item-id-to-state dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SCMLib.ServerSessions.AgentState.Version0
{
	[Serializable()]
	public class RemoteAgentState
	{
		/// <summary>
		/// The getter returns an array copy, so editing that array does not change PlanToState. The
		/// setter replaces the whole dictionary. A null array, a null MonitoringPlanId, or two
		/// plans with the same id make ToDictionary throw.
		/// </summary>
		[XmlArray(ElementName = "PlanState")]
		public RemotePlanState[] PlanStateForSerialization
		{
			get
			{
				return PlanToState.Values.ToArray();
			}
			set
			{
				RemotePlanState[] remotePlanStates = value;
				PlanToState = new ConcurrentDictionary<string, RemotePlanState>(remotePlanStates.ToDictionary((RemotePlanState a) => a.MonitoringPlanId, (RemotePlanState a) => a));
			}
		}

		[XmlIgnore]
		public ConcurrentDictionary<string, RemotePlanState> PlanToState
		{
			get;
			private set;
		} = new ConcurrentDictionary<string, RemotePlanState>(StringComparer.Ordinal);


		/// <summary>
		/// Aliases compare case-insensitively, so "SRV1" and "srv1" count as one entry.
		/// </summary>
		[XmlArray(ElementName = "AgentServerNameList")]
		public HashSet<string> AgentAliases
		{
			get;
		} = new HashSet<string>(StringComparer.OrdinalIgnoreCase);


		public string AgentId
		{
			get;
			set;
		}

		public DateTime LastAttemptToDeploy
		{
			get;
			set;
		} = DateTime.MinValue;


		public DateTime LastCompletedAttemptToDeploy
		{
			get;
			set;
		} = DateTime.MinValue;


		public DateTime LastAgentConnection
		{
			get;
			set;
		} = DateTime.MinValue;


		public bool DeploymentRequired
		{
			get;
			set;
		}

		public RemoteAgentState(string agentServerName)
		{
			AgentAliases.Add(agentServerName);
		}

		public RemoteAgentState(string agentServerName, string agentId)
			: this(agentServerName)
		{
			AgentId = agentId;
		}

		/// <summary>
		/// Creates an object with no alias and a null AgentId.
		/// </summary>
		protected RemoteAgentState() { }
	}

	[Serializable()]
	public class RemotePlanState
	{
		public string MonitoringPlanId
		{
			get;
			set;
		}

		/// <summary>
		/// Starts non-null, so ItemStatuses can be read before any value is set.
		/// </summary>
		private SCMLib.NMC.PlanState.Version0.ItemStatusData itemStatuses = new SCMLib.NMC.PlanState.Version0.ItemStatusData();

		public SCMLib.NMC.PlanState.Version0.ItemStatusData ItemStatuses
		{
			get
			{
				// The getter and the setter both replace null with a new empty ItemStatusData, so
				// callers never get null back.
				return itemStatuses ?? (itemStatuses = new SCMLib.NMC.PlanState.Version0.ItemStatusData());
			}
			set
			{
				itemStatuses = value ?? new SCMLib.NMC.PlanState.Version0.ItemStatusData();
			}
		}

		public RemotePlanState(string mpId)
		{
			MonitoringPlanId = mpId;
		}

		protected RemotePlanState() { }

		public IDictionary<string, EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State> GetItemStatuses()
		{
			return ItemStatuses.GetItemStatuses();
		}

		/// <summary>
		/// Each entry becomes one ItemStatus, with its state stored under StatusComponent.None. The
		/// full list is then passed to ItemStatusData in one call.
		/// </summary>
		public void SetItemStatuses(IDictionary<string, EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State> itemIdToStatuses)
		{
			var itemStatuses = new List<SCMLib.NMC.PlanState.Version0.ItemStatus>();

			foreach (var itemIdToStatus in itemIdToStatuses)
			{
				var itemStatus = new SCMLib.NMC.PlanState.Version0.ItemStatus(itemIdToStatus.Key);
				itemStatus.SetComponentStatus(StatusComponent.None, itemIdToStatus.Value);

				itemStatuses.Add(itemStatus);
			}

			ItemStatuses.SetItemStatuses(itemStatuses);
		}
	}
}
