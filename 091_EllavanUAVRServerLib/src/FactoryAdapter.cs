/*
 * Pairs a creation delegate, handed to the base adapter, with a deletion delegate that Delete
 * invokes on the given object.
 */
using System;

namespace Ellavan.UAVR.ServerLib
{
	public class FactoryAdapter<T> : CreationPolicyAdapter<T>, IFactory<T>
	{
		private readonly Action<T> _deleteMethod;

		public FactoryAdapter(Func<T> factoryMethod, Action<T> deleteMethod) : base(factoryMethod)
		{
			_deleteMethod = deleteMethod;
		}
		public void Delete(T obj)
		{
			_deleteMethod(obj);
		}
	}
}
