/*
 * Kinds of list entry sent in data contracts, numbered from 1, so zero names no member.
 */
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContract]
    public enum ListItemType
    {
        [EnumMember]
        Item = 1,
        [EnumMember]
        Document = 2,
        [EnumMember]
        Folder = 3
    }
}
