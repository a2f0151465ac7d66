/*
 * Classifies a group as server-local or as one of three domain scopes, with Unknown as the zero
 * default.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    /// <summary>
    /// Describes type of group
    /// </summary>
	[DataContract]
	public enum GroupType
	{
        /// <summary>
        /// Unknown is 0, the value an unset GroupType field holds.
        /// </summary>
        [EnumMember]
		Unknown,
        [EnumMember]
		ServerLocal,
        [EnumMember]
		DomainLocal,
        [EnumMember]
		Global,
        [EnumMember]
		Universal
	}
}
