using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common.Core;

namespace Ellavan.Spa.Core.Audit
{
    /// <summary>
    /// The event chain: each event passes the preprocessors in the order added (the first that
    /// drops it ends its way), then goes to every processor. Batches start, cancel and finish on
    /// every member; disposing disposes them all.
    /// </summary>
    internal sealed class CompositeEventProcessor : IEventProcessor<Event>, ISupportBatchProcessing
    {
        private readonly List<IEventPreprocessor<Event>> preprocessors = new List<IEventPreprocessor<Event>>();
        private readonly List<IEventProcessor<Event>> processors = new List<IEventProcessor<Event>>();

        public void Add(IEventPreprocessor<Event> preprocessor)
        {
            if (preprocessor == null) throw new ArgumentNullException("preprocessor");
            preprocessors.Add(preprocessor);
        }

        public void Add(IEventProcessor<Event> processor)
        {
            if (processor == null) throw new ArgumentNullException("processor");
            processors.Add(processor);
        }

        public void ProcessEvent(Event source)
        {
            if (preprocessors.All(x => x.PreprocessEvent(source)))
            {
                processors.ForEach(x => x.ProcessEvent(source));
            }
        }

        public void StartBatchProcessing()
        {
            Members().ForEach(x => x.StartBatchProcessing());
        }

        public void CancelBatchProcessing()
        {
            Members().ForEach(x => x.CancelBatchProcessing());
        }

        public void FinishBatchProcessing()
        {
            Members().ForEach(x => x.FinishBatchProcessing());
        }

        public void Dispose()
        {
            preprocessors.Cast<IDisposable>().Concat(processors).ToList().ForEach(x => x.Dispose());
            preprocessors.Clear();
            processors.Clear();
        }

        private List<ISupportBatchProcessing> Members()
        {
            return preprocessors.Cast<object>().Concat(processors).OfType<ISupportBatchProcessing>().ToList();
        }
    }

    /// <summary>
    /// Drops an event the cache already holds (seen within the cache's timeout); the operations
    /// are the source operations whose events may come twice.
    /// </summary>
    internal sealed class DuplicateEventFilter : IEventPreprocessor<Event>
    {
        private readonly HashSet<Ellavan.Spa.Common.Core.Audit.AuditOperation> operations;
        private readonly Ellavan.Spa.Common.ISetCache<Event> processed;

        public DuplicateEventFilter(HashSet<Ellavan.Spa.Common.Core.Audit.AuditOperation> operations, Ellavan.Spa.Common.ISetCache<Event> processed)
        {
            if (operations == null) throw new ArgumentNullException("operations");
            if (processed == null) throw new ArgumentNullException("processed");
            this.operations = operations;
            this.processed = processed;
        }

        public bool PreprocessEvent(Event target)
        {
            if (target == null)
            {
                return true;
            }
            return processed.Add(target);
        }

        public void Dispose()
        {
        }
    }
}
