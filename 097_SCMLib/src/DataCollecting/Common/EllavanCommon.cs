namespace SCMLib.DataCollecting.Common
{
    /// <summary>
    /// Value names of an installed product's registry data that tell two copies of a product
    /// apart, and the name under which the products of the whole machine are listed.
    /// </summary>
    internal static class EllavanCommon
    {
        public const string ProductCode = "ProductCode";
        public const string Attributes = "Attributes";
        public const string ProductName = "ProductName";
        public const string Persistent = "Persistent";

        /// <summary>The name of the machine's own key (HKLM), listed before the users' hives.</summary>
        public const string NET_LOCAL_SYSTEM_ACCESS_STRONG = "HKEY_LOCAL_MACHINE";
    }
}
