/*
 * Event payload pairing a container id with a state-in-time session. Both are fixed in the
 * constructor, and the session is stored as given, including null.
 */
using System;
using SCMLib.StateInTime.StorageAuditConfiguration;

namespace SCMLib.StateInTime.Library.SnapshotSync
{
	public class DatabaseSessionEventArgs : EventArgs
	{
		private readonly Guid _containerId;
		private readonly StateInTimeSessionInfo _session;

		public DatabaseSessionEventArgs(Guid containerId, StateInTimeSessionInfo session)
		{
			_containerId = containerId;
			_session = session;
		}

		public StateInTimeSessionInfo Session
		{
			get { return _session; }
		}

		public Guid ContainerId
		{
			get { return _containerId; }
		}
	}
}
