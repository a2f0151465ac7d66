using System;
using System.Runtime.Serialization;

namespace Ellavan.Spa.Common.Data.Snapshot
{
	/// <summary>
	/// Snapshot property with one value.
	/// </summary>
	[DataContract]
	public class SingleProperty : SnapshotProperty
	{
		public SingleProperty(string displayName, string name, string value)
			: base(displayName, name)
		{
			Value = value;
		}

		[DataMember]
		public string Value { get; set; }

		public override void Accept(IPropertyVisitor visitor)
		{
			if (visitor == null)
				throw new ArgumentNullException("visitor");
			visitor.Visit(this);
		}
	}
}
