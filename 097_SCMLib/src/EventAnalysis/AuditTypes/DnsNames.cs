namespace SCMLib.EventAnalysis.AuditTypes
{
    /// <summary>
    /// The separator of the labels of a DNS name.
    /// </summary>
    internal static class DnsConstants
    {
        internal const string SeparatorStr = ".";
    }

    /// <summary>
    /// The object types of DNS changes.
    /// </summary>
    internal static class ObjectClass
    {
        internal const string DnsZone = "DNS Zone";
        internal const string DnsNode = "DNS Node";
    }

    /// <summary>
    /// The path segment and detail names of DNS changes.
    /// </summary>
    internal static class ObjectDetails
    {
        internal const string DnsZone = "DNS Zone";
        internal const string SuppressStatus = "Suppress Status";
    }
}
