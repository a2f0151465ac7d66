/*
 * Snapshot exceptions whose Message fills a resource text with the inherited objectPath and the
 * inner exception's message.
 */
using System.Security.AccessControl;
using PermissionsAnalyzer;
using FSCRLib.Properties;

namespace FSCRLib.DataCollectors.Snapshot
{
    internal class AuditAclCheckException : SnapshotException
    {
        public override string Message
        {
            // Reading Message needs a non-null InnerException.
            get { return string.Format(Resources.FailedToCheckObjectAudit, objectPath, InnerException.Message); }
        }
    }
    
    internal class AuditAclConfigureException : SnapshotException
    {
        public override string Message
        {
            get { return string.Format(Resources.FailedToConfigureObjectAudit, objectPath, InnerException.Message); }
        }
    }
    
}
