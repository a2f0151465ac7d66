namespace Ellavan.Common.AuditCore.AuditArchive.Names
{
    /// <summary>
    /// The two attribute names that SharedNodeBuilder writes itself and rejects from attribute
    /// builders.
    /// </summary>
    public static class ReservedNames
    {
        public static readonly string NodeTime = u.ct(230207864);

        public static readonly string SNID = u.ct(230207851);
    }
}
