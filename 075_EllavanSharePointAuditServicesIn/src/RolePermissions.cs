/*
 * Permission rights as a 64-bit flags mask carried in data contracts: each right is one bit, and a
 * set of rights is their bitwise OR, for example ViewListItems 0x1 with EditListItems 0x4 gives
 * 0x5. Because the type is a DataContract enum, only members marked EnumMember serialize, so a new
 * right needs both a bit of its own and that attribute. EmptyMask means no rights at all.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContract]
    [Flags]
    public enum RolePermissions : ulong
    {
        [EnumMember]
        EmptyMask = 0,
        [EnumMember]
        ViewListItems = 0x0000000000000001,
        [EnumMember]
        AddListItems = 0x0000000000000002,
        [EnumMember]
        EditListItems = 0x0000000000000004,
        [EnumMember]
        DeleteListItems = 0x0000000000000008,
        [EnumMember]
        ApproveItems = 0x0000000000000010,
        [EnumMember]
        OpenItems = 0x0000000000000020,
        [EnumMember]
        ViewVersions = 0x0000000000000040,
        [EnumMember]
        DeleteVersions = 0x0000000000000080,
        [EnumMember]
        CancelCheckout = 0x0000000000000100,
        [EnumMember]
        ManagePersonalViews = 0x0000000000000200,
        [EnumMember]
        ManageLists = 0x0000000000000800,
        [EnumMember]
        ViewFormPages = 0x0000000000001000,
        [EnumMember]
        Open = 0x0000000000010000,
        [EnumMember]
        ViewPages = 0x0000000000020000,
        /// <summary>
        /// Declared out of numeric order: its bit 0x2000 sits between ViewFormPages 0x1000 and Open
        /// 0x10000, and only the value, not the position, matters.
        /// </summary>
        [EnumMember]
        AnonymousSearchAccessList = 0x0000000000002000,
        [EnumMember]
        AddAndCustomizePages = 0x0000000000040000,
        [EnumMember]
        ApplyThemeAndBorder = 0x0000000000080000,
        [EnumMember]
        ApplyStyleSheets = 0x0000000000100000,
        [EnumMember]
        ViewUsageData = 0x0000000000200000,
        [EnumMember]
        CreateSSCSite = 0x0000000000400000,
        [EnumMember]
        ManageSubwebs = 0x0000000000800000,
        [EnumMember]
        CreateGroups = 0x0000000001000000,
        [EnumMember]
        ManagePermissions = 0x0000000002000000,
        [EnumMember]
        BrowseDirectories = 0x0000000004000000,
        [EnumMember]
        BrowseUserInfo = 0x0000000008000000,
        [EnumMember]
        AddDelPrivateWebParts = 0x0000000010000000,
        [EnumMember]
        UpdatePersonalWebParts = 0x0000000020000000,
        [EnumMember]
        ManageWeb = 0x0000000040000000,
        [EnumMember]
        AnonymousSearchAccessWebLists = 0x0000000080000000,
        [EnumMember]
        UseClientIntegration = 0x0000001000000000,
        [EnumMember]
        UseRemoteAPIs = 0x0000002000000000,
        [EnumMember]
        ManageAlerts = 0x0000004000000000,
        [EnumMember]
        CreateAlerts = 0x0000008000000000,
        [EnumMember]
        EditMyUserInfo = 0x0000010000000000,
        /// <summary>
        /// Uses bit 62, far above the other single rights, whose highest is EditMyUserInfo at bit
        /// 40.
        /// </summary>
        [EnumMember]
        EnumeratePermissions = 0x4000000000000000,
        /// <summary>
        /// Sets every bit from 0 through 62 and leaves the top bit 63 clear, so it includes every
        /// right above and tests true against any of them.
        /// </summary>
        [EnumMember]
        FullMask = 0x7fffffffffffffff,
    }
}
