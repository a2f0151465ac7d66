/*
 * Access zones for URLs. The concrete zones run 0 to 4, AllZones is 0xff (255) to cover them all,
 * and Undefined is -1.
 */
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContract]
    public enum UrlZone
    {
        [EnumMember]
        Default = 0,
        [EnumMember]
        Intranet = 1,
        [EnumMember]
        Internet = 2,
        [EnumMember]
        Custom = 3,
        [EnumMember]
        Extranet = 4,
        [EnumMember]
        AllZones = 0xff,
        [EnumMember]
        Undefined = -1
    }
}
