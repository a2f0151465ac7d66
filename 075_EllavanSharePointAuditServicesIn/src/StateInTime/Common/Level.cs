/*
 * Describes a permission level as a data contract: an integer id, the WebSiteKey it comes from,
 * its name and its RolePermissions mask.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common
{
	[DataContract]
	public class Level
	{
		/// <summary>
		/// Every member is IsRequired, so deserializing a Level whose payload lacks any of the four
		/// throws a SerializationException.
		/// </summary>
		[DataMember(IsRequired = true)]
		public int Id { get; set; }
		[DataMember(IsRequired = true)]
		public WebSiteKey SourceId { get; set; }
		[DataMember(IsRequired = true)]
		public string Name { get; set; }
		[DataMember(IsRequired = true)]
		public RolePermissions Mask { get; set; }
	}
}
