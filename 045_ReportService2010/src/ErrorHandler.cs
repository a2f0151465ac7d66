using System;
using System.Diagnostics;

/// <summary>
/// What a command does with a failure it can go on after.
/// </summary>
internal enum ErrorFlags
{
    /// <summary>The failure is passed on to the caller.</summary>
    Propagate,
    /// <summary>The failure is logged and written to the event log, and the work goes on.</summary>
    Suppress
}

/// <summary>
/// Decides by its flags whether a failure is passed on; one it keeps is logged and written as its event,
/// with the message formatted from the arguments.
/// </summary>
internal sealed class ErrorHandler
{
    private readonly ErrorFlags flags;

    private readonly EventLogWriter.EventId eventId;

    private readonly string message;

    public ErrorHandler(ErrorFlags flags, EventLogWriter.EventId eventId, string message)
    {
        this.flags = flags;
        this.eventId = eventId;
        this.message = message;
    }

    public ErrorFlags GetFlags()
    {
        return flags;
    }

    /// <summary>
    /// Returns false when the failure is to be passed on, true when it was handled here.
    /// </summary>
    public bool HandleException(Exception exception, object[] args)
    {
        if (flags == ErrorFlags.Propagate)
        {
            return false;
        }
        string text = string.Format(message, args);
        Log.LogError(new object[] { text, exception });
        EventLogWriter.WriteEntries(new EventLogWriter.EventDefinition(EventLogWriter.EventCategory.General, eventId, EventLogEntryType.Error), new object[] { text, exception.Message });
        return true;
    }
}
