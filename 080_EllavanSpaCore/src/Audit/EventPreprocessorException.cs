using System;

using Ellavan.Spa.Common.Core;

namespace Ellavan.Spa.Core.Audit
{
    /// <summary>
    /// Represents an error during event preprocessing.
    /// </summary>
    public sealed class EventPreprocessorException<T> : Exception
    {
        #region Initialization

        /// <summary>
        /// Keeps the preprocessor that failed so handlers can tell which stage raised the error.
        /// </summary>
        private IEventPreprocessor<T> _eventPreprocessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventPreprocessorException"/> class.
        /// </summary>
        /// <param name="innerException">Inner exception.</param>
        /// <param name="source">EventPreprocessor where exception occured.</param>
        public EventPreprocessorException(Exception innerException, IEventPreprocessor<T> source)
            : base(GetMessage(innerException), innerException)
        {
            SetEventPreprocessor(source);
        }

        private static string GetMessage(Exception innerException)
        {
            // Checked here because the base constructor call runs before the constructor body
            // could check it.
            if (innerException == null)
            {
                throw new ArgumentNullException("innerException");
            }

            return innerException.Message;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the EventPreprocessor where exception occurred.
        /// </summary>
        /// <value>The EventPreprocessor where exception occurred.</value>
        public IEventPreprocessor<T> EventPreprocessor
        {
            get { return _eventPreprocessor; }
        }

        #endregion

        #region Private methods

        private void SetEventPreprocessor(IEventPreprocessor<T> source)
        {
            _eventPreprocessor = source;
        }

        #endregion
    }
}
