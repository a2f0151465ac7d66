using System.Collections;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	/// <summary>
	/// Takes Equals and GetHashCode from the comparer type, so a derived object compares the way
	/// its comparer says wherever it is kept (hash sets, dictionaries); an object of another kind
	/// is never equal. It carries no data of its own on the wire.
	/// </summary>
	[DataContract]
	public abstract class CustomComparer<TComparer>
		where TComparer : IEqualityComparer, new()
	{
		private static readonly TComparer comparer = new TComparer();

		public override bool Equals(object obj)
		{
			return obj is CustomComparer<TComparer> && comparer.Equals(this, obj);
		}

		public override int GetHashCode()
		{
			return comparer.GetHashCode(this);
		}
	}
}
