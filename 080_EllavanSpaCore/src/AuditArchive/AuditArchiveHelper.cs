/*
 * Static entry points for audit archiving and for building the factories that archiving uses.
 * MoveNoThrowException runs the manager's move between two info log lines and sends any exception
 * to OnException, which logs it and writes an event to the log writer instead of letting it reach
 * the caller. The operation-canceled exception type is passed to the no-throw helper together with
 * that handler. The factory methods return creation policies for a membership provider, either
 * real or null depending on a flag, and for a save-error handler that builds its own data manager
 * and reader.
 */
using Common.Logging;
using Ellavan.Common.AuditCore.AuditArchive;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.AuditArchive;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.Audit;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Configurations.Interfaces;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Core.Membership;
using System;

namespace Ellavan.Spa.Core.AuditArchive
{
    /// <summary>
    /// Static helper class for working with audit archive
    /// </summary>
    public static class AuditArchiveHelper
    {
        /// <summary>
        /// One logger shared by every method here, named after this class.
        /// </summary>
        private static readonly ILog log = LogManager.GetCurrentClassLogger();

        public static void MoveNoThrowException(IAuditArchiveManager manager,
                                                 ICreationPolicy<IMembershipProvider> providerFactory,
                                                 IDataSetWriter<LogEventInfo> logWriter,
                                                 CancellationToken cancellationToken)
        {
            ActionHelper.ExecuteNoThrowAction(() => Move(manager, providerFactory, cancellationToken), (x) => OnException(x, logWriter), ExceptionHelper.OperationCanceledExceptionType);
        }


        /// <summary>
        /// The completion line is written only when MoveToArchive returns normally.
        /// </summary>
        private static void Move(IAuditArchiveManager manager, ICreationPolicy<IMembershipProvider> providerFactory, CancellationToken cancellationToken)
        {
            log.Info("Audit archiving has been started");
            manager.MoveToArchive(providerFactory, cancellationToken);
            log.Info("Audit archiving has been completed");
        }

        /// <summary>
        /// The exception is reported twice: to the class logger with its details and as an event
        /// through logWriter carrying only its message.
        /// </summary>
        private static void OnException(Exception exception, IDataSetWriter<LogEventInfo> logWriter)
        {
            ExceptionHelper.LogException(log, exception, "Could not store securityEvent to audit archive. You should check audit database manually.");
            LogUtils.LogEvent(logWriter, EventsHelper.CannotStoreEventsToAuditArchiveEvent(exception.Message));
        }

        /// <summary>
        /// Always builds the real factory, giving the same result as the flagged overload called
        /// with true.
        /// </summary>
        public static ICreationPolicy<IMembershipProvider> GetMembershipProviderFactory(ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> serviceFactory,
                                                             IConsoleConfiguration consoleConfiguration, IManagedObjectConfiguration configuration, IDataSetWriter<LogEventInfo> logWriter)
        {
            return new MembershipProviderFactory(serviceFactory, consoleConfiguration, configuration, logWriter);
        }

		public static ICreationPolicy<IMembershipProvider> GetMembershipProviderFactory(ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> serviceFactory,
				IConsoleConfiguration consoleConfiguration, IManagedObjectConfiguration configuration, IDataSetWriter<LogEventInfo> logWriter, bool collectMembership)
	    {
		    // With membership collection off, the other arguments are ignored and a factory for
		    // NullMembershipProvider is returned.
		    if (!collectMembership)
				return GetNullGetMembershipProviderFactory();

			var factory = new MembershipProviderFactory(serviceFactory, consoleConfiguration, configuration, logWriter);

		return factory;
		}

        public static ICreationPolicy<IMembershipProvider> GetNullGetMembershipProviderFactory()
        {
            // The cast makes the lambda's return type IMembershipProvider, so the policy is typed
            // for the interface rather than the concrete class.
            return CreationPolicyFactory.Create(() => (IMembershipProvider) new NullMembershipProvider());
        }

        public static ICreationPolicy<ISaveArchiveDataErrorHandler> GetSaveErrorHandlerFactory(IConsoleConfiguration configuration, IDataSetWriter<LogEventInfo> logWriter)
        {
            return CreationPolicyFactory.Create(() => GetSaveErrorHandler(configuration, logWriter));
        }

        /// <summary>
        /// Each call builds a new data manager, reader and handler, none of them shared.
        /// </summary>
        private static ISaveArchiveDataErrorHandler GetSaveErrorHandler(IConsoleConfiguration configuration,
                                                                        IDataSetWriter<LogEventInfo> logWriter) {
            // The temp data path is read inside configuration.ExecuteWithLock, and the data
            // manager is created over that path.
            var dbProvider = new AuditDataManager(configuration.ExecuteWithLock(() => configuration.TempDataPath));
            var dataSetCustomReader = new DataSetCustomReader(new LogEventFactory()); 
            // The handler receives a delegate for reading DatabaseChange records that uses
            // logWriter, plus logWriter itself.
            var errorsSaver = new SaveArchiveDataErrorHandler(dbProvider,  dataSetCustomReader.TryGetNextRecordDelegate<DatabaseChange>(logWriter), logWriter);

            return errorsSaver;
        }
    }
}
