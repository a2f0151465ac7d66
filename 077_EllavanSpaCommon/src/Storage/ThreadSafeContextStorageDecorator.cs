/*
 * Serializes access to another context storage. Each Load and Save runs the target's call inside
 * an AutoLock made from the given lock policy, and that AutoLock is disposed when the call returns
 * or throws. Both dependencies are required at construction.
 */
namespace Ellavan.Spa.Common.Storage
{
    public class ThreadSafeContextStorageDecorator<C, T>: IContextStorage<C, T>
    {
        private readonly IContextStorage<C, T> target;
        private readonly ILockPolicy lockPolicy;

        public ThreadSafeContextStorageDecorator(IContextStorage<C, T> target, ILockPolicy lockPolicy)
        {
            this.target = Throw.IfNullElseReturn(target, "target");
            this.lockPolicy = Throw.IfNullElseReturn(lockPolicy, "lockPolicy");
        }

        public T Load(C context)
        {
            using (new AutoLock(lockPolicy))
            {
                return target.Load(context);
            }
        }

        public void Save(T instance, C context)
        {
            using (new AutoLock(lockPolicy))
            {
                target.Save(instance, context);
            }
        }
    }
}
