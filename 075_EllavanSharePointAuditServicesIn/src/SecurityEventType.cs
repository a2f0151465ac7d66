/*
 * Kinds of security audit event carried in data contracts. The eleven codes 30 through 40 line up
 * in order with the SecurityOperations flag bits: code n matches bit 1 << (n − 30), so
 * SecGroupCreate 30 matches 0x1 and SecRoleBindBreakInherit 40 matches 0x400.
 */
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContract]
    public enum SecurityEventType
    {
        [EnumMember]
        SecGroupCreate = 30,
        [EnumMember]
        SecGroupDelete = 31,
        [EnumMember]
        SecGroupMemberAdd = 32,
        [EnumMember]
        SecGroupMemberDel = 33,
        [EnumMember]
        SecRoleDefCreate = 34,
        [EnumMember]
        SecRoleDefDelete = 35,
        [EnumMember]
        SecRoleDefModify = 36,
        [EnumMember]
        SecRoleDefBreakInherit = 37,
        [EnumMember]
        SecRoleBindUpdate = 38,
        [EnumMember]
        SecRoleBindInherit = 39,
        [EnumMember]
        SecRoleBindBreakInherit = 40,

        /// <summary>
        /// Custom at 100 starts a second numbering, apart from the 30 to 40 codes; the event kinds
        /// after it run from 101 to 111.
        /// </summary>
        [EnumMember]
        Custom = 100,
        // The security event kinds the Spa core asks the agent for.
        [EnumMember]
        Add = 101,
        [EnumMember]
        Edit = 102,
        [EnumMember]
        PermissionsEdit = 103,
        [EnumMember]
        Remove = 104,
        [EnumMember]
        RoleBindingEdit = 105,
        [EnumMember]
        RoleDefinitionEdit = 106,
        [EnumMember]
        SecurityGroupEdit = 107,
        [EnumMember]
        SiteCollectionAdminEdit = 108,
        [EnumMember]
        UserAdded = 109,
        [EnumMember]
        UserDeleted = 110,
        [EnumMember]
        UserManagementSettingsEdit = 111
    }
}
