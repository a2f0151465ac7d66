using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	/// <summary>
	/// Represents a result of partial group members search operation.
	/// </summary>
	[DataContract]
	public class MemberSearchResult
	{
		/// <summary>
		/// Intializes a new instance of <see cref="MemberSearchResult"/> class with empty members collection and null continuation mark.
		/// </summary>
		public MemberSearchResult()
		{
			// The parameterless form leaves RequestedPrincipal and ContinuationMark null.
			this.Members = new Collection<PrincipalInfo>();
		}

		/// <summary>
		/// Initializes a new instance of <see cref="MemberSearchResult" /> class with the specified collection of members
		/// and serialized continuation mark.
		/// </summary>
		/// <param name="pi"><see cref="PrincipalInfo"/> object which represents resolved Active Directory group.</param>
		/// <param name="members">The collection of users or subgroup resolved Active Directory group.</param>
		/// <param name="serializedContinuationMark">Serialized continuation mark to use in subsequent requests.</param>
		public MemberSearchResult(PrincipalInfo pi, ICollection<PrincipalInfo> members, byte[] serializedContinuationMark)
		{
			// The principal is cloned, so later changes to the caller's object do not show up in
			// the result; a null pi throws a NullReferenceException here.
			this.RequestedPrincipal = (PrincipalInfo)pi.Clone();
			// The members collection is kept by reference, not copied.
			this.Members = members;
			// Send this mark in the next MemberSearchRequest to continue the search.
			this.ContinuationMark = serializedContinuationMark;
		}

		/// <summary>
		/// Gets the <see cref="PrincipalInfo"/> object which represents resolved Active Directory group.
		/// </summary>
		[DataMember]
		public PrincipalInfo RequestedPrincipal
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the collection of users or subgroups of the resolved Active Directory group.
		/// </summary>
		[DataMember]
		public ICollection<PrincipalInfo> Members
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets a serialized continuation mark.
		/// </summary>
		[DataMember]
		public byte[] ContinuationMark
		{
			get;
			private set;
		}
	}

}
