/*
 * Binds a context lock policy to one fixed context, so it can be passed where a parameterless
 * ILockPolicy is expected, such as InstanceContextLock.
 */
namespace Ellavan.Spa.Common
{
	public class MonitorResourceContextLockAdapter<T> : ILockPolicy
	{
		private readonly IContextLockPolicy<T> instance;
		private readonly T context;

		public MonitorResourceContextLockAdapter(IContextLockPolicy<T> instance, T context)
		{
			this.instance = Throw.IfNullElseReturn(instance, "instance");
			this.context = Throw.IfNullElseReturn(context, "context");
		}

		public void Lock()
		{
			instance.Lock(context);
		}

		public void Unlock()
		{
			instance.Unlock(context);
		}
	}
}
