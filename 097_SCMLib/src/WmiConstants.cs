namespace SCMLib
{
    /// <summary>
    /// Names of the WMI namespaces and object path prefixes the change analysis matches. Their texts were not shipped, so each holds its own name.
    /// </summary>
    internal static class WmiConstants
    {
        public const string NSFilterActionPath = "NSFilterActionPath";
        public const string NSObjectPathPrefix = "NSObjectPathPrefix";
        public const string NSPolicies = "NSPolicies";
        public const string NSPropDisplayName = "NSPropDisplayName";
        public const string NSPropIPFilterGuid = "NSPropIPFilterGuid";
        public const string NSPropIPsFilterOffers = "NSPropIPsFilterOffers";
        public const string NSPropIPsecFilters = "NSPropIPsecFilters";
    }
}
