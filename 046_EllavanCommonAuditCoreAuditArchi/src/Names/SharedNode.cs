namespace Ellavan.Common.AuditCore.AuditArchive.Names
{
    /// <summary>
    /// The node type and reserved attributes that SharedNodeBuilder stamps on every shared node it
    /// returns.
    /// </summary>
    public static class SharedNode
    {
        public static readonly string NodeType = u.ct(230207846);

        public static readonly string SNID = ReservedNames.SNID;

        public static readonly string NodeTime = ReservedNames.NodeTime;
    }
}
