/*
 * Base for long operations that run their work on one background thread. Perform stores the
 * parameter, asks the subclass's GetImpl for a thread object and starts it. Status and result are
 * then read from that thread. Until the thread has ended, OperationStatus reports Running and
 * asking for the result throws, so callers poll the status first.
 */
using System;



namespace FSCRLib.Agent.Operations
{
    internal abstract class SimpleLongOperation<TParam, TResult> : LongOperation<TParam, TResult>
    {
        #region Fields

        protected OperationThreadBase<TResult> thread;

        #endregion Fields

        #region Methods

        protected SimpleLongOperation()
        {
        }

        protected override void PerformInternal(TParam param)
        {
            // The parameter is stored before the thread is created because ThreadRun reads it back
            // through operation.Param.
            this.param = param;

            this.thread = GetImpl();

            this.thread.Start();
        }

        protected abstract OperationThreadBase<TResult> GetImpl();

        /// <summary>
        /// Abort, OperationStatus and the result all dereference thread, so they require Perform to
        /// have run first.
        /// </summary>
        public override void Abort()
        {
            this.thread.Abort();
        }

        #endregion Methods

        #region Properties

        public override OperationStatusType OperationStatus
        {
            get
            {
                // Running also covers the gap between GetImpl and Start, when the thread exists
                // but has not yet started.
                if (this.thread.IsUnstarted || this.thread.IsAlive)
                    return OperationStatusType.Running;
                else
                    return OperationStatusType.Finished;
            }
        }

        protected override OperationResult<TResult> OperationResultInternal
        {
            get
            {
                if (OperationStatus != OperationStatusType.Finished)
                    throw new InvalidOperationException(Properties.Resources.OperationIsNotFinishedAsYetPleaseTryToAcquireResultLater);

                return this.thread.OperationResult;
            }
        }

        #endregion Properties

        #region ThreadClass

        protected abstract class OperationThread<TOperation> : OperationThreadBase<TResult>
            where TOperation : Operation<TParam, TResult>
        {
            #region Fields

            protected TOperation operation;

            #endregion Fields

            #region Methods

            public OperationThread(TOperation operation)
            {
                this.operation = operation;
                // The result is tagged with the owning operation's id, so it refers back to that
                // operation.
                this.OperationResult = new OperationResult<TResult>(operation.OperationId);
            }

            #endregion Methods
        }

        #endregion ThreadClass
    }
}
