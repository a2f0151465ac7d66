/*
 * Adapts one existing enumerator to IEnumerable; every GetEnumerator call, generic or not, returns
 * that same instance rather than a new one.
 */
using System.Collections;
using System.Collections.Generic;


internal sealed class EnumerableWrapper<T> : IEnumerable<T>
{
	private IEnumerator<T> enumerator;

	public EnumerableWrapper(IEnumerator<T> enumerator)
	{
		this.enumerator = enumerator;
	}

	public IEnumerator<T> GetEnumerator()
	{
		return this.enumerator;
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return (IEnumerator)this.GetEnumerator();
	}
}
