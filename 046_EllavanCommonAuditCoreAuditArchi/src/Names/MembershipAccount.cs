/*
 * Internal names for a membership-account node. Like ActivityRecord, it aliases the reserved SNID
 * and NodeTime names, and it shares Sid and the audit-system names with Group.
 */
namespace Ellavan.Common.AuditCore.AuditArchive.Names
{
    internal static class MembershipAccount
    {
        public static readonly string NodeType = u.ct(230207611);

        public static readonly string SNID = ReservedNames.SNID;

        public static readonly string Id = u.ct(230208126);

        public static readonly string Name = u.ct(230208119);

        public static readonly string Sid = CommonNames.Sid;

        /// <summary>
        /// TimeChanged is a name of its own, kept apart from the reserved NodeTime alias.
        /// </summary>
        public static readonly string TimeChanged = u.ct(230207587);

        public static readonly string NodeTime = ReservedNames.NodeTime;

        public static readonly string Groups = u.ct(230208133);

        public static readonly string AuditSystem = CommonNames.AuditSystem;

        public static readonly string ManagedObject = CommonNames.ManagedObject;

        public static readonly string ManagedObjectName = CommonNames.ManagedObjectName;
    }
}
