/*
 * Wires a trace-based event notifier: the constructor builds an event writer, a trace session
 * configuration, a collector and a registrar in dependency order, and Run starts the registrar
 * before reading traces. The same configuration object serves as the collector's settings and as
 * the position saver handed to callers.
 */
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.EventsLibrary.Trace;
using Ellavan.SQLA.EventsLibrary.TraceConfig;
using Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.ServerSessions.Version2;
using CancellationToken = Ellavan.Spa.Common.CancellationToken;

internal sealed class TraceNotifier : IEventNotifier, INotifier
{
    private readonly IStartable registrar;
    private readonly ITraceCollector traceCollector;
    private readonly ITraceConfigRw traceConfig;

    public TraceNotifier(TaskInfo taskInfo, IHealthProvider healthProvider, ConnectionFactory connectionFactory, CancellationToken cancellationToken)
    {
        // NotifierId reads the static TaskId, which is initialized before any instance constructor
        // runs, so the writer already gets the task id here.
        EventWriter eventWriter = EventWriter.GetEventWriter(healthProvider, taskInfo.ManagedObjectGuid, taskInfo.ManagmentObjectName, taskInfo.ScopeProvider, NotifierId);
        traceConfig = new TraceSessionRw(taskInfo, StringTable.jk(-128504073));
        traceCollector = new TraceCollector(eventWriter, taskInfo, traceConfig, cancellationToken);
        registrar = new EventTraceRegistrar(taskInfo, traceCollector, eventWriter, connectionFactory, cancellationToken);
    }

    public void Run()
    {
        registrar.Start();
        traceCollector.ReadTraces();
    }

    public static readonly string TaskId = StringTable.jk(-128501350);

    public string NotifierId
    {
        get { return TaskId; }
    }

    public IEventCollector GetEventCollector()
    {
        return traceCollector;
    }

    public IPositionSaver GetPositionSaver()
    {
        return traceConfig;
    }
}
