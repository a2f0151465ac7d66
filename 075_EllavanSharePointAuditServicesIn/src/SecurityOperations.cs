using System;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    /// <summary>
    /// Bit n maps to SecurityEventType 30+n, e.g. SecRoleBindUpdate 38 is 1&lt;&lt;8 = 0x100.
    /// </summary>
    [Flags]
    [DataContract]
    public enum SecurityOperations : ulong
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        SecGroupCreate = 0x1,
        [EnumMember]
        SecGroupDelete = 0x2,
        [EnumMember]
        SecGroupMemberAdd = 0x4,
        [EnumMember]
        SecGroupMemberDel = 0x8,
        [EnumMember]
        SecRoleDefCreate = 0x10,
        [EnumMember]
        SecRoleDefDelete = 0x20,
        [EnumMember]
        SecRoleDefModify = 0x40,
        [EnumMember]
        SecRoleDefBreakInherit = 0x80,
        [EnumMember]
        SecRoleBindUpdate = 0x100,
        [EnumMember]
        SecRoleBindInherit = 0x200,
        [EnumMember]
        SecRoleBindBreakInherit = 0x400,
        /// <summary>
        /// All is the OR of the eleven flags, 0x1 through 0x400; extend it when adding a flag.
        /// </summary>
        [EnumMember]
        All = 0x7ff,
        /// <summary>
        /// The Spa core's PermissionsOnly (the role flags, 0x10 through 0x400), so the two enums keep
        /// mapping number for number.
        /// </summary>
        [EnumMember]
        PermissionsOnly = 0x7f0,
    }
}
