namespace SCMLib
{
    /// <summary>
    /// Names of the item kinds of a plan's scope and of the plan nodes the configuration reads. Their texts were not shipped, so each holds its own name.
    /// </summary>
    internal static class DataDefinitions
    {
        public const string ADContainerItem = "ADContainerItem";
        public const string OldAgentMO = "OldAgentMO";
        public const string RangeItem = "RangeItem";
        public const string ServerItem = "ServerItem";
        public const string SoftwareProviderSettings = "SoftwareProviderSettings";
    }
}
