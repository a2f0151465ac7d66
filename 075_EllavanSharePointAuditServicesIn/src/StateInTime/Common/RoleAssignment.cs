/*
 * Links a level id to a principal id in state-in-time data.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common
{
	[DataContract]
	public class RoleAssignment
	{
		/// <summary>
		/// Both ints are required, so a payload missing either one fails deserialization instead of
		/// defaulting to 0.
		/// </summary>
		[DataMember(IsRequired = true)]
		public int LevelId { get; set; }
		[DataMember(IsRequired = true)]
		public int PrincipalId { get; set; }
	}
}
