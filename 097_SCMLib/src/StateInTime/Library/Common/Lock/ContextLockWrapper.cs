/*
 * Adapts a lock that takes a context argument to the parameterless ILock interface by binding one
 * context at construction, so that it can be used wherever an ILock is expected, such as AutoLock.
 */
using System;
using SCMLib.StateInTime.Library.Common.ContextLock;

namespace SCMLib.StateInTime.Library.Common.Lock
{
	public class ContextLockWrapper<T> : ILock
	{
		private readonly T context;
		private readonly IContextLock<T> contextLock;

		public ContextLockWrapper(T context, IContextLock<T> contextLock)
		{
			// For a non-nullable value-type T this check never fires, so only null reference or
			// nullable contexts are rejected.
			if (context == null)
				throw new ArgumentNullException("context");
			if (contextLock == null)
				throw new ArgumentNullException("contextLock");

			this.context = context;
			this.contextLock = contextLock;
		}

        #region Implementation of ILock

        public void Lock()
        {
            this.contextLock.Lock(this.context);
        }

        public void Unlock()
        {
            this.contextLock.Unlock(this.context);
        }

        #endregion
    }
}
