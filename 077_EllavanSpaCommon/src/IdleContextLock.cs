/*
 * A context lock policy whose Lock and Unlock do nothing.
 */
namespace Ellavan.Spa.Common
{
	public class IdleContextLock<T> : IContextLockPolicy<T>
	{
		public void Lock(T context)
		{
		}

		public void Unlock(T context)
		{
		}
	}
}
