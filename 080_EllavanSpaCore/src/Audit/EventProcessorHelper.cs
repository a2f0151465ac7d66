/*
 * Helpers that act on event processors without the caller needing their concrete type.
 * ContainsAuditOperation walks an event with a visitor built from an audit configuration list and
 * reports whether it found a match. The batch methods start, cancel or finish batch processing on
 * a processor or a preprocessor, acting only when it implements ISupportBatchProcessing and doing
 * nothing otherwise.
 */
namespace Ellavan.Spa.Core.Audit
{
    #region Usings

    using System;

    using Ellavan.SharePoint.Audit.Services.Interfaces;
    using Ellavan.Spa.Common.Core;
    using Ellavan.Spa.Core.Configurations;

    #endregion

    /// <summary>
    /// Represents a collection of methods to simplify handling of event processors.
    /// </summary>
    public static class EventProcessorHelper
    {
        #region Methods

        /// <summary>
        /// Throws ArgumentNullException for a null event or configuration; otherwise the event
        /// accepts the filter as visitor with a fresh SearchResult, whose Result flag is returned.
        /// </summary>
        public static bool ContainsAuditOperation(Event source, AuditConfigurationList config)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            var filter = new EventAuditOperationsFilter(config);
            var result = new SearchResult();
            source.AcceptVisitor<SearchResult>(result, filter);

            return result.Result;
        }

        #region Batch Processing

        /// <summary>
        /// Each overload only picks the action; a null source, or one that does not implement
        /// ISupportBatchProcessing, is ignored without error.
        /// </summary>
        public static void StartBatchProcessing(IEventProcessor<Event> source)
        {
            ProcessBatchables(source: source, processBatchable: (batchable => batchable.StartBatchProcessing()));
        }

        public static void CancelBatchProcessing(IEventProcessor<Event> source)
        {
            ProcessBatchables(source: source, processBatchable: (batchable => batchable.CancelBatchProcessing()));
        }

        public static void FinishBatchProcessing(IEventProcessor<Event> source)
        {
            ProcessBatchables(source: source, processBatchable: (batchable => batchable.FinishBatchProcessing()));
        }

        /// <summary>
        /// Same behaviour as the processor overloads, for preprocessors, so both kinds can be
        /// driven in the same way.
        /// </summary>
        public static void StartBatchProcessing(IEventPreprocessor<Event> source)
        {
            ProcessBatchables(source: source, processBatchable: (batchable => batchable.StartBatchProcessing()));
        }

        public static void CancelBatchProcessing(IEventPreprocessor<Event> source)
        {
            ProcessBatchables(source: source, processBatchable: (batchable => batchable.CancelBatchProcessing()));
        }

        public static void FinishBatchProcessing(IEventPreprocessor<Event> source)
        {
            ProcessBatchables(source: source, processBatchable: (batchable => batchable.FinishBatchProcessing()));
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// The class constraint allows the null check and the as-cast for either interface type;
        /// the action runs at most once per call.
        /// </summary>
        private static void ProcessBatchables<T>(T source, Action<ISupportBatchProcessing> processBatchable) where T : class
        {
            if (source == null)
            {
                return;
            }

            var batchable = source as ISupportBatchProcessing;
            if (batchable != null)
            {
                processBatchable(batchable);
            }
        }

        #endregion

        #endregion
    }
}
