using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	/// <summary>
	/// Represents an object that can be used to request members of particular Active Directory group.
	/// </summary>
	[DataContract]
	public class MemberSearchRequest
	{
		/// <summary>
		/// Intializes a new instance of <see cref="MemberSearchRequest"/> class.
		/// </summary>
		public MemberSearchRequest()
		{
		}

		/// <summary>
		/// Intializes a new instance of <see cref="MemberSearchRequest"/> class with the specified parameters.
		/// </summary>
		/// <param name="pi"><see cref="PrincipalInfo"/> object which represents resolved Active Directory group, whose members are requested.</param>
		/// <param name="pageSize">The maximum size of the resulting collection of members.</param>
		/// <param name="conMark">Serialized continuation mark.</param>
		public MemberSearchRequest(PrincipalInfo pi, int pageSize, byte[] conMark)
		{
			// The principal is stored as passed, with no copy and no null check.
			this.Principal = pi;
			this.PageSize = pageSize;
			// Null means no earlier page; pass back the mark from the last MemberSearchResult to
			// fetch the next page.
			this.ContinuationMark = conMark;
		}

		/// <summary>
		/// Gets the <see cref="PrincipalInfo"/> object which represents resolved Active Directory group.
		/// </summary>
		[DataMember]
		public PrincipalInfo Principal
		{
			get;
			// Settable only here or by deserialization, so the group cannot change after the
			// request is built.
			private set;
		}

		/// <summary>
		/// Gets the maximum size of the resulting collection of members.
		/// </summary>
		[DataMember]
		public int PageSize
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the serialized continuation mark.
		/// </summary>
		[DataMember]
		public byte[] ContinuationMark
		{
			get;
			set;
		}

	}
}
