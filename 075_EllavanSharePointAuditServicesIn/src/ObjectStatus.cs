/*
 * Lifecycle states of a SharePoint object, sent through data contracts; Online is zero, so a
 * default-initialized value reads as Online.
 */
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContract]
    public enum ObjectStatus
    {
        [EnumMember]
        Online = 0,
        [EnumMember]
        Disabled = 1,
        [EnumMember]
        Offline = 2,
        [EnumMember]
        Unprovisioning = 3,
        [EnumMember]
        Provisioning = 4,
        [EnumMember]
        Upgrading = 5,
        [EnumMember]
        Patching = 6
    }
}
