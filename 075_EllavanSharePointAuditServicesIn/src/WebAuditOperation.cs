/*
 * Audit operations on a web site, numbered from 1, so a zero value names no member.
 */
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContract]
    public enum WebAuditOperation
    {
        [EnumMember]
        WebAdding = 1,
        [EnumMember]
        WebDeleted = 2,
        [EnumMember]
        WebMoved = 3,
        [EnumMember]
        WebProvisioned = 4
    }
}
