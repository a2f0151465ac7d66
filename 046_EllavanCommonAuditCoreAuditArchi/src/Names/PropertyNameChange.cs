namespace Ellavan.Common.AuditCore.AuditArchive.Names
{
    /// <summary>
    /// Names for a name-change node: its own NodeType plus the shared Name and InternalName.
    /// </summary>
    public static class PropertyNameChange
    {
        public static readonly string NodeType = u.ct(230207883);

        public static readonly string Name = u.ct(230208119);

        public static readonly string InternalName = CommonNames.InternalName;
    }
}
