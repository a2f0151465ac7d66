/*
 * Internal names for a group node. Id and Name use the same arguments as MembershipAccount's, and
 * Sid, Domain and the audit-system fields alias CommonNames.
 */
namespace Ellavan.Common.AuditCore.AuditArchive.Names
{
    internal static class Group
    {
        internal static readonly string NodeName = u.ct(230207563);

        public static readonly string NodeType = u.ct(230208146);

        public static readonly string Id = u.ct(230208126);

        public static readonly string Name = u.ct(230208119);

        public static readonly string Sid = CommonNames.Sid;

        public static readonly string Domain = CommonNames.Domain;

        public static readonly string AuditSystem = CommonNames.AuditSystem;

        public static readonly string ManagedObject = CommonNames.ManagedObject;

        public static readonly string ManagedObjectName = CommonNames.ManagedObjectName;
    }
}
