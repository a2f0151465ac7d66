using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Services.SpaService.Tasks.BackgroundTaskManager;

namespace Ellavan.Spa.Services.SpaService.BackgroundTaskManager
{
    /// <summary>
    /// The periodic runs the Schedule*Task methods hand to their timers: each runs its task once,
    /// failures logged by the task's handler, and schedules the next run (none once stopping).
    /// </summary>
    internal sealed partial class BackgroundTaskManager
    {
        private void DoSynchronizeEvents()
        {
            try
            {
                ActionHelper.ExecuteNoThrowFunction<bool>(
                    () => TryWaitAndRunSynchronizedTask(parametersValue.Get().HealthProvider, true),
                    BackgroundTaskManagerHelper.WaitAndRunSynchronizedTaskHandlerError,
                    false,
                    ExceptionHelper.OperationCanceledExceptionType);
            }
            finally
            {
                ScheduleSynchronizeEventsTask();
            }
        }

        private void DoConfigurationSynchronization()
        {
            try
            {
                ActionHelper.ExecuteNoThrowFunction<bool>(
                    () => TryWaitAndRunConfigurationTask(true, false, parametersValue.Get().HealthProvider),
                    BackgroundTaskManagerHelper.WaitAndRunConfigurationTaskHandlerError,
                    false,
                    ExceptionHelper.OperationCanceledExceptionType);
            }
            finally
            {
                ScheduleConfigurationSynchronizationTask();
            }
        }
    }
}
