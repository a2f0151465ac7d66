/*
 * Names the single-instance handle Global\ followed by the audited system id, so equal ids give
 * the same name.
 */
using System;
using SCMLib.StateInTime.Library.Common.Threading;

namespace SCMLib.StateInTime.Library.SnapshotSync
{
	public static class SitConfigurationSync
	{
		public static SingleInstance CreateSitSyncHandle(Guid auditedSystemId)
		{
			return new SingleInstance(string.Format("{0}\\{1}", @"Global", auditedSystemId));
		}
	}
}
