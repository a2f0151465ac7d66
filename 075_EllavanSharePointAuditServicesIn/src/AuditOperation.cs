/*
 * Names the audit operations, grouped by the object they act on (site, web, list and item), plus
 * receiver errors.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	[DataContract]
	public enum AuditOperation
	{
        // SiteGroup
        [EnumMember]
        SiteDeleted,
        //WebGroup
        [EnumMember]
        WebAdding,
        [EnumMember]
        WebDeleted,
        [EnumMember]
        WebMoved,
        [EnumMember]
        WebProvisioned,
        //ListGroup
        [EnumMember]
        ListAdded,
        [EnumMember]
        ListDeleted,
        //ItemGroup
        [EnumMember]
        ItemAdded,
        [EnumMember]
        ItemDeleted,
        [EnumMember]
        ItemUpdated,
        [EnumMember]
        ItemFileConverted,
        [EnumMember]
        ItemFileMoved,
        [EnumMember]
        ItemCheckedIn,
        [EnumMember]
        ItemCheckedOut,
        [EnumMember]
        ItemUncheckedOut,
        [EnumMember]
        ItemAttachmentAdded,
        [EnumMember]
        ItemAttachmentDeleted,
        /// <summary>
        /// Members take implicit values from 0, so ItemDeclare is 17 and ItemUndeclare is 18.
        /// CustomEventName casts these two, so inserting or removing any earlier member shifts its
        /// values too.
        /// </summary>
        [EnumMember]
        ItemDeclare,
        [EnumMember]
        ItemUndeclare,
        /// <summary>
        /// ReceiverError is 19 and ListUpdated, declared after it, is 20; members appended at the
        /// end keep all earlier values unchanged.
        /// </summary>
        [EnumMember]
        ReceiverError,
        // The names the Spa core converts a list change to.
        [EnumMember]
        ListUpdated
	}
}
