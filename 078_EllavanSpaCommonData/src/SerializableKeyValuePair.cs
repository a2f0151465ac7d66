using System.Runtime.Serialization;

namespace Ellavan.Spa.Common.Data
{
	/// <summary>
	/// A key and its value as one record of a data set; unlike KeyValuePair it is a class with
	/// settable members, so the data contract serializers can write and read it.
	/// </summary>
	[DataContract]
	public class SerializableKeyValuePair<TKey, TValue>
	{
		public SerializableKeyValuePair()
		{
		}

		public SerializableKeyValuePair(TKey key, TValue value)
		{
			Key = key;
			Value = value;
		}

		[DataMember]
		public TKey Key { get; set; }

		[DataMember]
		public TValue Value { get; set; }
	}
}
