using System;

using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common.Core;

namespace Ellavan.Spa.Core.Audit
{
    /// <summary>
    /// Represents an error during event processing.
    /// </summary>
    public sealed class EventProcessorException : Exception
    {
        #region Initialization

        /// <summary>
        /// Keeps the processor that failed so handlers can tell which stage raised the error.
        /// </summary>
        private IEventProcessor<Event> _eventProcessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventProcessorException"/> class.
        /// </summary>
        /// <param name="innerException">Inner exception.</param>
        /// <param name="source">EventProcessor where exception occured.</param>
        public EventProcessorException(Exception innerException, IEventProcessor<Event> source)
            : base(innerException.Message, innerException)
        {
            SetEventProcessor(source);
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the EventProcessor where exception occurred.
        /// </summary>
        /// <value>The EventProcessor where exception occurred.</value>
        public IEventProcessor<Event> EventProcessor
        {
            get { return _eventProcessor; }
        }
        #endregion

        #region Private methods

        private void SetEventProcessor(IEventProcessor<Event> source)
        {
            _eventProcessor = source;
        }

        #endregion
    }
}
