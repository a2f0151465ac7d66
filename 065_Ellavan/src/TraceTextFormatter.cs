/*
 * Fills one format string with the current managed thread id, the local time and the content to
 * build trace text, and collapses runs of spaces.
 */
using System.Threading;
using System;

internal static class TraceTextFormatter
{
    internal static string FormatLogMessage(string content)
    {
        return string.Format(
            ResourceStrings.Lookup(1475276746),
            Thread.CurrentThread.ManagedThreadId,
            DateTime.Now,
            content);
    }

    internal static string FormatLogEntry(string content)
    {
        return string.Format(
            ResourceStrings.Lookup(1475276746),
            Thread.CurrentThread.ManagedThreadId,
            DateTime.Now.ToString(ResourceStrings.Lookup(1475276778)),
            content);
    }

    /// <summary>
    /// Runs of spaces become one space.
    /// </summary>
    internal static string DeleteDoubleSpaces(string content)
    {
        // Null stays null. "a   b" becomes "a b", and tabs are untouched.
        return content == null ? null : System.Text.RegularExpressions.Regex.Replace(content, " {2,}", " ");
    }
}
