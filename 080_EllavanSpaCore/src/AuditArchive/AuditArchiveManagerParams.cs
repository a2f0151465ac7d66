/*
 * Collects, null-checks and exposes the dependencies an audit archive manager needs, and builds
 * the default factory for audit archive data copiers. The constructor rejects any null argument;
 * after that every property except BulkNodeCount returns a stored reference unchanged.
 * BulkNodeCount reads the console configuration under its lock on every access.
 * GetDefaultAuditArchiveCopierFactory returns a creation policy whose delegate builds a new
 * AuditArchiveDataCopier each time it runs. Each copier gets a writer proxy, a NodeFactory and a
 * delegate that reads DatabaseChange records.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.AuditArchive;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Delegates;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.Audit;
using Ellavan.Spa.Common.Threading;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;
using Ellavan.Spa.Core.Logging;
using Ellavan.Common.AuditCore.AuditArchive;

namespace Ellavan.Spa.Core.AuditArchive
{
    /// <summary>
    /// Holds its dependencies in read-only fields, so an instance cannot be changed after
    /// construction.
    /// </summary>
    public class AuditArchiveManagerParams
    {
        /// <summary>
        /// Used only by BulkNodeCount; no other member reads the configuration directly.
        /// </summary>
        private readonly IConsoleConfiguration _consoleConfiguration;
        private readonly AuditArchiveDataFactory _dataFactory;
        private readonly ICreationPolicy<IAuditArchiveDataCopier> _auditArchiveDataCopierFactory;
        private readonly ICreationPolicy<ISaveArchiveDataErrorHandler> _saveErrorHandlerFactory;
        private readonly IDataSetWriter<LogEventInfo> _logWriter;
        private readonly IThreadingModel _threadingModel;
        private readonly IFormatProvider _formatProvider;
        private readonly IDataSetAccessorReadStrategy _dataSetAccessorReadStrategy;

        public AuditArchiveManagerParams(
            AuditArchiveDataFactory dataFactory,
            IConsoleConfiguration consoleConfiguration,
            ICreationPolicy<ISaveArchiveDataErrorHandler> saveErrorHandlerFactory,
            ICreationPolicy<IAuditArchiveDataCopier> auditArchiveDataCopierFactory,
            IDataSetWriter<LogEventInfo> logWriter,
            IThreadingModel threadingModel,
            IFormatProvider formatProvider,
            IDataSetAccessorReadStrategy dataSetAccessorReadStrategy)
        {
            // The checks run in parameter order, so when several arguments are null only the first
            // one is named in the exception.
            if (dataFactory == null)
            {
                throw new ArgumentNullException(nameof(dataFactory));
            }

            if (consoleConfiguration == null)
            {
                throw new ArgumentNullException(nameof(consoleConfiguration));
            }

            if (saveErrorHandlerFactory == null)
            {
                throw new ArgumentNullException(nameof(saveErrorHandlerFactory));
            }

            if (auditArchiveDataCopierFactory == null)
            {
                throw new ArgumentNullException(nameof(auditArchiveDataCopierFactory));
            }

            if (logWriter == null)
            {
                throw new ArgumentNullException(nameof(logWriter));
            }

            if (threadingModel == null)
            {
                throw new ArgumentNullException(nameof(threadingModel));
            }

            if (formatProvider == null)
            {
                throw new ArgumentNullException(nameof(formatProvider));
            }

            if (dataSetAccessorReadStrategy == null)
            {
                throw new ArgumentNullException(nameof(dataSetAccessorReadStrategy));
            }

            this._dataFactory = dataFactory;
            this._consoleConfiguration = consoleConfiguration;
            this._saveErrorHandlerFactory = saveErrorHandlerFactory;
            this._logWriter = logWriter;
            this._threadingModel = threadingModel;
            this._formatProvider = formatProvider;
            this._auditArchiveDataCopierFactory = auditArchiveDataCopierFactory;
            this._dataSetAccessorReadStrategy = dataSetAccessorReadStrategy;
        }

        public AuditArchiveDataFactory DataFactory => this._dataFactory;

        public ICreationPolicy<IAuditArchiveDataCopier> AuditArchiveDataCopierFactory => 
            this._auditArchiveDataCopierFactory;

        /// <summary>
        /// Not cached: each get takes the configuration lock and reads the current bulk count
        /// again, so a configuration change shows up on the next access.
        /// </summary>
        public int BulkNodeCount =>
            this._consoleConfiguration.ExecuteWithLock(() =>
                this._consoleConfiguration.GetBulkActivityRecordCount());

        public ICreationPolicy<ISaveArchiveDataErrorHandler> SaveErrorHandlerFactory => this._saveErrorHandlerFactory;

        public IDataSetWriter<LogEventInfo> LogWriter => this._logWriter;

        public IThreadingModel ThreadingModel => this._threadingModel;

        public IFormatProvider FormatProvider => this._formatProvider;

        public IDataSetAccessorReadStrategy DataSetAccessorReadStrategy => this._dataSetAccessorReadStrategy;

        /// <summary>
        /// None of these arguments is checked here; a null logWriter surfaces only when the
        /// returned policy first runs its delegate, as an ArgumentNullException from
        /// GetTryGetNextActivityItemDelegate.
        /// </summary>
        public static ICreationPolicy<IAuditArchiveDataCopier> GetDefaultAuditArchiveCopierFactory(
            IManagedObject managedObject,
            Func<string> getItemValueFunc,
            IConsoleConfiguration configuration,
            IWaitPolicy waitPolicy,
            IDataSetWriter<LogEventInfo> logWriter)
        {
            // The lambda captures the five arguments and defers all construction until the policy
            // invokes it; each invocation creates a new proxy, NodeFactory and copier around the
            // same captured objects.
            return CreationPolicyFactory.Create<IAuditArchiveDataCopier>(() => 
                CreateAuditArchiveDataCopier(managedObject,
                    getItemValueFunc,
                    configuration,
                    waitPolicy,
                    logWriter)
                );
        }

        private static IAuditArchiveDataCopier CreateAuditArchiveDataCopier(
            IManagedObject managedObject,
            Func<string> getItemValueFunc,
            IConsoleConfiguration configuration,
            IWaitPolicy waitPolicy,
            IDataSetWriter<LogEventInfo> logWriter)
        {
            configuration.ExecuteWithLock(configuration.GetAuditArchiveConfiguration);

            // Wraps the writer returned by AuditArchiveWriterFactory.GetInstance with the caller's
            // wait policy; the copier writes through this proxy.
            AuditArchiveWriterProxy auditArchiveWriterProxy = new AuditArchiveWriterProxy(
                AuditArchiveWriterFactory.GetInstance(), waitPolicy);

            auditArchiveWriterProxy.TimeoutGetter = null;

            // The destination node Guid and the record-reading delegate are built again on every
            // call instead of being shared between copiers.
            IAuditArchiveDataCopier auditArchiveDataCopier =
                new AuditArchiveDataCopier(
                    GetAuditArchiveDestinationNodeGuid(),
                    managedObject,
                    getItemValueFunc,
                    auditArchiveWriterProxy,
                    new NodeFactory(),
                    GetTryGetNextActivityItemDelegate(logWriter));

            return auditArchiveDataCopier;
        }

        /// <summary>
        /// Parses SpaCollectorNode.Name with the Guid string constructor, which throws
        /// FormatException if the text is not in a Guid format.
        /// </summary>
        private static Guid GetAuditArchiveDestinationNodeGuid()
        {
            return new Guid(SpaCollectorNode.Name);
        }

        private static int GetNextRetryDelay(int saveRetryCount, Exception saveException, AuditArchiveConfiguration configuration)
        {
            if (!CoreUtils.IsCoreServiceBusyError(saveException))
            {
                return -1;
            }

            return GetNextRetryDelay(saveRetryCount, configuration);
        }

        private static int GetNextRetryDelay(int saveRetryCount, AuditArchiveConfiguration configuration)
        {
            if (saveRetryCount <= 0)
            {
                return 0;
            }

            if (saveRetryCount > configuration.CopyRetryCount)
            {
                return -1;
            }

            return (int)(configuration.CopyRetryDelayMilliseconds
                         * Math.Pow(configuration.CopyRetryDelayMultiplier, saveRetryCount - 1));
        }

        /// <summary>
        /// Builds the delegate that copiers use to pull the next DatabaseChange record from a data
        /// set reader, with the log writer passed in.
        /// </summary>
        private static TryGetNextRecordStrategy<DatabaseChange> GetTryGetNextActivityItemDelegate(
            IDataSetWriter<LogEventInfo> logWriter)
        {
            IDataSetWriter<LogEventInfo> actualLogWriter = logWriter;
            // Repeats the constructor's null rule because this path is reached from the static
            // factory, which does not validate its arguments.
            if (actualLogWriter == null)
            {
                throw new ArgumentNullException(nameof(logWriter));
            }

            // The reader is created with a LogEventFactory and is used only to produce the
            // delegate; it is not kept after this method returns.
            DataSetCustomReader dataSetCustomReader =
                new DataSetCustomReader(new LogEventFactory());

            return dataSetCustomReader.TryGetNextRecordDelegate<DatabaseChange>(actualLogWriter);
        }
    }
}
