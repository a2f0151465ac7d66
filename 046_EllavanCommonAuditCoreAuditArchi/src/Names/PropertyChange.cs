/*
 * Names for a plain property-change node; apart from NodeType, its fields match
 * AttemptPropertyChange and DynamicPropertyChange.
 */
namespace Ellavan.Common.AuditCore.AuditArchive.Names
{
    public static class PropertyChange
    {
        public static readonly string NodeType = u.ct(230207505);

        public static readonly string Name = u.ct(230208119);

        public static readonly string InternalName = CommonNames.InternalName;

        public static readonly string OldValue = CommonNames.OldValue;

        public static readonly string NewValue = CommonNames.NewValue;
    }
}
