namespace Ellavan.ALE.DomainModel.Network
{
    /// <summary>
    /// Audit policy of a computer as far as the examiners read it.
    /// </summary>
    public interface IAuditPolicy
    {
        AuditEventOption Logon { get; }
    }
}
