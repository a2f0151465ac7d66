namespace Ellavan.Common.AuditCore.AuditArchive.Names
{
    /// <summary>
    /// Same shape as PropertyValue, with the same Name and Value arguments but its own NodeType.
    /// </summary>
    public static class PropertyNameValue
    {
        public static readonly string NodeType = u.ct(230207920);

        public static readonly string Name = u.ct(230208119);

        public static readonly string InternalName = CommonNames.InternalName;

        public static readonly string Value = u.ct(230207832);
    }
}
