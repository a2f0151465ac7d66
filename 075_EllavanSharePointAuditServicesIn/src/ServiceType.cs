/*
 * Kinds of hosting service, serialized by member name through data contracts. Unknown is zero and
 * so the default, and the SharePoint-specific kinds follow at 4 through 6.
 */
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContract]
    public enum ServiceType
    {
        [EnumMember]
        Unknown = 0,
        [EnumMember]
        WebService = 1,
        [EnumMember]
        WindowsService = 2,
        [EnumMember] 
        IssService = 3,
        // The SharePoint services the Spa core names.
        [EnumMember]
        SharePoint5WindowsTimerService = 4,
        [EnumMember]
        WindowsSharePointServicesSearch = 5,
        [EnumMember]
        SharePointAdministration = 6
    }
}
