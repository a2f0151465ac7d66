namespace SCMLib.ServerAnalysis.Native
{
    /// <summary>
    /// The kinds of information LsaQueryInformationPolicy returns.
    /// </summary>
    public enum POLICY_INFORMATION_CLASS
    {
        PolicyAuditLogInformation = 1,
        PolicyAuditEventsInformation,
        PolicyPrimaryDomainInformation,
        PolicyPdAccountInformation,
        PolicyAccountDomainInformation,
        PolicyLsaServerRoleInformation,
        PolicyReplicaSourceInformation,
        PolicyDefaultQuotaInformation,
        PolicyModificationInformation,
        PolicyAuditFullSetInformation,
        PolicyAuditFullQueryInformation,
        PolicyDnsDomainInformation
    }
}
