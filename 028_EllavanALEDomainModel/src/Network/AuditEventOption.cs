using System;

namespace Ellavan.ALE.DomainModel.Network
{
    /// <summary>
    /// Audit setting of a policy category: which outcomes are audited.
    /// </summary>
    [Flags]
    public enum AuditEventOption
    {
        Unchanged = 0,
        Success = 1,
        Failure = 2,
        None = 4,
    }
}
