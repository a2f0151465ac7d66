using System;
using System.Threading;

namespace Ellavan.Spa.Common.Threading
{
    /// <summary>
    /// Сonstructs for asynchronous operation support.
    /// </summary>
    public sealed class AsyncContext<T>
        where T : class
    {
        // Whether or not this object has been disposed of.
        //
        private volatile bool isDisposed;
        // Result has been set.
        //
        private volatile bool isResultSet;
        // Event will be signalled when the request is complete.
        //
        private readonly ManualResetEvent completedEvent = new ManualResetEvent(false);
        /// <summary>
        /// The result is written before isResultSet and the event are set, so a waiter that sees
        /// the signal reads the stored value.
        /// </summary>
        private volatile T result;

        public AsyncContext()
        {
            
        }

        /// <summary>
        /// Throws once the context is disposed, because the event is then closed.
        /// </summary>
        public WaitHandle CompletedEvent
        {
            get
            {
                ValidateDispose();
                return completedEvent;
            }
        }

        private void ValidateDispose()
        {
            if (isDisposed)
                throw new ObjectDisposedException("AsyncContext");
        }

        public  T Result 
        { 
            get
            {
                ValidateDispose();
                // A null result is valid once set, so the flag, not the value, shows completion.
                if (!isResultSet)
                    throw new InvalidOperationException("Result does not set.");
                return result;
            }
            set
            {
                // Setting the result again overwrites it, and the event stays signalled.
                ValidateDispose();
                result = value;
                isResultSet = true;
                completedEvent.Set(); 
            }
        }

        /// <summary>
        /// Indicates wheter the result has been set or not.
        /// </summary>
        public bool IsResultSet
        {
            get { return isResultSet; }
        }

        // Called by the code that is intiating the asynchronous request (not the
        // worker thread).  After calling Dispose, the object is 
        // unusable.
        //
        public void Dispose() {
            // The event is closed before isDisposed is set, so a caller in between can still get
            // the closed handle.
            completedEvent.Close();
            isDisposed = true;
        }
    }
}
