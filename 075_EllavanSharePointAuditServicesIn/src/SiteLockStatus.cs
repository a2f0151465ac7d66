/*
 * Lock states of a site. The numbers differ from LockStatus in StateInTime.Common (ReadOnly is 1
 * here, 2 there), so converting between the two must go by name, not by cast.
 */
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContract]
    public enum SiteLockStatus
    {
        [EnumMember]
        Unknown = 0,
        [EnumMember]
        ReadOnly = 1,
        [EnumMember]
        AddContentPrevented = 2,
        [EnumMember]
        NoLocked = 3,
        [EnumMember]
        LockedForDeletion = 4,
        [EnumMember]
        NoAccess = 5
    }
}
