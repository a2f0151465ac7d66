using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	/// <summary>
	/// Cloneable, so a result can hold its own copy of the requested principal.
	/// </summary>
	[DataContract]
	public class PrincipalInfo : System.ICloneable
	{
		/// <summary>
		/// Gets or sets the value of the Distinguished Name (DN) value.
		/// </summary>
		[DataMember]
		public string DistinguishedName
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the value of the binary form of the security identifier (SID) value.
		/// </summary>
		[DataMember]
		public byte[] BinarySid
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the SAM account name (domain\username).
		/// </summary>
		[DataMember]
		public string LogonName
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="PrincipalInfo"/> instance is security principal.
		/// </summary>
		/// <value><c>true</c> if security principal; otherwise, <c>false</c>.</value>
		[DataMember]
		public bool? IsSecurityPrincipal
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="PrincipalInfo"/> instance is group.
		/// </summary>
		/// <value><c>true</c> if this instance is group; otherwise, <c>false</c>.</value>
		[DataMember]
		public bool? IsGroup
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the type of the group.
		/// </summary>
		[DataMember]
		public GroupType GroupType
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this group is security enabled.
		/// </summary>
		/// <value><c>true</c> if this group is security enabled; otherwise, <c>false</c>.</value>
		[DataMember]
		public bool? IsGroupSecurityEnabled
		{
			get;
			set;
		}

		/// <summary>
		/// Copies every field one-for-one, then gives the copy its own SID array so changing one
		/// array never changes the other; the strings are immutable, so sharing them is harmless.
		/// </summary>
		public object Clone()
		{
			PrincipalInfo i = (PrincipalInfo)this.MemberwiseClone();

			if (this.BinarySid != null)
			{
				i.BinarySid = (byte[])this.BinarySid.Clone();
			}

			return i;
		}
	}
}
