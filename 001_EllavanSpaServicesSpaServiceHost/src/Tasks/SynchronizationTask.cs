/*
 * Runs one configuration synchronization pass through the host configuration synchronizer, with
 * two layers of error handling. The synchronizer call goes through
 * ActionHelper.ExecuteNoThrowAction with LogError as its error handler and the operation-canceled
 * exception type passed alongside. At the outer level, Execute logs a cancellation and swallows
 * it, while any other exception is written to the event writer and rethrown.
 */
namespace Ellavan.Spa.Services.SpaServiceHost.Tasks
{
    using System;

    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Core;
    using Ellavan.Spa.Common.Core.Configurations;
    using Ellavan.Spa.Common.Core.Logging;
    using Ellavan.Spa.Common.Core.Tasks;
    using Ellavan.Spa.Common.Data;
    using Ellavan.Spa.Core.Logging;
    using Ellavan.Spa.Core.Services;

    using global::Common.Logging;

    /// <summary>
    /// Configuration synchronizaton tasks
    /// </summary>
    internal class SynchronizationTask
    {
        private static readonly ILog Logger = LogManager.GetCurrentClassLogger();

        private readonly IHostConfigurationSynchronizer hostConfigurationSynchronizer;

        private readonly IDataSetWriter<LogEventInfo> eventItemsDataAccessorWriter;

        private readonly CancellationToken cancellationToken;
        
        public SynchronizationTask(IHostConfigurationSynchronizer hostConfigurationSynchronizer,
            IDataSetWriter<LogEventInfo> eventItemsDataAccessorWriter,
            CancellationToken cancellationToken)
        {
            if (hostConfigurationSynchronizer == null)
                throw new ArgumentNullException("hostConfigurationSynchronizer");

            if (eventItemsDataAccessorWriter == null)
                throw new ArgumentNullException("eventItemsDataAccessorWriter");

            this.hostConfigurationSynchronizer = hostConfigurationSynchronizer;
            this.eventItemsDataAccessorWriter = eventItemsDataAccessorWriter;
            this.cancellationToken = cancellationToken;
        }

        /// <summary>
        /// OperationCanceledException is only logged and swallowed; any other exception is recorded
        /// through the event writer and then rethrown to the caller.
        /// </summary>
        public void Execute()
        {
            try
            {
                this.Run();
            }
            catch (OperationCanceledException)
            {
                LogUtils.LogOperationCanceled(Logger);
            }
            catch (Exception ex)
            {
                HostLogUtils.LogCommonUnexpectedError(this.eventItemsDataAccessorWriter, ex);
                throw;
            }
        }

        /// <summary>
        /// Main sync method
        /// </summary>
        private void Run()
        {

            // The start and finish messages are logged whether or not the resource check lets
            // synchronization run.
            Logger.Info("Started StateInTime configuration synchronization");
            if (this.HasEnoughResources())
            {
                this.Synchronize();
            }

            Logger.Info("Finished StateInTime configuration synchronization");
        }

        private bool HasEnoughResources()
        {
            return true;
        }

        private void Synchronize()
        {
            ActionHelper.ExecuteNoThrowAction(this.DoWork, LogError, ExceptionHelper.OperationCanceledExceptionType);
        }

        private void DoWork()
        {
            this.hostConfigurationSynchronizer.Synchronize();
        }

        /// <summary>
        /// Writes the exception to the class logger and also writes a common unexpected-error event
        /// to the event writer, which carries only ex.Message.
        /// </summary>
        private void LogError(Exception ex)
        {
            ExceptionHelper.LogException(Logger, ex,"Cannot lock container. Syncronization iteration has been canceled");
            LogUtils.LogEvent(this.eventItemsDataAccessorWriter, HostEventsHelper.GetCommonUnexpectedError(ex.Message));
        }
    }
}
