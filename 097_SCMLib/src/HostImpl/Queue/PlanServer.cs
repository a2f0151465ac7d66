/*
 * Holds one server name paired with one monitoring plan id, both fixed at construction, and can
 * hand out a shallow copy of that pair.
 */
using System;

namespace SCMLib.HostImpl.Queue
{
	[System.Diagnostics.DebuggerDisplay( "Server: {ServerName} Plan: {MonitoringPlanId}" )]
	internal class PlanServer : ICloneable
	{
		readonly string serverName;
		readonly string monitoringPlanId;

		/// <summary>
		/// Takes the plan id first and the server name second, the reverse of the field order, so
		/// callers must not swap them.
		/// </summary>
		public PlanServer( string monitoringPlanId, string serverName )
		{
			this.serverName = serverName;
			this.monitoringPlanId = monitoringPlanId;
		}

		public string ServerName
		{
			get { return serverName; }
		}

		public string MonitoringPlanId
		{
			get { return monitoringPlanId; }
		}

		#region ICloneable Members

		public object Clone()
		{
			// The copy shares both string references, which is harmless because the fields are
			// readonly.
			return this.MemberwiseClone();
		}

		#endregion
	}
}
