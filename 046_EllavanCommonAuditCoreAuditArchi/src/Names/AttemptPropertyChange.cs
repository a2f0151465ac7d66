/*
 * Names for an attempt-change node. Only NodeType has its own argument; Name repeats the shared
 * Name call, and the rest alias CommonNames.
 */
namespace Ellavan.Common.AuditCore.AuditArchive.Names
{
    public static class AttemptPropertyChange
    {
        public static readonly string NodeType = u.ct(230208417);

        public static readonly string Name = u.ct(230208119);

        public static readonly string InternalName = CommonNames.InternalName;

        public static readonly string OldValue = CommonNames.OldValue;

        public static readonly string NewValue = CommonNames.NewValue;
    }
}
