/*
 * Abstract serializable base for a named change. The KnownType attributes let the data contract
 * serializer accept SingleChangeDetail or MultiChangeDetail wherever a ChangeDetail is declared.
 * Accept lets a visitor act on the concrete kind.
 */
using System.Runtime.Serialization;
using Ellavan.Spa.Common.Data.Snapshot;

namespace Ellavan.Spa.Common.Data
{
	[DataContract]
	[KnownType(typeof(SingleChangeDetail))]
	[KnownType(typeof(MultiChangeDetail))]
	public abstract class ChangeDetail
	{
		private string m_DisplayName;
		private string m_Name;

		public abstract void Accept(IChangeDetailVisitor visitor);

		protected ChangeDetail(string displayName, string name)
		{
			DisplayName = displayName;
			Name        = name;
		}

		[DataMember]
		public string DisplayName
		{
			get { return m_DisplayName; }
			set { m_DisplayName = value; }
		}

		[DataMember]
		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}
	}
}
