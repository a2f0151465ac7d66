/*
 * Defers creating a value until the first Get and then returns the same value on every call. The
 * factory runs inside the lock policy's scope with a second check of init. Because init is
 * volatile and is set only after value is stored, a caller that sees it true also sees the value.
 */
#region Usings

using System;

#endregion

namespace Ellavan.Spa.Common.Wrappers
{
    public class LazyWrapper<T>
    {
        #region Fields

        private readonly Func<T> factory;
        private T value;
        private volatile bool init;
        private readonly ILockPolicy lockPolicy;

        #endregion

        #region Constructors

        public LazyWrapper(Func<T> factory) : this(factory, new NoLockPolicy())
        {
        }


        public LazyWrapper(Func<T> factory, ILockPolicy lockPolicy)
        {
            if (factory == null)
            {
                throw new ArgumentNullException("factory");
            }

            if (lockPolicy == null)
            {
                throw new ArgumentNullException("lockPolicy");
            }

            this.factory = factory;
            this.lockPolicy = lockPolicy;
        }

        #endregion

        #region Interface

        public T Get()
        {
            if (!this.init)
            {
                using (new AutoLock(this.lockPolicy))
                {
                    if (!this.init)
                    {
                        // If the factory throws, init stays false and the next Get calls the
                        // factory again.
                        value = factory();
                        init = true;
                    }
                }
            }

            return value;
        }


        public bool IsValueCreated
        {
            get
            {
                return this.init;
            }
        }

        #endregion
    }
}
