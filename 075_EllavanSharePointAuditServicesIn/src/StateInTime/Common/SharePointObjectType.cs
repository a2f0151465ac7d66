/*
 * Levels of the SharePoint hierarchy numbered from Farm at 0 down to list content. A list item
 * splits into plain item, file and folder at 5, 6 and 7, giving eight kinds.
 */
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common
{
    [DataContract]
    public enum SharePointObjectType
    {
        [EnumMember]
        Farm = 0,
        [EnumMember]
        WebApplication = 1,
        [EnumMember]
        SiteCollection = 2,
        [EnumMember]
        Web = 3,
        [EnumMember]
        List = 4,
        [EnumMember]
        ListItem = 5,
        [EnumMember]
        ListItemFile = 6,
        [EnumMember]
        ListItemFolder = 7
    }
}
