/*
 * Names for a dynamic-change node: its own NodeType, the shared Name argument, and CommonNames
 * aliases for InternalName and the old and new values.
 */
namespace Ellavan.Common.AuditCore.AuditArchive.Names
{
    public static class DynamicPropertyChange
    {
        public static readonly string NodeType = u.ct(230207663);

        public static readonly string Name = u.ct(230208119);

        public static readonly string InternalName = CommonNames.InternalName;

        public static readonly string OldValue = CommonNames.OldValue;

        public static readonly string NewValue = CommonNames.NewValue;
    }
}
