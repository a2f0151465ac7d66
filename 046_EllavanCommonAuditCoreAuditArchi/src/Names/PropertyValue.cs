namespace Ellavan.Common.AuditCore.AuditArchive.Names
{
    /// <summary>
    /// Defines InternalName, although IReadOnlyPropertyValue exposes only Name and Value.
    /// </summary>
    public static class PropertyValue
    {
        public static readonly string NodeType = u.ct(230207828);

        public static readonly string Name = u.ct(230208119);

        public static readonly string InternalName = CommonNames.InternalName;

        public static readonly string Value = u.ct(230207832);
    }
}
