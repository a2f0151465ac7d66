using System;

namespace PrivaLio.BackgroundWork
{
    /// <summary>
    /// Class that creates an instance of background worker.
    /// </summary>
    public static class BackgroundWorkerCreator
    {
        /// <summary>
        /// Creates an instance of long operation worker.
        /// </summary>
        /// <typeparam name="T">Background worker argument type.</typeparam>
        /// <returns>New instance of long operation worker.</returns>
        public static IBackgroundWorker<T> Create<T>()
        {
            // Each call returns a new, independent worker owned by the caller.
            return new LongOperationWorker<T>();
        }
    }

    /// <summary>
    /// Represents data passed in background worker EventArgs.
    /// </summary>
    /// <typeparam name="T">Type of data stored in event arg.</typeparam>
    public class BackgroundWorkerEventArg<T> : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PrivaLio.BackgroundWork.BackgroundWorkerEventArg&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="eventArg">Current event arg.</param>
        public BackgroundWorkerEventArg(T eventArg)
        {
            // Exception stays null with this constructor, so a null Exception marks a result with
            // no failure.
            EventArg = eventArg;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PrivaLio.BackgroundWork.BackgroundWorkerEventArg&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="eventArg">Current event arg.</param>
        /// <param name="exception">Current exception.</param>
        public BackgroundWorkerEventArg(T eventArg, Exception exception)
        {
            // Lets a failure be reported together with the argument it happened on.
            EventArg = eventArg;
            Exception = exception;
        }

        /// <summary>
        /// Gets the current event argument.
        /// </summary>
        public T EventArg { get; private set; }
        /// <summary>
        /// Gets the current exception.
        /// </summary>
        public Exception Exception { get; private set; }

    }
}
