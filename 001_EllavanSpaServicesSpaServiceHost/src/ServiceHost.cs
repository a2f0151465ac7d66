/*
 * Hosts the background task manager. On open it starts the tasks after the base open and then
 * writes a service start event. On close it stops the tasks within the timeout before the base
 * close and then writes a stop event.
 */
using System;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Services;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Logging;

namespace Ellavan.Spa.Services.SpaServiceHost
{
    internal sealed class ServiceHost : Host
    {
        private readonly IBackgroundTaskManager _backgroundTaskManager;
        private readonly IDataSetWriter<LogEventInfo> _eventLog;

        public ServiceHost(IBackgroundTaskManager backgroundTaskManager, IDataSetWriter<LogEventInfo> eventLog)
        {
            _backgroundTaskManager = backgroundTaskManager;
            _eventLog = eventLog;
        }

        protected override void OpenCore()
        {
            base.OpenCore();

            _backgroundTaskManager.Start();

            LogUtils.LogEvent(_eventLog, HostEventsHelper.GetCommonStartServiceEvent());
        }

        protected override void CloseCore(TimeSpan timeout)
        {
            // The tasks stop before the base close, the reverse of the open order. The stop event
            // is logged only after both steps finish.
            _backgroundTaskManager.Stop(timeout);

            base.CloseCore(timeout);

            LogUtils.LogEvent(_eventLog, HostEventsHelper.GetCommonStopServiceCommonEvent());
        }
    }
}
