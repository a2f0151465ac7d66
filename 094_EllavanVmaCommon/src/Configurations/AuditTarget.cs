using System;

namespace Ellavan.Vma.Common.Configurations
{
    /// <summary>
    /// What a monitoring plan audits beside the inventory, as flags kept by AuditTargetsHolder.
    /// Written from its callers.
    /// </summary>
    [Flags]
    public enum AuditTarget
    {
        None = 0,
        LOGON = 1,
        FAILED_LOGON = 2,
        USER_DIRECTORY = 4
    }
}
