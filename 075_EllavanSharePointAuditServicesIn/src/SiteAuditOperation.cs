/*
 * Site audit operations; SiteDeleted is zero, the default of an unset value.
 */
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContract]
    public enum SiteAuditOperation
    {
        [EnumMember]
        SiteDeleted = 0
    }
}
