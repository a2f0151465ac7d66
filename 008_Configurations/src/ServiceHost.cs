/*
 * Starts and stops two background task managers as one service and writes a start or stop event
 * through the events writer. Open starts the plain manager, then the container manager, logs the
 * start event and marks the host opened. Close stops both managers with the same timeout, clears
 * the flag, then logs the stop event. Dispose closes with a zero timeout only while the host is
 * marked open, so disposing after Close does not stop the managers twice.
 */
using System;
using Common.Logging;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Sit.Task.Container;

internal sealed class ServiceHost : IServiceHost
{
    private readonly IBackgroundTaskManager _backgroundTaskManager;
    private readonly IContainerBackgroundTaskManager _containerBackgroundTaskManager;
    private readonly IDataSetWriter<LogEventInfo> _eventsWriter;
    private readonly IHostLogEventFactory _hostLogEventFactory;

    public ServiceHost(IBackgroundTaskManager backgroundTaskManager, IContainerBackgroundTaskManager containerBackgroundTaskManager, IDataSetWriter<LogEventInfo> eventsWriter, IHostLogEventFactory hostLogEventFactory)
    {
        _backgroundTaskManager = backgroundTaskManager;
        _containerBackgroundTaskManager = containerBackgroundTaskManager;
        _eventsWriter = eventsWriter;
        _hostLogEventFactory = hostLogEventFactory;
    }
    
    #region Implementation of IDisposable

    private static readonly ILog _log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Set only at the end of Open, so if either Start call throws, Dispose does not call Close.
    /// </summary>
    private bool _opened;

    public void Dispose()
    {
        if (_opened)
        {
            Close(TimeSpan.FromSeconds(0));
        }
    }

    #endregion

    #region Implementation of IServiceHost

    public void Open()
    {
        _log.Info("Starting service");

        _backgroundTaskManager.Start();
        _containerBackgroundTaskManager.Start();

        LogUtils.LogEvent(_eventsWriter, _hostLogEventFactory.GetStartServiceEvent());
        _opened = true;
    }

    public void Close(TimeSpan timeout)
    {
        _log.Info("Stopping service");

        _backgroundTaskManager.Stop(timeout);
        _containerBackgroundTaskManager.Stop(timeout);
        // The flag is cleared before the stop event is written, so a failure while writing it
        // still leaves the host marked closed.
        _opened = false;

        LogUtils.LogEvent(_eventsWriter, _hostLogEventFactory.GetStopServiceEvent());
    }

    #endregion
}
