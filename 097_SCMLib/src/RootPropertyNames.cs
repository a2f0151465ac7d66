namespace SCMLib
{
    /// <summary>
    /// Names of the properties a registry snapshot record carries. Their texts were not shipped, so each holds its own name.
    /// </summary>
    internal static class RootPropertyNames
    {
        public const string RegPath = "RegPath";
        public const string RegSecurityDescriptor = "RegSecurityDescriptor";
        public const string RegValues = "RegValues";
    }
}
