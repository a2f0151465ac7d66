using System.IO;
using Ellavan.SQLA.Library.ServerSessions.Version2;

namespace Ellavan.SQLA.Library.DMLAudit
{
    /// <summary>
    /// The other halves of DMLAuditCollector and DMLAuditHelper: reading a server's DML triggers
    /// info back from the file the collector saves it in (BinaryFileStore, rooted at its folder).
    /// </summary>
    public partial class DMLAuditCollector
    {
        private static DMLTriggersInfo LoadDMLTriggersInfo(string dmlTriggersInfo, string serverName)
        {
            System.Diagnostics.Trace.TraceInformation("DMLAuditCollector for " + serverName + ": loading " + dmlTriggersInfo);
            return DMLAuditHelper.Load(dmlTriggersInfo);
        }
    }

    public static partial class DMLAuditHelper
    {
        /// <summary>
        /// A missing file gives an empty info, with no triggers and no databases.
        /// </summary>
        public static DMLTriggersInfo Load(string dmlTriggersInfo)
        {
            var store = new BinaryFileStore(Directory.GetParent(dmlTriggersInfo).FullName);
            return store.Load<DMLTriggersInfo>(dmlTriggersInfo) ?? new DMLTriggersInfo();
        }
    }
}
