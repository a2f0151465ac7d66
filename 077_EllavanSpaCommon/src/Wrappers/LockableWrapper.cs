/*
 * Holds one reference-type object and guards access to it with an ILockPolicy: reads and
 * replacement happen inside an AutoLock scope, and replacing the object first disposes the
 * previous one through Utils.DisposeManagedResourceIfNeeded.
 */
using System;

namespace Ellavan.Spa.Common.Wrappers
{
    public class LockableWrapper<T> : IDisposable where T:class
    {
        private T obj;
        private readonly ILockPolicy lockPolicy;

        public LockableWrapper(ILockPolicy lockPolicy)
        {
            if(lockPolicy == null)
                throw new ArgumentNullException("lockPolicy");
            this.lockPolicy = lockPolicy;
        }

        public T Get()
        {
            using (new AutoLock(lockPolicy))
                return obj;
        }

        public T Get(Func<T, T> getFunc)
        {
            using (new AutoLock(lockPolicy))
                return getFunc(obj);
        }

        public void Set(T value)
        {
            using (new AutoLock(lockPolicy))
            {
                // Dispose runs first so the old object is released before the new one is stored;
                // obj starts null, so the first Set disposes nothing.
                Dispose();
                obj = value;
            }
        }

        public void Dispose()
        {
            if (obj != null)
            {
                Utils.DisposeManagedResourceIfNeeded(obj, true);
                obj = default(T);
            }
        }
    }
}
