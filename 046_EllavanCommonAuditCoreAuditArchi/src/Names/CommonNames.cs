/*
 * Internal pool of attribute names that the public names classes copy into their own fields, so
 * every alias resolves to one shared value.
 */
namespace Ellavan.Common.AuditCore.AuditArchive.Names
{
    internal static class CommonNames
    {
        public static readonly string InternalName = u.ct(230208333);

        public static readonly string AuditSystem = u.ct(230208368);

        public static readonly string ManagedObject = u.ct(230208358);

        public static readonly string ManagedObjectName = u.ct(230208266);

        public static readonly string AuditItemValue = u.ct(230208318);

        public static readonly string AuditItemType = u.ct(230208291);

        public static readonly string MatchedRecordsCount = u.ct(230207703);

        public static readonly string Sid = u.ct(230207741);

        public static readonly string Domain = u.ct(230208182);

        internal static readonly string IsArchiveOnly = u.ct(230207723);

        internal static readonly string IsMigration = u.ct(230207647);

        /// <summary>
        /// OldValue and NewValue are internal here, yet callers reach them through the public
        /// aliases in PropertyChange, DynamicPropertyChange and AttemptPropertyChange.
        /// </summary>
        internal static readonly string OldValue = u.ct(230207629);

        internal static readonly string NewValue = u.ct(230207676);
    }
}
