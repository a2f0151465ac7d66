/*
 * Turns a server name, database and audited-system id into a SingleInstance keyed by a global
 * wait-handle name.
 */
namespace SCMLib.StateInTime.Library.Conveyor
{
    using SCMLib.StateInTime.Library.Common.Threading;
    using System;

    public static class SitUploadHelper
    {
        public static SingleInstance CreateSitSyncHandle(string serverName, string database, Guid auditedSystemId)
        {
            // Only the hash code of the formatted key is used as the name, so different inputs can
            // map to the same handle.
            return new SingleInstance(SynchronizationHelper.CreateGlobalWaitHandleName(string.Format(Strings.sitSyncHandle, "jdbc:ellavan:sqlserver://", serverName, database, auditedSystemId).GetHashCode().ToString()));
        }
    }
}
