namespace Ellavan.ALE.DomainModel.Examining.Events
{
    /// <summary>
    /// Kerberos failure codes of event 4771.
    /// </summary>
    public enum KerberosErrorCode
    {
        ClientCredentialsRevoked = 0x12,

        PreauthenticationFailed = 0x18
    }
}
