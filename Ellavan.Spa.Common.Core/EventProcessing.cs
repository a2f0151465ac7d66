using System;
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Core
{
    /// <summary>
    /// Takes the events of one kind as they are collected.
    /// </summary>
    public interface IEventProcessor<in T> : IDisposable
    {
        void ProcessEvent(T source);
    }

    /// <summary>
    /// Looks at an event before it is processed; false drops it.
    /// </summary>
    public interface IEventPreprocessor<in T> : IDisposable
    {
        bool PreprocessEvent(T target);
    }

}

namespace Ellavan.Spa.Common.Core.Reports
{
    /// <summary>
    /// Files a report takes in.
    /// </summary>
    public interface IFileStorage
    {
        void AddFile(string fileName, bool move);
    }
}

namespace Ellavan.Spa.Common.Core.Audit
{
    using Ellavan.Spa.Common.Data;

    /// <summary>
    /// Makes event processors that write into one writer, given or made on demand.
    /// </summary>
    public abstract class EventProcessorFactory<T> : ICreationPolicy<IEventProcessor<T>>
    {
        private readonly Func<IDataSetWriter<T>> writerFactory;

        protected EventProcessorFactory(Func<IDataSetWriter<T>> writerFactory)
        {
            if (writerFactory == null) throw new ArgumentNullException("writerFactory");
            this.writerFactory = writerFactory;
        }

        protected EventProcessorFactory(IDataSetWriter<T> writer)
        {
            if (writer == null) throw new ArgumentNullException("writer");
            this.writerFactory = () => writer;
        }

        protected EventProcessorFactory(EventProcessorFactory<T> other)
        {
            if (other == null) throw new ArgumentNullException("other");
            this.writerFactory = other.writerFactory;
        }

        public abstract IEventProcessor<T> Create();

        protected IDataSetWriter<T> GetWriter()
        {
            return writerFactory();
        }
    }
}

namespace Ellavan.Spa.Common.Core.Audit
{
    /// <summary>
    /// SharePoint audit-log operations whose events the agent may deliver twice.
    /// </summary>
    public enum AuditOperation
    {
        SpWebDelete,
        SpItemDelete,
        SpChangeRecyclebin,
        SpItemDeleteRecycleBin,
        SpItemDeleteFilesystem,
        SpCheckOut
    }
}
