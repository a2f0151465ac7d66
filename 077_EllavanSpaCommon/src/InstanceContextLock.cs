/*
 * Ignores the context and forwards Lock and Unlock to one shared ILockPolicy, so all contexts
 * contend together.
 */
namespace Ellavan.Spa.Common
{
	public class InstanceContextLock<T> : IContextLockPolicy<T>
	{
		private readonly ILockPolicy instance;

		public InstanceContextLock(ILockPolicy instance)
		{
			this.instance = Throw.IfNullElseReturn(instance, "instance");
		}

		public void Lock(T context)
		{
			instance.Lock();
		}

		public void Unlock(T context)
		{
			instance.Unlock();
		}
	}
}
