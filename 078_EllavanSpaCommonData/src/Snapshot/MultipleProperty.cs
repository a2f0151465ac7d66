using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Ellavan.Spa.Common.Data.Snapshot
{
	/// <summary>
	/// Snapshot property with several values; the list starts empty.
	/// </summary>
	[DataContract]
	public class MultipleProperty : SnapshotProperty
	{
		public MultipleProperty(string displayName, string name)
			: base(displayName, name)
		{
			InitializeValuesCollection();
		}

		[DataMember]
		public Collection<string> Values { get; private set; }

		public override void Accept(IPropertyVisitor visitor)
		{
			if (visitor == null)
				throw new ArgumentNullException("visitor");
			visitor.Visit(this);
		}

		private void InitializeValuesCollection()
		{
			Values = new Collection<string>();
		}

		/// <summary>
		/// Deserialization bypasses the constructor, so a payload without Values gets an empty list.
		/// </summary>
		[OnDeserialized]
		private void OnDeserialized(StreamingContext x)
		{
			if (Values == null)
				InitializeValuesCollection();
		}
	}
}
