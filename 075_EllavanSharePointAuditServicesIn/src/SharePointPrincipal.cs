/*
 * Serializable principal identified by a string Id; it can be copied from another principal and
 * projected to its Id through a single shared delegate.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	/// <summary>
	/// Principals go on the wire under the contract name Principal, and the KnownType entries let
	/// SharePointUser and SharePointGroup instances stand where a SharePointPrincipal is declared.
	/// </summary>
	[DataContract(Name="Principal")]
	[KnownType(typeof(SharePointUser))]
	[KnownType(typeof(SharePointGroup))]
	public class SharePointPrincipal : CustomComparer<SharePointPrincipalComparerById>
	{
		private static readonly Func<SharePointPrincipal, String> idSelector = (i) => i.Id;

		public SharePointPrincipal(String id)
		{
			this.Id = id;
		}

		/// <summary>
		/// Copies only Id and LoginName, so any members a subclass adds are left at their defaults.
		/// </summary>
		public SharePointPrincipal(SharePointPrincipal other)
		{
			if (other == null)
				throw new ArgumentNullException("other");

			this.Id = other.Id;
			this.LoginName = other.LoginName;
		}

		/// <summary>
		/// Gets or sets the unique id of object.
		/// </summary>
		[DataMember(IsRequired=true)]
		public String Id
		{
			get;
			set;
		}

		[DataMember]
		public String LoginName
		{
			get;
			set;
		}

		/// <summary>
		/// Returns the same static delegate on every call.
		/// </summary>
		public static Func<SharePointPrincipal, String> IdSelector
		{
			get { return idSelector; }
		}
	}
}
