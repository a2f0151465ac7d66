/*
 * Compares instances of T by identity only, ignoring any overridden Equals and GetHashCode;
 * Default hides the base property to return this comparer.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;


namespace Ellavan.Spa.Common
{
	public class ObjectReferenceEqualityComparer<T> : EqualityComparer<T>
		where T : class
	{
		private static readonly IEqualityComparer<T> defaultComparer = new ObjectReferenceEqualityComparer<T>();

		public static new IEqualityComparer<T> Default
		{
			get
			{
				return defaultComparer;
			}
		}

		public override bool Equals(T x, T y)
		{
			return ReferenceEquals(x, y);
		}

		public override int GetHashCode(T obj)
		{
			return RuntimeHelpers.GetHashCode(obj);
		}
	}

}
