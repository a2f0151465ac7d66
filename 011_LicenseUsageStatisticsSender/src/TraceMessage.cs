/// <summary>
/// Trace messages of the program's steps.
/// </summary>
internal sealed class TraceMessage
{
    public static readonly TraceMessage WatchdogManagerThreadStarted = new TraceMessage("The watchdog manager thread has started.");

    public static readonly TraceMessage WatchdogManagerThreadStoped = new TraceMessage("The watchdog manager thread has stopped.");

    public static readonly TraceMessage ChangeReporterConfiguratorCreating = new TraceMessage("Creating the change reporter configurator...");

    public static readonly TraceMessage ChangeReporterConfiguratorCreated = new TraceMessage("The change reporter configurator has been created.");

    private TraceMessage(string eventDescriptionMessage)
    {
        EventDescriptionMessage = eventDescriptionMessage;
    }

    public string EventDescriptionMessage { get; }
}
