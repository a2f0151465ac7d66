/*
 * Builds the chain of processors that audit events pass through, held together in one composite
 * processor. Each call to Create produces a new composite holding, in this order, a web-creation
 * filter, a host-address preprocessor, a duplicate-event filter, a real-time processor and an
 * audit event processor that writes through the writer kept by the base factory. The filters and
 * the preprocessor get three static caches, so every factory instance and clone in the process
 * shares the same cached webs and host addresses. Clone copies the configuration reference and
 * passes everything else to the base copy constructor.
 */
namespace Ellavan.Spa.Core.Audit
{
    #region Usings

    using System;
    using System.Collections.Generic;

    using Ellavan.SharePoint.Audit.Services.Interfaces;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Core;
    using Ellavan.Spa.Common.Core.Audit;
    using AuditOperation = Ellavan.Spa.Common.Core.Audit.AuditOperation;
    using Ellavan.Spa.Common.Data;
    using Ellavan.Spa.Core.Configurations;

    #endregion

    /// <summary>
    /// Supplies Event processors configured from a managed-object configuration; the writer or
    /// writer factory given to a constructor goes to the base class and is reached through
    /// GetWriter when a processor is built.
    /// </summary>
    public class EventProcessorFactory : EventProcessorFactory<Event>, ICloneable<EventProcessorFactory>
    {
        #region Fields

        /// <summary>
        /// Clones share this reference, and it is passed to the host-address, real-time and audit
        /// processors.
        /// </summary>
        private readonly IManagedObjectConfiguration configuration;

        #endregion
        #region Constructors

        public EventProcessorFactory(IManagedObjectConfiguration configuration, Func<IDataSetWriter<Event>> writerFactory)
            : base(writerFactory)
        {
            this.configuration = configuration;
        }

        public EventProcessorFactory(IManagedObjectConfiguration configuration, IDataSetWriter<Event> sourceWriter)
            : base(sourceWriter)
        {
            this.configuration = configuration;
        }

        public EventProcessorFactory(EventProcessorFactory other)
            : base(other)
        {
            if (null == other)
            {
                throw new ArgumentNullException("other");
            }

            this.configuration = other.configuration;
        }

        #endregion
        #region Properties

        /// <summary>
        /// Static, so shared by all instances; entries expire after 60 seconds, and events are
        /// compared with DuplicateEventEqualityComparer instead of default equality.
        /// </summary>
        private static readonly ISetCache<Event> processedWebs = CreateSetCache<Event>(TimeSpan.FromSeconds(60), new DuplicateEventEqualityComparer());
        /// <summary>
        /// A null comparer makes CreateSetCache use the constructor that takes no comparer, so
        /// default equality applies to WebFilterKey.
        /// </summary>
        private static readonly ISetCache<WebFilterKey> creationEventWebs = CreateSetCache<WebFilterKey>(TimeSpan.FromSeconds(60), null);
        private static readonly IDictionaryCache<string, string> hostAddressCache = CreateHostAddressCache();

        #endregion
        #region Methods

        #region ICloneable<EventProcessorFactory> Members

        public override IEventProcessor<Event> Create()
        {
            return this.CreateEventProcessor();
        }

        public EventProcessorFactory Clone()
        {
            return new EventProcessorFactory(this);
        }

        #endregion

        private IEventProcessor<Event> CreateEventProcessor()
        {
            // The composite sits in a resource wrapper inside using, so the wrapper is disposed
            // even if a step throws; the order of the Add steps sets the order of the components
            // inside the composite.
            using (var result = WrappersHelper.CreateResourceWrapper<CompositeEventProcessor>(new CompositeEventProcessor(), true))
            {
                // add filter for web creation events
                Utils.ExecuteExceptionSafeOperation(new WebCreationEventFilter(EventProcessorFactory.creationEventWebs), result.Get().Add);

                // add processor to preprocess Host address
                Utils.ExecuteExceptionSafeOperation(new HostAddressPreprocessor(this.configuration, new MacAddressProvider(), EventProcessorFactory.hostAddressCache), result.Get().Add);

                // add filter for duplicate events
                Utils.ExecuteExceptionSafeOperation(new DuplicateEventFilter(GetSourceOperationsFilter(), EventProcessorFactory.processedWebs), result.Get().Add);

                // add processor for real-time notifications
                Utils.ExecuteExceptionSafeOperation(new RealTimeEventProcessor(this.configuration), result.Get().Add);

                // add audit event processor
                Utils.ExecuteExceptionSafeOperation(new AuditEventProcessor(this.configuration, this.GetWriter(), false), result.Get().Add);

                // Detach hands the built composite back out of the wrapper before the using block
                // disposes it.
                return result.Detach();
            }
        }

        /// <summary>
        /// Gets the source operations filter.
        /// </summary>
        /// <returns>Returns a source operations filter.</returns>
        private static HashSet<AuditOperation> GetSourceOperationsFilter()
        {
            // A new set is built on every call, so each DuplicateEventFilter gets its own copy of
            // these six operations.
            var sourceOperations = new HashSet<AuditOperation>();

            sourceOperations.Add(AuditOperation.SpWebDelete);
            sourceOperations.Add(AuditOperation.SpItemDelete);
            sourceOperations.Add(AuditOperation.SpChangeRecyclebin);
            sourceOperations.Add(AuditOperation.SpItemDeleteRecycleBin);
            sourceOperations.Add(AuditOperation.SpItemDeleteFilesystem);
            sourceOperations.Add(AuditOperation.SpCheckOut);

            return sourceOperations;
        }

        /// <summary>
        /// The same timeout serves both the timeout helper factory and the entry lifetime, so with
        /// 60 seconds both are 60 seconds.
        /// </summary>
        private static ISetCache<T> CreateSetCache<T>(TimeSpan timeout, IEqualityComparer<T> comparer)
        {
            if (comparer != null)
            {
                return new SetCache<T, MultithreadedModel<MonitorResourceLock>>(new TimeoutHelperFactory<MultithreadedModel<MonitorResourceLock>>(timeout), timeout, comparer);
            }

            return new SetCache<T, MultithreadedModel<MonitorResourceLock>>(new TimeoutHelperFactory<MultithreadedModel<MonitorResourceLock>>(timeout), timeout);
        }

        private static DictionaryCache<string, string, MultithreadedModel<MonitorResourceLock>> CreateHostAddressCache()
        {
            // Five minutes, against 60 seconds for the two set caches.
            TimeSpan timeout = new TimeSpan(0, 5, 0);

            return new DictionaryCache<string, string, MultithreadedModel<MonitorResourceLock>>(new TimeoutHelperFactory<MultithreadedModel<MonitorResourceLock>>(timeout), timeout);
        }

        #endregion
    }
}
