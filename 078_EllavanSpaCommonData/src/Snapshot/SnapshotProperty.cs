/*
 * Abstract base for data-contract-serialized snapshot properties, carrying a display name and a
 * name, and taking visitors through Accept.
 */
using System.Runtime.Serialization;

namespace Ellavan.Spa.Common.Data.Snapshot
{
	/// <summary>
	/// Lets the serializer handle both subclasses wherever the abstract type is declared.
	/// </summary>
	[KnownType(typeof(SingleProperty))]
	[KnownType(typeof(MultipleProperty))]
	[DataContract]
	public abstract class SnapshotProperty
	{
		protected SnapshotProperty(string displayName, string name)
		{
			DisplayName = displayName;
			Name = name;
		}

		[DataMember]
		public string DisplayName { get; set; }

		[DataMember]
		public string Name { get; set; }

		public abstract void Accept(IPropertyVisitor visitor);
	}
}
