/*
 * Rebuilds the stored state-in-time configuration so each container's session list matches the
 * snapshots found now in the long-term archive and, where a reader exists, in the audit database.
 * Synchronyze runs SynchronizeContainer for each given container and then drops configuration
 * entries for containers no longer listed. Each read creates sessions with new Guids. Identifiers
 * from the previous configuration entry are then copied onto sessions with matching times, which
 * keeps them stable across runs. The archive entry is rebuilt before the database entry, because
 * database sessions take their identifiers from the archive sessions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SCMLib.StateInTime.Helpers;
using SCMLib.StateInTime.Library.Common.Configuration;
using SCMLib.StateInTime.Library.EllavanLogging;
using SCMLib.StateInTime.StorageAuditConfiguration;

namespace SCMLib.StateInTime.Library.SnapshotSync
{
	public class SnapshotConfigurationSync
	{
		private readonly StateInTimeStateConfiguration _configuration;

		private readonly ILongTermArchiveSnapshotReader _ltaSnapshotReader;

		/// <summary>
		/// Returns null for containers without an audit database reader; SynchronizeContainer then
		/// keeps the existing database entry instead of rereading it.
		/// </summary>
		private readonly Func<IContainerConfiguration, IAuditDatabaseSnapshotReader> _dbSnapshotReaderCreator;

		private readonly ITraceLogger _trace;

		public SnapshotConfigurationSync(StateInTimeStateConfiguration configuration, ILongTermArchiveSnapshotReader ltaSnapshotReader, Func<IContainerConfiguration, IAuditDatabaseSnapshotReader> dbSnapshotReaderCreator, ITraceLogger trace)
		{
			_configuration = configuration;
			_dbSnapshotReaderCreator = dbSnapshotReaderCreator;
			_ltaSnapshotReader = ltaSnapshotReader;
			_trace = trace;
		}

		/// <summary>
		/// A failure in one container is logged and the loop moves on, so the other containers are
		/// still synchronized.
		/// </summary>
		public void Synchronyze(IEnumerable<IContainerConfiguration> containers, IAuditArchiveSettings auditArchiveSettings)
		{
			_trace.TraceInformation("[DAT-SYNC] [START]");
			foreach (IContainerConfiguration container in containers)
			{
				try
				{
					SynchronizeContainer(container, auditArchiveSettings);
				}
				catch (Exception ex)
				{
					_trace.TraceError($"[DAT-SYNC] Unable to synchronize session configuration for container {container.AuditSystem.ContainerName} ({ex})");
				}
			}
			try
			{
				// Drops entries whose ContainerGuid matches no given container Id. For example, a
				// configuration holding A, B and C with containers A and C loses B from both
				// lists. An empty containers sequence clears both lists.
				_configuration.DatabaseContainers.RemoveAll((StateInTimeContainerInfo c) => !containers.Any((IContainerConfiguration ic) => ic.Id == c.ContainerGuid));
				_configuration.LongTermContainers.RemoveAll((StateInTimeContainerInfo c) => !containers.Any((IContainerConfiguration ic) => ic.Id == c.ContainerGuid));
			}
			catch (Exception ex2)
			{
				_trace.TraceError($"[DAT-SYNC] Unable to remove containers ({ex2})");
			}
			_trace.TraceInformation("[DAT-SYNC] [COMPLETE]");
		}

		private void SynchronizeContainer(IContainerConfiguration container, IAuditArchiveSettings archiveSettings)
		{
			_trace.TraceInformation("[DAT-SYNC] [START] Container:");
			StateInTimeContainerInfo stateInTimeContainerInfo = null;
			StateInTimeContainerInfo stateInTimeContainerInfo2 = null;
			try
			{
				// If the archive read fails, an empty entry carrying only the Guid is used
				// instead, so the container ends up with no archive sessions.
				stateInTimeContainerInfo = ReadContainerInfo(_ltaSnapshotReader, container, archiveSettings);
			}
			catch (Exception ex)
			{
				StateInTimeContainerInfo stateInTimeContainerInfo4 = new StateInTimeContainerInfo();
				stateInTimeContainerInfo4.ContainerGuid = container.Id;
				stateInTimeContainerInfo = stateInTimeContainerInfo4;
				_trace.TraceError($"[DAT-SYNC] Unable to read sessions for container {container.Id} ({ex})");
			}
			// The previous entry is captured before removal so its identifiers can be carried
			// over. RemoveAll also clears any duplicate entries with the same Guid.
			StateInTimeContainerInfo stateInTimeContainerInfo5 = _configuration.LongTermContainers.FirstOrDefault((StateInTimeContainerInfo c) => c.ContainerGuid == container.Id);
			_configuration.LongTermContainers.RemoveAll((StateInTimeContainerInfo c) => c.ContainerGuid == container.Id);
			if (stateInTimeContainerInfo5 != null)
			{
				foreach (StateInTimeSessionInfo session in stateInTimeContainerInfo5.Sessions)
				{
					// Each old session passes its Identificator to the first fresh session whose
					// time matches under CompareWithMinutePrecision. Old sessions with no match
					// are dropped.
					StateInTimeSessionInfo stateInTimeSessionInfo = stateInTimeContainerInfo.Sessions.FirstOrDefault((StateInTimeSessionInfo s) => s.SessionDateTime.CompareWithMinutePrecision(session.SessionDateTime));
					if (stateInTimeSessionInfo != null)
					{
						stateInTimeSessionInfo.Identificator = session.Identificator;
					}
				}
			}
			_configuration.LongTermContainers.Add(stateInTimeContainerInfo);
			_trace.TraceInformation($"[DAT-SYNC] [LTA-RESULTS] container: {stateInTimeContainerInfo}");
			IAuditDatabaseSnapshotReader auditDatabaseSnapshotReader = _dbSnapshotReaderCreator(container);
			if (auditDatabaseSnapshotReader != null)
			{
				try
				{
					stateInTimeContainerInfo2 = ReadContainerInfo(auditDatabaseSnapshotReader, container);
				}
				catch (Exception ex3)
				{
					stateInTimeContainerInfo2 = new StateInTimeContainerInfo
					{
						ContainerGuid = container.Id
					};
					_trace.TraceError($"[DAT-SYNC] Unable to read sessions for container {container.Id} ({ex3})");
				}
				StateInTimeContainerInfo stateInTimeContainerInfo6 = _configuration.DatabaseContainers.FirstOrDefault((StateInTimeContainerInfo c) => c.ContainerGuid == container.Id);
				_configuration.DatabaseContainers.RemoveAll((StateInTimeContainerInfo c) => c.ContainerGuid == container.Id);
				if (stateInTimeContainerInfo6 != null)
				{
					// Only the zero session's identifier carries over from the old database entry.
					// If either entry has no session matching its ZeroSessionIdentificator, for
					// example Guid.Empty when no zero session was found, the fresh Guids stay.
					StateInTimeSessionInfo stateInTimeSessionInfo2 = stateInTimeContainerInfo6.Sessions.FirstOrDefault((StateInTimeSessionInfo s) => s.Identificator == stateInTimeContainerInfo6.ZeroSessionIdentificator);
					StateInTimeSessionInfo stateInTimeSessionInfo3 = stateInTimeContainerInfo2.Sessions.FirstOrDefault((StateInTimeSessionInfo s) => s.Identificator == stateInTimeContainerInfo2.ZeroSessionIdentificator);
					if (stateInTimeSessionInfo2 != null && stateInTimeSessionInfo3 != null)
					{
						stateInTimeSessionInfo3.Identificator = stateInTimeSessionInfo2.Identificator;
						// Both the session and the container's marker are updated, so
						// ZeroSessionIdentificator still points at the zero session.
						stateInTimeContainerInfo2.ZeroSessionIdentificator = stateInTimeSessionInfo2.Identificator;
					}
				}
				_configuration.DatabaseContainers.Add(stateInTimeContainerInfo2);
				_trace.TraceInformation($"[DAT-SYNC] [AD-RESULTS] container: {stateInTimeContainerInfo2}");
			}
			else
			{
				// Without a reader, the stored database entry is reused as it is, or an empty one
				// is added so the linking step below always has an entry.
				stateInTimeContainerInfo2 = _configuration.DatabaseContainers.FirstOrDefault((StateInTimeContainerInfo c) => c.ContainerGuid == container.Id);
				if (stateInTimeContainerInfo2 == null)
				{
					stateInTimeContainerInfo2 = new StateInTimeContainerInfo
					{
						ContainerGuid = container.Id
					};
					_configuration.DatabaseContainers.Add(stateInTimeContainerInfo2);
				}
			}
			// Non-zero database sessions take the identifier of the archive session at the same
			// time, which links the same snapshot across both sources. This runs in both branches,
			// so a reused entry is also relinked to the freshly rebuilt archive identifiers. The
			// zero session is skipped so it keeps matching its marker.
			foreach (StateInTimeSessionInfo item in stateInTimeContainerInfo2.Sessions.Where((StateInTimeSessionInfo s) => s.Identificator != stateInTimeContainerInfo2.ZeroSessionIdentificator))
			{
				StateInTimeSessionInfo stateInTimeSessionInfo4 = stateInTimeContainerInfo.Sessions.FirstOrDefault((StateInTimeSessionInfo s) => s.SessionDateTime.CompareWithMinutePrecision(item.SessionDateTime));
				if (stateInTimeSessionInfo4 != null)
				{
					item.Identificator = stateInTimeSessionInfo4.Identificator;
				}
			}
		}

		/// <summary>
		/// Groups snapshots by TimeOfSnapshot, so snapshots taken at the same instant form one
		/// session. For example, three snapshots at 10:00 and one at 11:00 give two sessions.
		/// </summary>
		private StateInTimeContainerInfo ReadContainerInfo(ILongTermArchiveSnapshotReader ltaReader, IContainerConfiguration container, IAuditArchiveSettings archiveSettings)
		{
			IEnumerable<ISnapshotInformation> enumerable = ltaReader.ReadSnapshots(container, archiveSettings);
			StateInTimeContainerInfo stateInTimeContainerInfo = new StateInTimeContainerInfo
			{
				ContainerGuid = container.Id
			};
			stateInTimeContainerInfo.Sessions.AddRange(enumerable.GroupBy((ISnapshotInformation s) => s.TimeOfSnapshot).Select((IGrouping<DateTime, ISnapshotInformation> s) => CreateSessionInfo(s.Key)));
			return stateInTimeContainerInfo;
		}

		/// <summary>
		/// Every returned DateTime becomes its own session, with no grouping. The marker starts at
		/// Guid.Empty and stays so when no zero session exists.
		/// </summary>
		private StateInTimeContainerInfo ReadContainerInfo(IAuditDatabaseSnapshotReader databaseReader, IContainerConfiguration container)
		{
			IEnumerable<DateTime> enumerable = databaseReader.ReadItemDatabaseSessions(container);
			StateInTimeContainerInfo stateInTimeContainerInfo = new StateInTimeContainerInfo
			{
				ContainerGuid = container.Id,
				ZeroSessionIdentificator = Guid.Empty
			};
			stateInTimeContainerInfo.Sessions.AddRange(enumerable.Select(CreateSessionInfo));
			if (databaseReader.ZeroSessionExists)
			{
				DateTime zeroSessionDateTime = databaseReader.ZeroSessionDateTime;
				// The zero session is found by exact DateTime equality, not by minute precision.
				// If no session matches, the marker remains Guid.Empty.
				StateInTimeSessionInfo stateInTimeSessionInfo = stateInTimeContainerInfo.Sessions.FirstOrDefault((StateInTimeSessionInfo s) => s.SessionDateTime.Equals(zeroSessionDateTime));
				stateInTimeContainerInfo.ZeroSessionIdentificator = stateInTimeSessionInfo?.Identificator ?? Guid.Empty;
			}
			return stateInTimeContainerInfo;
		}

		/// <summary>
		/// Each call yields a new random Guid. Identifiers persist between runs only through the
		/// copying done in SynchronizeContainer.
		/// </summary>
		private StateInTimeSessionInfo CreateSessionInfo(DateTime d)
		{
			return new StateInTimeSessionInfo
			{
				Identificator = Guid.NewGuid(),
				SessionDateTime = d
			};
		}
	}
}
