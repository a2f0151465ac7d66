namespace MembershipTracker.ErrorCollector
{
    /// <summary>
    /// Stages of a refresh that can fail; each RefreshInfo carries one of these so callers can sort
    /// errors by where they arose.
    /// </summary>
    public enum RefreshInfoGroup
    {
        InitialDomain,
        Forest,
        ListGC,
        GlobalCatalog,
        ListDomains,
        Domain,
        UserPropertyReading,
        UserEnumeration,
        UserTokenGroupsReading,
        SomeUsersNotFound,
        GroupPropertyReading,
        GroupEnumeration,
        SomeGroupsNotFound,
        // The groups the Spa core treats as failures of the whole refresh.
        Common,
        Connection,
        InvalidRoot,
        Master,
        OUsContainer,
        Slave,
        Unknown
    }
}
