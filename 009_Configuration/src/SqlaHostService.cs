/*
 * Runs the SQLA host as a Windows service that starts and stops a status-tracking manager, a
 * status monitor and a data classification service. OnStart hands startup to a new thread, while
 * OnStop and OnShutdown both call StopService. StartService sets up logging and the event log
 * listener first, because the manager's event writer and the data classification processor are
 * built on that listener. Startup and shutdown take the same lock, so a stop that arrives during
 * startup waits for startup to finish. Each phase runs inside WriteTraceInformation, which traces
 * any failure and does not rethrow it.
 */
using System;

using System.ComponentModel;

using System.ServiceProcess;

using System.Threading;

using Ellavan.AuditCore;
using Ellavan.Common.Logger;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Manager;
using Ellavan.Common.Sit.Status.EventViewer;
using Ellavan.Common.Sit.Tracer;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.ErrorReporting.Common;
using Ellavan.SQLA.Common.Services.DataClassification;
using Ellavan.SQLA.DataClassification;
using Ellavan.Common.Sit.Status;
using Ellavan.SQLA.Sit;
using Ellavan.SQLA.Sit.Common;
using Ellavan.SQLA.Sit.Manager;
using SqlaServiceHost.Configuration;
using Ellavan.SQLA.Helper.CS.Helpers;

sealed class SqlaHostService : ServiceBase
{
    private readonly string eventSourceName = "SQLA";
    /// <summary>
    /// StartService and StopService both lock on this, so their bodies never run at the same time.
    /// </summary>
    private readonly object managerStopLockObject = new object();
    /// <summary>
    /// Passed to the manager's Stop during StopService.
    /// </summary>
    private readonly TimeSpan managerStopTimeOut = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Both stay null until StartService reaches them, so the stop path reaches them through
    /// null-conditional calls.
    /// </summary>
    private ISitServiceHost manager;
    private StatusMonitor watcher;

    private IEventMessageFactory eventMessageFactory;
    private EventLogListener eventLogListener;

    private DataClassificationService dataClassificationService;
    private DataClassificationProcessor dataClassificationProcessor;

    private IContainer components;

    public SqlaHostService()
    {
        ConfigureComponent();

        // Without these flags the service control manager would not deliver OnStop and OnShutdown.
        this.CanStop = true;
        this.CanShutdown = true;
    }

    protected override void OnStart(string[] args)
    {
        // Startup runs on its own thread so OnStart returns at once. Errors are traced by
        // WriteTraceInformation and do not fail the start request.
        var taskThread = new System.Threading.Thread(StartService);
        taskThread.Start();
    }

    protected override void OnStop()
    {
        this.WriteTraceInformation(this.StopService, "Stopping");
    }

    protected override void OnShutdown()
    {
        this.WriteTraceInformation(this.StopService, "Service shutting down");
    }

    private void StartService()
    {
        lock (this.managerStopLockObject)
        {
            // This call comes before the trace-wrapped block, so an exception here is not caught
            // by WriteTraceInformation.
            LoggingSetup.RegisterDirectoryListener();
            this.WriteTraceInformation(() =>
            {
                // If the section cannot be read, null is passed as the logger configuration.
                LoggingSetup.ApplyLoggerConfig(LoggingSetup.ReadConfigSection()?.LoggerConfiguration);
                //init eventViewer
                this.eventMessageFactory = EventMessageFactory.GetInstance();
                // The listener must exist before CreateServicesManager, because
                // CreateEventViewerWriter wraps it, and before the started event is written.
                this.eventLogListener = new EventLogListener(this.eventMessageFactory);
                this.WriteServiceStartedEvent();
                this.manager = this.CreateServicesManager();
                this.manager.Start();
                // The watcher is built from the calculator of the manager that has just started.
                this.watcher = new StatusMonitor(this.manager.GetStatusCalculator());
                this.watcher.Start2();
                // With this nested wrapper, a data classification failure is traced on its own,
                // and the outer action still logs completion.
                this.WriteTraceInformation(() => this.StartDataClassificationService(this.eventLogListener), StringLookup.bs(-347480916));
            }, StringLookup.bs(-347480912));
        }
    }

    private ISitServiceHost CreateServicesManager()
    {
        // Manager products come from a deferred factory. The tracer, config server and event
        // writer are each wrapped in creation policies.
        return new SitService(new FunctionCreationPolicy<SitServiceProducts>(() =>
        {
            var tracer = FunctionCreationPolicy.Create<string, ITracer>(categoryName => new SitTracer(categoryName));

            // The status delay is the configured throttling interval in milliseconds. If the
            // section, element or value is missing, it is 60*60*1000 = 3,600,000 ms, which is one
            // hour.
            return new SqlaSitManagerServiceFactory(
                tracer,
                FunctionCreationPolicy.Create<IConfigServer>(() => ConfigServerFactory.GetInstance()),
                FunctionCreationPolicy.Create<ISitEventWriter>(this.CreateSitEventWriter),
                ConfigurationHelper.CheckSqlaSitItemTypes,
                ignoreUnknownStatuses: false,
                delayStatusesCalculation: TimeSpan.FromMilliseconds(LoggingSetup.ReadConfigSection()?.ErrorsThrottling?.ThrottlingInterval ?? 60 * 60 * 1000)).Create();
        }));
    }

    private ISitEventWriter CreateSitEventWriter()
    {
        return this.CreateEventViewerWriter();
    }

    private ISitEventWriter CreateEventViewerWriter()
    {
        // This reads eventMessageFactory and eventLogListener, which StartService assigns before
        // it creates the manager.
        var omitList = new EventOmitList(this.eventMessageFactory);
        return new SitEventWriter(this.eventLogListener, omitList);
    }

    private void StartDataClassificationService(IEventListener eventListener)
    {
        this.dataClassificationProcessor = new DataClassificationProcessor(eventListener);
        this.dataClassificationService = new DataClassificationService(this.dataClassificationProcessor);
        // The service opens with a 5-second timeout.
        this.dataClassificationService.Open(TimeSpan.FromSeconds(5));
    }

    private void StopDataClassificationService()
    {
        // Null-conditional calls cover a stop that comes before startup created these objects. The
        // service closes before the processor stops, each with a 5-second timeout.
        this.dataClassificationService?.Close(TimeSpan.FromSeconds(5));
        this.dataClassificationProcessor?.Stop(TimeSpan.FromSeconds(5));
    }

    private void StopService()
    {
        lock (this.managerStopLockObject)
        {
            // Data classification stops first, in its own wrapper, so a failure there does not
            // skip the manager shutdown below.
            this.WriteTraceInformation(this.StopDataClassificationService, "Service shutdown");

            // Cancellation is signalled before the watcher is torn down and before the manager is
            // asked to stop.
            this.manager?.GetCancellationSource().Cancel();
            this.watcher?.Stop();
            this.watcher?.Dispose();
            this.manager?.Stop(this.managerStopTimeOut);
            // The stopped event is written last, once the manager's Stop has returned.
            this.WriteEventInformation();
        }
    }

    /// <summary>
    /// Traces a start line, runs the action, then traces a completed line. Any exception is traced
    /// as an error instead, so the completed line is skipped and the caller carries on.
    /// </summary>
    private void WriteTraceInformation(Action action, string actionName)
    {
        try
        {
            var startInfo = $"Action {actionName} started";
            System.Diagnostics.Trace.TraceInformation(startInfo);
            action();
            var endInfo = $"Action {actionName} completed";
            System.Diagnostics.Trace.TraceInformation(endInfo);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.TraceError($"Problem in invoking action {actionName}, exception {ex}");
        }
    }

    private void ConfigureComponent()
    {
        this.components = new Container();
        this.ServiceName = "SqlaServiceHost";
    }

    private void WriteServiceStartedEvent()
    {
        // Type 0 with the ServiceStarted id and the event source name as its only parameter. The
        // write is skipped if the listener was never created.
        var ev = new Event()
        {
            Type = 0,
            LorveraEventId = LorveraEventId.ServiceStarted,
            ManagedObject = string.Empty,
            Parameters = new string[] { this.eventSourceName }
        };
        this.eventLogListener?.WriteEvent(ev);
    }

    private void WriteEventInformation()
    {
        // Same shape as the started event, but with the ServiceStopped id.
        var ev = new Event()
        {
            Type = 0,
            LorveraEventId = LorveraEventId.ServiceStopped,
            ManagedObject = string.Empty,
            Parameters = new string[] { this.eventSourceName }
        };
        this.eventLogListener?.WriteEvent(ev);
    }

    protected override void Dispose(bool disposing)
    {
        // Components are released only when disposing explicitly, not from a finalizer.
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }

        base.Dispose(disposing);
    }
}
