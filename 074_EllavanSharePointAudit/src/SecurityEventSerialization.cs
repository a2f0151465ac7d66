/*
 * Data classes that XmlSerializer fills from the XML event data of SharePoint security audit
 * entries, one per event type the factory handles. None of them sets a root name, so each expects
 * a root element named after the class, which the factory's wrapping template supplies. XmlElement
 * attributes map the lower-case child elements onto properties. Absent elements leave strings null
 * and numbers zero.
 */
using System;
using System.Xml.Serialization;


namespace Ellavan.SharePoint.Audit
{
	#region SecGroupCreateData
	
	[Serializable]
	public class SecGroupCreateData
	{
		/// <summary>
		/// The group title, which the factory stores as the new group's LoginName.
		/// </summary>
		[XmlElement(ElementName = "title")]
		public string Title { get; set; }
		[XmlElement(ElementName = "groupid")]
		public string GroupId { get; set; }
		[XmlElement(ElementName = "userid")]
		public string UserId { get; set; }
	}
	
	#endregion


	#region SecGroupDeleteData
	
	[Serializable]
	public class SecGroupDeleteData
	{
		[XmlElement(ElementName = "groupid")]
		public string GroupId { get; set; }
	}
	
	#endregion

	#region SecGroupMemberAddData
	
	[Serializable]
	public class SecGroupMemberAddData
	{
		[XmlElement(ElementName = "groupid")]
		public string GroupId { get; set; }
		[XmlElement(ElementName = "userid")]
		public string UserId { get; set; }
		[XmlElement(ElementName = "username")]
		public string UserName { get; set; }
	}
	
	#endregion


	#region SecGroupMemberDeleteData
	
	[Serializable]
	public class SecGroupMemberDeleteData
	{
		[XmlElement(ElementName = "groupid")]
		public string GroupId { get; set; }
		/// <summary>
		/// Member delete data reads the user from an element named user rather than userid, unlike
		/// the add data.
		/// </summary>
		[XmlElement(ElementName = "user")]
		public string UserId { get; set; }
	}
	
	#endregion

    #region SecRoleBindBreakInherit

    [Serializable]
    public class SecRoleBindBreakInherit
    {
        /// <summary>
        /// The URL the factory records as InheritUrl on the resulting event.
        /// </summary>
        [XmlElement(ElementName = "url")]
        public string Url { get; set; }
        [XmlElement(ElementName = "scope")]
        public string Scope { get; set; }
    }

    #endregion

    #region SecRoleBindInherit

    [Serializable]
    public class SecRoleBindInherit
    {
        [XmlElement(ElementName = "url")]
        public string Url { get; set; }
        [XmlElement(ElementName = "scope")]
        public string Scope { get; set; }
    }

    #endregion

    #region SecRoleBindUpdateData

    [Serializable]
	public class SecRoleBindUpdateData
	{
		/// <summary>
		/// Read as long here and narrowed to int when the factory looks up the role.
		/// </summary>
		[XmlElement(ElementName = "roleid")]
		public long RoleId { get; set; }
		/// <summary>
		/// Both spellings are kept because element names are case-sensitive. The factory checks
		/// Principalid first and falls back to PrincipalId only for the user-removed operation.
		/// </summary>
		[XmlElement(ElementName = "principalid")]
		public string Principalid { get; set; }
		[XmlElement(ElementName = "principalId")]
		public string PrincipalId { get; set; }
		[XmlElement(ElementName = "scope")]
		public string Scope { get; set; }
		[XmlElement(ElementName = "operation")]
		public string Operation { get; set; }
	}
	
	#endregion


	#region SecRoleDefData
	
	/// <summary>
	/// Abstract base for role create and modify data, so that one generic factory method can read
	/// both.
	/// </summary>
	[Serializable]
	public abstract class SecRoleDefData
	{
		[XmlElement(ElementName = "name")]
		public string Name { get; set; }
		[XmlElement(ElementName = "id")]
		public int Id { get; set; }
		/// <summary>
		/// The raw permission state, passed unchanged to AuditLogHelper.GetRolePermissions.
		/// </summary>
		[XmlElement(ElementName = "perm")]
		public ulong PermissionsState { get; set; }
	}
	
	#endregion


	#region SecRoleDefCreateData
	
	[Serializable]
	public class SecRoleDefCreateData : SecRoleDefData
	{ }
	
	#endregion


	#region SecRoleDefModifyData
	
	[Serializable]
	public class SecRoleDefModifyData : SecRoleDefData
	{ }
	
	#endregion


	#region SecRoleDefDeleteData
	
	[Serializable]
	public class SecRoleDefDeleteData
	{
		/// <summary>
		/// Role delete data carries only the id, so the deleted role gets no name.
		/// </summary>
		[XmlElement(ElementName = "id")]
		public int Id { get; set; }
	}
	
	#endregion

}
