/*
 * Lists the kinds of item an audit event can concern, and is serialized by member name.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	[DataContract]
	public enum AuditEventItemType
	{
		[EnumMember]
		Unknown,
		[EnumMember]
		Document,
		/// <summary>
		/// ListItem is pinned to 3, so no member has value 2, and List, Folder, Web and Site follow
		/// as 4, 5, 6 and 7.
		/// </summary>
		[EnumMember]
		ListItem = 3,
		[EnumMember]
		List,
		[EnumMember]
		Folder,
		[EnumMember]
		Web,
        [EnumMember]
        Site
	}
}
