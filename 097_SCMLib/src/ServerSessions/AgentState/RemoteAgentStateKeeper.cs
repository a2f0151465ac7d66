/*
 * Keeps the server's in-memory registry of remote agent states and mirrors each one to an
 * agent.xml file in a per-agent directory. Each state can be reached three ways: by any of its
 * alias names (case-insensitive), by its agent id (ordinal), and by its current token bytes.
 * Reload rebuilds all three maps from disk, the Update* and plan-state methods change a state and
 * can persist it through SaveTaskState, and UpdateAgentId reconciles a name with an id reported
 * later. Every map access happens under the single m_remoteAgentsAccess lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Concurrent;
using SCMLib.Agent;
using SCMLib.Agent.Http.Impl;
using SCMLib.Agent.PlanState.Version0;
using SCMLib.HostImpl;
using SCMLib.ServerSessions.AgentState.Version1;

namespace SCMLib.ServerSessions.AgentState
{
	public class RemoteAgentStateKeeper : IAgentTokenMap
	{
		#region access to remote agent saved states

		/// <summary>
		/// Returns the existing state for the name or registers a new one in the name map only, so
		/// it cannot be found by id or token until UpdateAgentId gives it an id.
		/// </summary>
		public RemoteAgentState AddAgentServer(string agentServerName)
		{
			lock (m_remoteAgentsAccess)
			{
				RemoteAgentState toAdd;
				if (!m_remoteAgentsByName.TryGetValue(agentServerName, out toAdd)) // add as yet unknown name
				{
					toAdd = new RemoteAgentState(agentServerName);
					m_remoteAgentsByName.Add(agentServerName, toAdd);
				}
				return toAdd;
			}
		}

		/// <summary>
		/// Unknown agent ids are ignored silently; otherwise the plan entry keyed by
		/// MonitoringPlanId is fetched or created, its item statuses are replaced, and the whole
		/// agent state is saved.
		/// </summary>
		public void CreateAndAddRemotePlanState(string agentId, AgentPlanState aps)
		{
			RemoteAgentState ras;
			if (!TryFindById(agentId, out ras))
			{
				return;
			}
			Version0.RemotePlanState rps;
			if (!ras.PlanToStatuses.TryGetValue(aps.MonitoringPlanId, out rps))
			{
				rps = new Version0.RemotePlanState(aps.MonitoringPlanId);
				// Failing here means another caller added the same plan between the lookup and the
				// add.
				if (!ras.PlanToStatuses.TryAdd(aps.MonitoringPlanId, rps))
				{
					// something wrong if got here
					throw new InvalidOperationException();
				}
			}
			rps.SetItemStatuses(aps.GetItemStatuses());
			SaveTaskState(Globals.ShortTermDir, ras);
		}

		public bool TryFindByName(string agentName, out RemoteAgentState iras)
		{
			lock (m_remoteAgentsAccess)
			{
				return m_remoteAgentsByName.TryGetValue(agentName, out iras);
			}
		}

		public bool TryFindById(string agentId, out RemoteAgentState iras)
		{
			lock (m_remoteAgentsAccess)
			{
				return m_remoteAgentsById.TryGetValue(agentId, out iras);
			}
		}

		public void UpdateLastAttemptToDeploy(RemoteAgentState ras, DateTime lastAttemptToDeploy, bool updateFile)
		{
			ras.LastAttemptToDeploy = lastAttemptToDeploy;
			if (updateFile)
			{
				SaveTaskState(Globals.ShortTermDir, ras);
			}
		}

		public void UpdateLastAgentConnection(string agentId, DateTime lastAgentConnection, bool updateFile)
		{
			RemoteAgentState ras;
			if (!TryFindById(agentId, out ras))
				return;
			ras.LastAgentConnection = lastAgentConnection;
			if (updateFile)
				SaveTaskState(Globals.ShortTermDir, ras);
		}

		/// <summary>
		/// Copies LastAttemptToDeploy, so it only records something useful after
		/// UpdateLastAttemptToDeploy has set that value.
		/// </summary>
		public void UpdateLastCompletedAttemptToDeploy(string agentServerName, bool updateFile)
		{
			RemoteAgentState ras;
			if (!TryFindByName(agentServerName, out ras))
				return;
			ras.LastCompletedAttemptToDeploy = ras.LastAttemptToDeploy;
			if (updateFile)
				SaveTaskState(Globals.ShortTermDir, ras);
		}

		/// <summary>
		/// Files live under the remote-agent state directory, one subdirectory per AgentId, which
		/// is why a state without an id is rejected. The write runs under the map lock so it cannot
		/// interleave with another save.
		/// </summary>
		public virtual void SaveTaskState(string stsPath, RemoteAgentState remoteAgentState)
		{
			if (string.IsNullOrEmpty(remoteAgentState.AgentId))
			{
				throw new ArgumentOutOfRangeException(@"remoteAgentState");
			}
			string remoteAgentStateDir = Funcs.Combine(HostServices.GetRemoteAgentStateDir(stsPath), remoteAgentState.AgentId);
			lock (m_remoteAgentsAccess)
			{
				Directory.CreateDirectory(remoteAgentStateDir);
				RemoteAgentStateLoader.Instance.SaveToFile(remoteAgentState, Funcs.Combine(remoteAgentStateDir, "agent.xml"));
			}
		}

		/// <summary>
		/// All three maps are cleared and refilled. When two stored states share an alias, the one
		/// loaded later wins. States without an id are reachable by name only, and empty tokens are
		/// not mapped.
		/// </summary>
		public void Reload(string stsPath)
		{
			lock (m_remoteAgentsAccess)
			{
				m_remoteAgentsByName.Clear();
				m_remoteAgentsById.Clear();
				m_shortTermTokenMap.Clear();
				foreach (RemoteAgentState ras in EnumerateRemoteAgentStates(stsPath))
				{
					foreach (string alias in ras.AgentAliases)
					{
						m_remoteAgentsByName[alias] = ras;
					}
					if (!string.IsNullOrEmpty(ras.AgentId))
					{
						m_remoteAgentsById[ras.AgentId] = ras;
						if (ras.Token.BinaryToken.Length > 0)
						{
							m_shortTermTokenMap[ras.Token.BinaryToken] = ras.AgentId;
						}
					}
				}
			}
		}

		/// <summary>
		/// Yields lazily, so when Reload calls it, the disk reads run inside Reload's lock.
		/// Directories without agent.xml are skipped, and a file that fails to load is deleted and
		/// skipped rather than stopping the reload.
		/// </summary>
		private IEnumerable<RemoteAgentState> EnumerateRemoteAgentStates(string stsPath)
		{
			if (!Directory.Exists(HostServices.GetRemoteAgentStateDir(stsPath)))
			{
				yield break;
			}
			foreach (string dir in Directory.GetDirectories(HostServices.GetRemoteAgentStateDir(stsPath)))
			{
				if (!File.Exists(Funcs.Combine(dir, "agent.xml")))
				{
					continue;
				}
				RemoteAgentState ras = null;
				string agentPath = Funcs.Combine(dir, "agent.xml");
				try
				{
					ras = RemoteAgentStateLoader.Instance.LoadFromFileAndUpdate(agentPath);
				}
				catch (Exception x)
				{
					Tracer.TraceFormatInfo("error load state", x);
					File.Delete(agentPath);
					Tracer.TraceInfo("Deleted outdated agent state." + agentPath + "' file");
				}
				if (ras != null)
				{
					yield return ras;
				}
			}
		}

		/// <summary>
		/// Every branch of the two-argument overload leaves oldName in the name map, so the lookup
		/// afterwards finds the state that was just changed.
		/// </summary>
		internal void UpdateAgentId(string oldName, string newId, bool saveToFile = false)
		{
			UpdateAgentId(oldName, newId);
			if (saveToFile)
			{
				if (!TryFindByName(oldName, out RemoteAgentState ras))
				{
					throw new InvalidOperationException();
				}
				SaveTaskState(Globals.ShortTermDir, ras);
			}
		}

		/// <summary>
		/// Four cases are handled. If the name is unknown, it attaches to the state that owns
		/// newId, or a new state is created. If the named state has no id, the name moves to the
		/// state owning newId, or else that state takes newId. An unchanged id is a no-op. If the
		/// id differs, the name is dropped from the old-id state and attached to newId's owner or
		/// to a fresh state, while the old state stays reachable under oldId.
		/// </summary>
		internal void UpdateAgentId(string oldName, string newId)
		{
			if (string.IsNullOrEmpty(newId))
			{
				throw new ArgumentOutOfRangeException(@"newId", newId, null);
			}
			string oldId = null;
			lock (m_remoteAgentsAccess)
			{
				if (!m_remoteAgentsByName.TryGetValue(oldName, out RemoteAgentState ras))
				{
					if (m_remoteAgentsById.TryGetValue(newId, out RemoteAgentState idRas))
					{
						AddIdAlias(idRas, oldName);
						Tracer.TraceInfo(string.Concat(@"Agent ", newId, @" is just found by id (conflict), replacing it with name ", oldName, @"."));
						return;
					}
					CreateNewState(oldName, newId);
					Tracer.TraceInfo(string.Concat("Agent ", oldName, " is not found by name, creating a new state with id ", newId, "."));
					return;
				}
				string agentId = ras.AgentId;
				if (!string.IsNullOrEmpty(agentId))
				{
					oldId = agentId;
				}
				if (string.IsNullOrEmpty(oldId))
				{
					if (m_remoteAgentsById.TryGetValue(newId, out RemoteAgentState conflictidRas))
					{
						AddAlias(oldName, conflictidRas);
						Tracer.TraceInfo(string.Concat(@"Agent ", newId, @" is just found by id (conflict), replacing it with name ", oldName, @"."));
						return;
					}
					Tracer.TraceInfo(string.Concat("Setting new id ", newId, " to agent ", oldName, ", which has no id."));
					SetAgentId(ras, newId);
					return;
				}
				if (oldId == newId)
				{
					return;
				}
				Tracer.TraceInfo("Agent " + oldName + "(id " + oldId + ") has a new id:" + newId + ".");
				m_remoteAgentsById[oldId].AgentAliases.Remove(oldName);
				Tracer.TraceInfo("Agent " + oldId + ": old alias '" + oldName + "' removed");
				if (m_remoteAgentsById.TryGetValue(newId, out RemoteAgentState conflictRas))
				{
					AddAlias(oldName, conflictRas);
					Tracer.TraceInfo(@"Agent " + newId + @" is just found by id (conflict), replacing it with name " + oldName + @".");
					return;
				}
				CreateNewState(oldName, newId);
				Tracer.TraceInfo("Agent " + newId + " is not found by id, creating a new state for name " + oldName + ".");
				return;
			}
		}

		/// <summary>
		/// Names compare case-insensitively, so "Host1" and "HOST1" find the same state; ids
		/// compare exactly.
		/// </summary>
		private readonly Dictionary<string, RemoteAgentState> m_remoteAgentsByName =
			new Dictionary<string, RemoteAgentState>(StringComparer.OrdinalIgnoreCase);

		private readonly Dictionary<string, RemoteAgentState> m_remoteAgentsById =
			new Dictionary<string, RemoteAgentState>(StringComparer.Ordinal);

		private System.Object m_remoteAgentsAccess = new object();

		/// <summary>
		/// Holds the current token of each agent, whether it was generated as short-term or
		/// long-term. The byte-array keys are compared through TokenComparer rather than the
		/// array's default equality.
		/// </summary>
		private readonly Dictionary<byte[], string> m_shortTermTokenMap =
			new Dictionary<byte[], string>(new TokenComparer());
		#endregion

		public TimeSpan ShortTermTokenPeriod { get => m_shortTermTokenPeriod;
			set => m_shortTermTokenPeriod = value; }
		public TimeSpan LongTermTokenPeriod { get => m_longTermTokenPeriod;
			set => m_longTermTokenPeriod = value; }

		private TimeSpan m_shortTermTokenPeriod = TimeSpan.FromMinutes(5);
		private TimeSpan m_longTermTokenPeriod = TimeSpan.FromDays(7);

		/// <summary>
		/// A token maps to an id and then to a state; the result depends only on ValidTo. For
		/// example, a short-term token created at time t has ValidTo t+5 minutes, so a check six
		/// minutes later returns Stale.
		/// </summary>
		public TokenQuality CheckToken(byte[] token)
		{
			lock (m_remoteAgentsAccess)
			{
				if (m_shortTermTokenMap.TryGetValue(token, out string id))
				{
					if (m_remoteAgentsById.TryGetValue(id, out RemoteAgentState ras))
					{
						return ras.Token.ValidTo > DateTime.UtcNow
							? TokenQuality.GoodOrNotChecked
							: TokenQuality.Stale;
					}
				}
				return TokenQuality.Unknown;
			}
		}

		public bool AgentHasValidToken(string agentId)
		{
			lock (m_remoteAgentsAccess)
			{
				return m_remoteAgentsById.TryGetValue(agentId, out var ras) && ras.Token.ValidTo > DateTime.UtcNow;
			}
		}

		public byte[] GenerateToken(string agentId, string agentMachineName)
		{
			return InternalGenerateToken(agentId, agentMachineName, false);
		}
		public byte[] GenerateShortTermToken(string agentId, string agentMachineName)
		{
			return InternalGenerateToken(agentId, agentMachineName, true);
		}
		/// <summary>
		/// The token is the UTF-8 bytes of "machine/guid". The agent's previous token is unmapped
		/// first, so only the newest token resolves to it. Nothing here saves the state to disk.
		/// </summary>
		private byte[] InternalGenerateToken(string agentId, string agentMachineName, bool useShortTermValidInterval)
		{
			string tk = agentMachineName + @"/" + Guid.NewGuid().ToString();
			byte[] token = Encoding.UTF8.GetBytes(tk);
			lock (m_remoteAgentsAccess)
			{
				if (!m_remoteAgentsById.TryGetValue(agentId, out var ras))
				{
					string errMes =
						$"Unknown agent id {agentId} for given m.agent url {agentMachineName}";
					Tracer.TraceInfo(errMes);
					throw new AgentException(errMes);
				}
				if (m_shortTermTokenMap.ContainsKey(ras.Token.BinaryToken))
				{
					//remove old token
					m_shortTermTokenMap.Remove(ras.Token.BinaryToken);
				}

				ras.Token.BinaryToken = token;
				if (useShortTermValidInterval)
				{
					// Short-term tokens use ShortTermTokenPeriod, five minutes by default;
					// long-term tokens use LongTermTokenPeriod, seven days by default.
					ras.Token.ValidTo = DateTime.UtcNow.Add(ShortTermTokenPeriod);
				}
				else
				{
					ras.Token.ValidTo = DateTime.UtcNow.Add(LongTermTokenPeriod);
				}
				
				m_shortTermTokenMap[ras.Token.BinaryToken] = ras.AgentId;
			}
			return token;
		}

		private void AddAlias(string alias, RemoteAgentState toRas)
		{
			toRas.AgentAliases.Add(alias);
			m_remoteAgentsByName[alias] = toRas;
		}

		/// <summary>
		/// Unlike AddAlias, this uses Add and throws if the alias is already in the name map.
		/// </summary>
		private void AddIdAlias(RemoteAgentState toRas, string alias)
		{
			toRas.AgentAliases.Add(alias);
			m_remoteAgentsByName.Add(alias, toRas);
		}

		private void SetAgentId(RemoteAgentState toRas, string newId)
		{
			toRas.AgentId = newId;
			m_remoteAgentsById.Add(newId, toRas);
		}

		/// <summary>
		/// The new state replaces any name-map entry for the alias, while the state it displaces
		/// keeps its own id entry.
		/// </summary>
		private void CreateNewState(string alias, string newId)
		{
			RemoteAgentState newRas = new RemoteAgentState(alias, newId);
			m_remoteAgentsByName[alias] = newRas;
			m_remoteAgentsById[newId] = newRas;
		}
	}
}
