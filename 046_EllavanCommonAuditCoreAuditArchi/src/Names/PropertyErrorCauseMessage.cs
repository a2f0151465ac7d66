/*
 * Node type and the single ErrorId attribute name for an error-cause node.
 */
namespace Ellavan.Common.AuditCore.AuditArchive.Names
{
    public static class PropertyErrorCauseMessage
    {
        public static readonly string NodeType = u.ct(230207546);

        public static readonly string ErrorId = u.ct(230207962);
    }
}
