/*
 * Exposes the snapshot (state-in-time) operations as a WCF service. Each operation logs its own
 * name at debug level, then fetches the SitInstanceManager from the host parameters of the current
 * operation context and forwards the call to it. Ping only logs. Exceptions are handled by the
 * ErrorHandlerBehavior attribute, which is given ServerRuntimeException as its default exception
 * type.
 */
using Common.Logging;
using Ellavan.Spa.Common.Services;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Services.Interfaces.StateInTime;
using System.Collections.Generic;
using System.ServiceModel;

namespace Ellavan.Spa.Services
{
    /// <summary>
    /// Provides access to the snapshots functionality of Ellavan Auditor - Server
    /// </summary>
    [ErrorHandlerBehavior(typeof(ErrorHandler<Common.DefaultLogManager>), DefaultExceptionType = typeof(ServerRuntimeException))]
    public class StateInTimeService : IStateInTimeService, IPingService
    {
        /// <summary>
        /// A single static logger shared by every service instance.
        /// </summary>
        static readonly ILog Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The manager is looked up on every call through OperationContext.Current, so this only
        /// works while a service operation is running.
        /// </summary>
        private static SpaService.Tasks.SitInstanceManager.SitInstanceManager GetSitInstanceManager()
        {
            SpaService.HostParameters parameters = SpaService.CustomServiceHostBase.GetParameters(OperationContext.Current, true);
            return parameters.SitInstanceManager;
        }

        /// <summary>
        /// Simple ping func 
        /// </summary>
        public void Ping()
        {
            TraceServiceCall("Ping");
            Log.Trace("Service processed ping call");
        }

        public LogEventLevel GetCollectStatusLevel()
        {
            TraceServiceCall("GetCollectStatusLevel");
            // Converts the manager's level to the contract's LogEventLevel.
            Common.Core.Logging.LogEventLevel logLevel = GetSitInstanceManager().GetCollectStatusLevel();
            return Core.Services.TypeConverter.Convert(logLevel);
        }

        /// <summary>
        /// Returns a list of available snapshots
        /// </summary>
        /// <returns>
        /// List of available snapshots
        /// </returns>
        public List<string> GetAvailableSnapshots()
        {
            TraceServiceCall("GetAvailableSnapshots");
            return GetSitInstanceManager().GetAvailableSnapshots();
        }

        public InstanceTaskStates GetTaskState()
        {
            TraceServiceCall("GetTaskState");
            return GetSitInstanceManager().GetTaskState();
        }

        public bool StartCollect(SitConfiguration configuration)
        {
            TraceServiceCall("StartCollect");
            return GetSitInstanceManager().StartCollect(configuration);
        }

        public bool CancelCollect()
        {
            TraceServiceCall("CancelCollect");
            return GetSitInstanceManager().CancelCollect();
        }

        /// <summary>
        /// Writes at Debug level, while Ping also adds its own Trace message.
        /// </summary>
        private void TraceServiceCall(string methodName)
        {
            Log.Debug("Service method " + "called: " + methodName);
        }

    }
}
