/*
 * Names two status nodes, with implicit values 0 and 1.
 */
namespace SCMLib.Impl
{
    public enum StatusNodeName
    {
        WindowsServerAudit,
        WindowsServerAuditStatus
    }
}
