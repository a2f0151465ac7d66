/*
 * Gives the background task manager its helpers: it schedules tasks while tracking them in a
 * reference-counted wrapper collection, prunes finished tasks and runs the task collector, and
 * logs background and configuration task failures. GetParameters copies values from an
 * IInitializationData created by the factory. It then builds event writers, a health provider
 * proxy and an audit archive manager on top of those values, and DisposeParameters releases the
 * two disposable pieces it builds. If building fails partway, GetParameters disposes what exists
 * and rethrows, so callers get either a complete Parameters or an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Collections;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Threading;
using Ellavan.Spa.Core.AuditArchive;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.Interfaces;
using Task = Ellavan.Spa.Common.Task;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using ServiceHelper = Ellavan.Spa.Core.Services.ServiceHelper;

namespace Ellavan.Spa.Services.SpaService.Tasks.BackgroundTaskManager
{
	static partial class BackgroundTaskManagerHelper
	{
        #region Static Fields

        private static readonly ILog log = LogManager.GetCurrentClassLogger();
        
        #endregion Static Fields
        
        #region Public methods

        /// <summary>
        /// Schedule task.
        /// </summary>
        /// <param name="task">Task.</param>
        /// <param name="wrappers">Wrappers collection.</param>
        /// <param name="scheduler">Scheduler.</param>
        public static void ScheduleTaskCore(Task task, ReferenceCountWrapperCollection<Task> wrappers, ITaskScheduler scheduler)
		{
			// The using block disposes the wrapper on every exit path. The scheduler receives what
			// Detach returns, not the wrapper itself.
			using (var wrapper = WrappersHelper.CreateResourceWrapper(task))
			{
				// The task is added to the tracked collection before it is handed to the
				// scheduler, so it is already tracked when it starts to run.
				wrappers.Add(wrapper.Get());
				scheduler.Execute(wrapper.Detach(), false);
			}
		}

		/// <summary>
		/// Wait for finished tasks.
		/// </summary>
		/// <param name="wrappers">Wrappers collection.</param>
		/// <param name="finishedTasks">Finished tasks.</param>
		/// <param name="timeout">Timeout.</param>
		public static void WaitForFinishedTasks(ReferenceCountWrapperCollection<Task> wrappers, IEnumerable<ResourceWrapper<Task>> finishedTasks, TimeSpan timeout)
		{
			// A HashSet gives constant-time lookups in the removal predicate. Example: finished A
			// and B against tracked A, B and C leave only C tracked before the collector runs.
			var tasksToRemove = finishedTasks.Select(i => i.Get()).ToHashSet();
			wrappers.RemoveWhere(tasksToRemove.Contains);
			// The collector runs with the caller's timeout over the pruned collection.
			BackgroundTaskManagerHelper.RunTaskCollector(wrappers, timeout);
		}

		/// <summary>
		/// Wait and run synchronized task handler error.
		/// </summary>
		/// <param name="exception">Exception.</param>
		public static void WaitAndRunSynchronizedTaskHandlerError(Exception exception)
		{
			// Logs and returns without rethrowing.
			log.Error("Background task failed.", exception);
		}

		/// <summary>
		/// Wait and run configuration task handler error.
		/// </summary>
		/// <param name="exception">Exception.</param>
		public static void WaitAndRunConfigurationTaskHandlerError(Exception exception)
		{
			log.Error("Configuration task failed.", exception);
		}

        /// <summary>
        /// Gets default timer task scheduler.
        /// </summary>
        public static ITimerTaskScheduler GetDefaultTimerTaskScheduler()
        {
            return TimerTaskScheduler.GetImmediateStartScheduler();
        }

        /// <summary>
        /// Gets SharePoint service provider.
        /// </summary>
        /// <param name="managedObjectConfiguration">Managed object configuration.</param>
        public static Core.Services.ISharePointServiceProvider GetSharePointServiceProvider(IManagedObjectConfiguration managedObjectConfiguration)
        {
            return ServiceHelper.GetSharePointServiceProvider(managedObjectConfiguration);
        }

        #region GetParameters

        /// <summary>
        /// Gets task parameters.
        /// </summary>
        /// <param name="paramsFactory">Parameters factory.</param>
        /// <param name="token">Cancellation token.</param>
        public static Parameters GetParameters(ICreationPolicy<IInitializationData> paramsFactory, CancellationToken token)
        {
            // Nothing copied from data is checked for null here. A null CacheDataManager fails
            // inside the try below, which triggers cleanup.
            var data = paramsFactory.Create();

            // Plain values are copied outside the try because nothing here needs cleanup if it
            // fails.
            var parameters = new Parameters
            {
                ManagedObjectConfiguration = data.ManagedObjectConfiguration,
                ConsoleConfiguration = data.ConsoleConfiguration,
                CacheDataManager = data.CacheDataManager,
                ManagedObject = data.ManagedObject,
                GetItemValueFunc = data.GetItemValueFunc,
                LicenseManager = data.LicenseManager,
                ItemKey = data.ItemKey,
                HostConfigurationManager = data.HostConfigurationManager
            };

            // From here on, objects that own resources are created. Any exception disposes what
            // exists so far and is rethrown unchanged.
            try
            {
                parameters.EventWriters = new EventFileWriterHolder(
                    data.AuditEventWriter,
                    data.SecurityEventWriter,
                    new SharePointEventFileWriter<ViewEvent, CustomSharePointEvent>
                    {
                        EventFileWriter = data.ViewEventWriter,
                        Cache = data.CacheDataManager.GetViewEventCacheManager()
                    });

                // The proxy wraps the provider from data and excludes the two listed event IDs.
                // This proxy, not the raw provider, is passed to everything built below, and it is
                // what DisposeParameters disposes.
                parameters.HealthProvider = new HealthProviderProxy(data.HealthProvider) 
                {
                    CustomExcludeEvents = new HashSet<int> { 2013, 2012 }
                };
                var saveErrorHandlerFactory = AuditArchiveHelper.GetSaveErrorHandlerFactory(
                    parameters.ConsoleConfiguration, 
                    parameters.HealthProvider);
			
                // The copier factory is given a WaitPolicy over the cancellation token's wait
                // handle. Locking uses a monitor-based multithreaded model, and the culture is
                // fixed to invariant.
                var managerParams = new AuditArchiveManagerParams(
                    data.AuditArchiveDataFactory, 
                    parameters.ConsoleConfiguration, 
                    saveErrorHandlerFactory, 
                    AuditArchiveManagerParams.GetDefaultAuditArchiveCopierFactory(
                        parameters.ManagedObject, 
                        parameters.GetItemValueFunc,
                        parameters.ConsoleConfiguration,
                        new WaitPolicy(token.WaitHandle), 
                        parameters.HealthProvider),
                    parameters.HealthProvider,
                    new MultithreadedModel<MonitorResourceLock>(),
                    CultureInfo.InvariantCulture,
                    new DataSetCustomReader(new LogEventFactory()));

                // Assigned last, so if the constructor throws, AuditArchiveManager is still null
                // and only the health proxy is disposed.
                parameters.AuditArchiveManager = new AuditArchiveManager(managerParams);
                return parameters;
            }
            catch
            {
                DisposeParameters(parameters);
                throw;
            }
        }
        
        #endregion GetParameters

        #region DisposeParameters

        /// <summary>
        /// Dispose background work parameters.
        /// </summary>
        /// <param name="parameters">Parameters.</param>
        public static void DisposeParameters(Parameters parameters)
        {
            // Null-conditional calls let this run on partially built parameters.
            parameters.AuditArchiveManager?.Dispose();
            // The archive manager is disposed before the health provider it was given, so it does
            // not outlive a disposed dependency.
            parameters.HealthProvider?.Dispose();
        }

        #endregion DisposeParameters

        #endregion Public methods
    }
}
