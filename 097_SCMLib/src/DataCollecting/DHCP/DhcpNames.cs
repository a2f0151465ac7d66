namespace SCMLib.DataCollecting.DHCP
{
    /// <summary>
    /// Object types of the DHCP scope changes. Their texts were not shipped, so each holds its own
    /// name.
    /// </summary>
    internal static class ObjectTypes
    {
        public const string DHCPScope = "DHCPScope";
        public const string DHCPScopeDNS = "DHCPScopeDNS";
        public const string DHCPScopeOption = "DHCPScopeOption";
    }

    /// <summary>
    /// Object types shared with the other audit areas.
    /// </summary>
    internal static class SharedConstants
    {
        public const string Directory = "Directory";
    }

    /// <summary>
    /// The thread data slot that says how the DHCP changes of the thread are audited, and the
    /// value under which the changes still queued at the end are written too.
    /// </summary>
    internal static class Utils
    {
        public const string FLAG_THREAD_AUDIT = "FLAG_THREAD_AUDIT";
        public const string REL = "REL";
    }
}
