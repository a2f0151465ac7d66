/*
 * Attribute and node-type name strings for an activity record, with nested Account, Details and
 * NetworkInfo groups. Fields shared with other node kinds are copied from CommonNames or
 * ReservedNames during static initialization, so each alias holds the same string as its source.
 * The other fields are filled by u.ct calls with numeric arguments.
 */
using System;

namespace Ellavan.Common.AuditCore.AuditArchive.Names
{
    public static class ActivityRecord
    {
        public static readonly string NodeType = u.ct(230208213);

        /// <summary>
        /// Aliases ReservedNames.SNID, the same name that SharedNodeBuilder reserves and writes on
        /// every shared node.
        /// </summary>
        public static readonly string SNID = ReservedNames.SNID;

        public static readonly string CorrelationId = u.ct(230208459);

        public static readonly string Action = u.ct(230208511);

        public static readonly string ObjectPath = u.ct(230208488);

        public static readonly string ObjectType = u.ct(230208409);

        public static readonly string Where = u.ct(230208398);

        public static readonly string Time = u.ct(230208442);

        public static readonly string NodeTime = ReservedNames.NodeTime;

        public static readonly string AuditSystem = CommonNames.AuditSystem;

        public static readonly string ManagedObject = CommonNames.ManagedObject;

        public static readonly string ManagedObjectName = CommonNames.ManagedObjectName;

        public static readonly string AuditItemValue = CommonNames.AuditItemValue;

        public static readonly string AuditItemType = CommonNames.AuditItemType;

        public static readonly string MatchedRecordsCount = CommonNames.MatchedRecordsCount;

        /// <summary>
        /// Internal, unlike the other record-level names, so only this assembly can read it.
        /// </summary>
        internal static readonly string ProductId = u.ct(230208433);

        /// <summary>
        /// Id and Name here use the same call arguments as the Id and Name fields of Group and
        /// MembershipAccount.
        /// </summary>
        public static class Account
        {
            internal static readonly string NodeName = u.ct(230208072);

            public static readonly string NodeType = u.ct(230208254);

            public static readonly string Id = u.ct(230208126);

            public static readonly string Name = u.ct(230208119);
        }

        /// <summary>
        /// Holds only a node name, with no node type or attribute names.
        /// </summary>
        public static class Details
        {
            internal static readonly string NodeName = u.ct(230208098);
        }

        public static class NetworkInfo
        {
            internal static readonly string NodeName = u.ct(230208028);

            public static readonly string NodeType = u.ct(230208006);

            public static readonly string Workstation = u.ct(230208052);

            public static readonly string MacAddress = u.ct(230208474);
        }
    }
}
