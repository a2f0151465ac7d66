//---------------
// Namespace(s)
//---------------

using System;
using System.Threading;

//----------
// Class(s)
//----------

internal partial class BackgroundTask<T0>
{
    /// <summary>
    /// Per-Dispatch bundle built by QueueWork and carried to the pool thread and then to the
    /// notifiers. Its values are set only by the constructor, because the setters are private.
    /// </summary>
    protected sealed class OperationContext<T1, T2> where T1 : BackgroundTask<T2>
    {
        #region Fields

        private Action<T2> action;
        private T2 state;
        /// <summary>
        /// May be null when Dispatch ran on a thread without a synchronization context.
        /// </summary>
        private SynchronizationContext syncContext;
        private T1 owner;

        #endregion Fields

        #region Constructors

        public OperationContext(T1 owner, Action<T2> action, T2 state, SynchronizationContext syncContext)
        {
            SetOwner(owner);
            SetAction(action);
            SetState(state);
            SetSyncContext(syncContext);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Execute calls the owner's completion or failure method through this reference.
        /// </summary>
        public T1 GetOwner()
        {
            return this.owner;
        }

        private void SetOwner(T1 value)
        {
            this.owner = value;
        }

        public Action<T2> GetAction()
        {
            return this.action;
        }

        private void SetAction(Action<T2> value)
        {
            this.action = value;
        }

        /// <summary>
        /// The same state is passed to the action and later reported as the event value.
        /// </summary>
        public T2 GetState()
        {
            return this.state;
        }

        private void SetState(T2 value)
        {
            this.state = value;
        }

        public SynchronizationContext GetSyncContext()
        {
            return this.syncContext;
        }

        private void SetSyncContext(SynchronizationContext value)
        {
            this.syncContext = value;
        }

        #endregion Methods
    }
}
