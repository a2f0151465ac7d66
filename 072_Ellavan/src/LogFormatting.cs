/*
 * Builds log lines by filling one resource-loaded format string with the current managed thread
 * id, the local time and the message. FormatLogEntry first renders the time as text using a second
 * resource-loaded format.
 */
using System;
using System.Threading;

internal static class LogFormatting
{
    internal static string FormatLogMessage(string message)
    {
        return string.Format(ResourceStringLoader.GetString(1030581417), Thread.CurrentThread.ManagedThreadId, DateTime.Now, message);
    }

    internal static string FormatLogEntry(string message)
    {
        var utcNow = DateTime.Now;
        return string.Format(ResourceStringLoader.GetString(1030581417), Thread.CurrentThread.ManagedThreadId, utcNow.ToString(ResourceStringLoader.GetString(1030581385)), message);
    }
}
