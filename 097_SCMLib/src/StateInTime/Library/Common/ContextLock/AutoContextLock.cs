/*
 * Ties a context lock to object lifetime: the constructor locks and Dispose unlocks, so a using
 * block pairs each Lock with one Unlock even if the block throws.
 */
using System;

namespace SCMLib.StateInTime.Library.Common.ContextLock
{
    public class AutoContextLock<T> : IDisposable
    {
        private readonly T context;
        private readonly IContextLock<T> contextLock;

        public AutoContextLock(T context, IContextLock<T> contextLock)
        {
            if (contextLock == null)
                throw new ArgumentNullException("contextLock");
            this.context = context;
            this.contextLock = contextLock;
            this.contextLock.Lock(this.context);
        }

        public void Dispose()
        {
            this.contextLock.Unlock(this.context);
        }
    }
}
