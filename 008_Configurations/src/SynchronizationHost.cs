/*
 * Runs one configuration synchronization for the host and reports problems to a log and to an
 * event log writer. Run calls Execute, which always proceeds because NeedSynchronization returns
 * true. The synchronizer call is wrapped by ActionHelper, with HandleSynchronizationException as
 * the error handler and the cancellation exception type passed alongside. Cancellation that
 * reaches Run is logged and swallowed; any other exception is written to the event log writer and
 * rethrown.
 */
using Common.Logging;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.O365.Spa.Core.Tasks;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Core.Threading;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Diagnostics;
using System;

sealed class SynchronizationHost
{
    /// <exception cref="ArgumentNullException"><paramref name="manager"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="eventLogWriter"/> is <see langword="null"/>.</exception>
	public SynchronizationHost(IHostConfigurationSynchronizer manager, IDataSetWriter<LogEventInfo> eventLogWriter)
    {
        // Both dependencies are checked here, so later calls can use them without null checks.
        if (manager == null) throw new ArgumentNullException(nameof(manager));
        if (eventLogWriter == null) throw new ArgumentNullException(nameof(eventLogWriter));

        m_manager = manager;
        m_eventLogWriter = eventLogWriter;
    }

    readonly IHostConfigurationSynchronizer m_manager;
    readonly IDataSetWriter<LogEventInfo> m_eventLogWriter;

    static readonly ILog s_log = LogManager.GetCurrentClassLogger();

    public void Run()
    {
        try
        {
            Execute();
        }
        catch (OperationCanceledException)
        {
            LogUtils.LogOperationCanceled(s_log);
        }
        catch (Exception exception)
        {
            // Other errors reach the event log writer before being rethrown to the caller.
            HostLogUtils.LogUnexpectedError(m_eventLogWriter, exception);
            throw;
        }
    }

    void Execute()
    {
        if (NeedSynchronization())
            SynchronizeConfiguration();
    }

    /// <returns><see langword="false"/> if synchronization is not required.</returns>
	bool NeedSynchronization()
    {
        return true;
    }

    void SynchronizeConfiguration()
    {
        ActionHelper.ExecuteNoThrowAction(SynchronizeConfigurationImpl,
                                          HandleSynchronizationException,
                                          ExceptionHelper.OperationCanceledExceptionType);
    }

    void SynchronizeConfigurationImpl()
    {
        m_manager.Synchronize();
    }

    void HandleSynchronizationException(Exception exception)
    {
        // Each synchronization error goes to the class log and also, as an unexpected-error event
        // carrying the exception message, to the event log writer.
        ExceptionHelper.LogException(s_log, exception, "Resynchronization error");
        LogUtils.LogEvent(m_eventLogWriter, Ellavan.O365.Spa.Core.Logging.HostEventsHelper.GetUnexpectedError(exception.Message));
    }
}
