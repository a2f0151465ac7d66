/*
 * Extends the common background task manager with disposal and further operations: scheduling
 * default data collection, nullable status queries for default and synchronization collection,
 * checking and triggering agent deployment, and waiting for initialization.
 */
namespace Ellavan.Spa.Services.SpaService.Tasks.BackgroundTaskManager
{
   using Interfaces;
   using System;

   using Ellavan.Spa.Common;

   public interface IBackgroundTaskManager : Common.Core.Tasks.IBackgroundTaskManager, IDisposable
   {
      ChangeSummaryReportParameters ScheduleDefaultDataCollectionTask(TimeSpan dueTime, bool forceUpdateConfiguration);

      Common.Core.Tasks.TaskStatus? GetDefaultDataCollectionTaskStatus();

      Common.Core.Tasks.TaskStatus? GetSynchronizationDataCollectionTaskStatus();

      bool IsAgentDeploying();

      void DeployAgentIfNeeded(CancellationToken token);

      bool WaitForInitializationTaskExecution();

      bool IsCustomDefaultDataCollectionTaskExists();
   }
}
