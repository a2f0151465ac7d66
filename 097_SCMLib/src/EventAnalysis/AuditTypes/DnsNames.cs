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

    /// <summary>
    /// The values of a DNS record an event's path is made of: the zone the record belongs to (the
    /// whole path of an SOA record, as of a zone change) and the record's own text.
    /// </summary>
    internal static class DnsRecordConst
    {
        internal const string ACTUALRECORD = SCMLib.DataCollecting.DNS_Api.Constants.ZoneKey;
        internal const string SOADATA = SCMLib.DataCollecting.DNS_Api.Constants.TextKey;
    }
}
