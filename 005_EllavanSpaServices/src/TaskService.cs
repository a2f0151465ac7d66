/*
 * Fronts the host's background task manager as a WCF service: scheduling and agent-deployment
 * queries are forwarded unchanged, while status queries convert the manager's common task status
 * into the service's TaskStatus and keep null as no status. The default-collection status also
 * folds in whether a custom collection task exists. The manager comes from the serving host's
 * parameters or is injected through the second constructor.
 */
namespace Ellavan.Spa.Services
{
   using global::Common.Logging;
   using Common.Services;
   using Interfaces;
   using Ellavan.Spa.Services.SpaService.Tasks.BackgroundTaskManager;

   using CoreTypeConverter = Ellavan.Spa.Core.Services.TypeConverter;

   using System;

    /// <summary>
    /// Attaches ErrorHandler with the default log manager, naming ServerRuntimeException as its
    /// default exception type.
    /// </summary>
    [ErrorHandlerBehavior(typeof(ErrorHandler<Common.DefaultLogManager>), DefaultExceptionType = typeof(ServerRuntimeException))]
    public class TaskService : ITaskService, IPingService
    {
        private static readonly ILog log = LogManager.GetCurrentClassLogger();
        private readonly IBackgroundTaskManager taskManager;

        /// <summary>
        /// WCF makes the service per call: the task manager is the serving host's.
        /// </summary>
        public TaskService() : this(GetTaskManager(System.ServiceModel.OperationContext.Current))
        {
        }

        /// <summary>
        /// Takes the manager directly, so the service can be built without an OperationContext.
        /// </summary>
        public TaskService(IBackgroundTaskManager taskManager)
        {
            this.taskManager = taskManager;
        }

        public ChangeSummaryReportParameters ScheduleDefaultDataCollectionTask(TimeSpan dueTime, bool forceUpdateConfiguration)
        {
            return this.taskManager.ScheduleDefaultDataCollectionTask(dueTime, forceUpdateConfiguration);
        }

        public TaskStatus? GetDefaultDataCollectionTaskStatus()
        {
            Common.Core.Tasks.TaskStatus? externalStatus = this.taskManager.GetDefaultDataCollectionTaskStatus();

            // An existing custom default collection task turns a null or Completed status into
            // Running; for example Completed plus a custom task returns Running, while null with
            // no custom task returns null.
            if ((externalStatus == null || externalStatus == Common.Core.Tasks.TaskStatus.Completed) && this.taskManager.IsCustomDefaultDataCollectionTaskExists())
            {
                externalStatus = Common.Core.Tasks.TaskStatus.Running;
            }

            if (!externalStatus.HasValue)
            {
                return null;
            }

            return CoreTypeConverter.Convert(externalStatus.Value);
        }

        public TaskStatus? GetSynchronizationTaskStatus()
        {
            var status = this.taskManager.GetSynchronizationDataCollectionTaskStatus();
            if (status.HasValue)
            {
                return CoreTypeConverter.Convert(status.Value);
            }
            return null;
        }

        private static IBackgroundTaskManager GetTaskManager(System.ServiceModel.OperationContext context)
        {
            return SpaService.CustomServiceHostBase.GetParameters(context, true).TaskManager;
        }

        public bool IsAgentDeploying()
        {
           return this.taskManager.IsAgentDeploying();
        }

        void IPingService.Ping()
        {
            log.Trace("Ping Method Called");
        }
    }
}
