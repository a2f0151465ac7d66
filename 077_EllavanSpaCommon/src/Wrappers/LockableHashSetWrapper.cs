/*
 * Guards a private HashSet with an ILockPolicy so that each operation runs inside one AutoLock
 * scope through the two ExecuteWithLock helpers. Get returns the result of ConvertToHashSet on the
 * private set, taken inside the lock. Set keeps the private instance and replaces its contents.
 */
#region Usings

using System;
using System.Collections.Generic;

#endregion

namespace Ellavan.Spa.Common.Wrappers
{
    public class LockableHashSetWrapper<T>
    {
        #region Fields

        private readonly HashSet<T> source;
        private readonly ILockPolicy lockPolicy;

        #endregion

        #region Constructors

        public LockableHashSetWrapper() : this(new MonitorResourceLock())
        {
        }


        public LockableHashSetWrapper(ILockPolicy lockPolicy)
        {
            this.lockPolicy = Throw.IfNullElseReturn(lockPolicy, "lockPolicy");

            this.source = new HashSet<T>();
        }

        #endregion

        #region Interface

        public bool Add(T instance)
        {
            return this.ExecuteWithLock(() => this.source.Add(instance));
        }


        public bool Remove(T instance)
        {
            return this.ExecuteWithLock(() => this.source.Remove(instance));
        }


        public bool Contains(T instance)
        {
            return this.ExecuteWithLock(() => this.source.Contains(instance));
        }


        public void Clear(T instance)
        {
            this.ExecuteWithLock(() => this.source.Clear());
        }


        public HashSet<T> Get()
        {
            return this.ExecuteWithLock(() => this.source.ConvertToHashSet());
        }


        public void Set(HashSet<T> instances)
        {
            this.ExecuteWithLock(() =>
            {
                // Clearing and refilling happen in one lock scope, so no other caller of this
                // wrapper sees the set empty or half-filled between the two steps.
                this.source.Clear();
                this.source.AddRange(instances.ConvertToHashSet());
            });
        }

        #endregion

        #region Implemetation

        /// <summary>
        /// Both overloads exist so that bool-returning operations and void ones such as Clear share
        /// the same lock handling.
        /// </summary>
        private TResult ExecuteWithLock<TResult>(Func<TResult> action)
        {
            using (new AutoLock(this.lockPolicy))
            {
                return action();
            }
        }

        private void ExecuteWithLock(Action action)
        {
            using (new AutoLock(this.lockPolicy))
            {
                action();
            }
        }

        #endregion
    }
}
