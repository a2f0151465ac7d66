namespace Ellavan.Common.AuditCore.AuditArchive.Names
{
    /// <summary>
    /// AddedValues and RemovedValues get names of their own instead of the CommonNames old and new
    /// aliases.
    /// </summary>
    public static class PropertyMultipleChange
    {
        public static readonly string NodeType = u.ct(230207956);

        public static readonly string Name = u.ct(230208119);

        public static readonly string InternalName = CommonNames.InternalName;

        public static readonly string AddedValues = u.ct(230207985);

        public static readonly string RemovedValues = u.ct(230207975);
    }
}
