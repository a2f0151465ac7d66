/*
 * Writes timestamped lines to a service log file beside the executing assembly. Once the
 * characters written since the last rotation exceed a limit, the file is rotated into numbered
 * backup copies. The static constructor fixes the paths, rotates any existing log at start-up and
 * builds the line prefix, and the setters change limits and switches at run time. Writes are
 * serialized by a mutex, and every file error is swallowed so writing a line never throws.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;

/// <summary>
/// Service log with backups rotation
/// </summary>
static class Logger
{
    private static readonly string logDirectory;
    private static readonly string logFilePath;
    private static readonly string backupFilePattern;
    private static Mutex logMutex;
    private static bool enabled;
    private static bool kernelLogEnabled;
    private static string linePrefix;
    private static string linePrefixPattern;
    private static int writtenSize;
    private static int maxLogSize;
    private static int backupsCount;

    static Logger()
    {
        logDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + StringDecoder.ResolveString(-1547223258);
        logFilePath = logDirectory + StringDecoder.ResolveString(-1547223083);
        backupFilePattern = logDirectory + StringDecoder.ResolveString(-1547223089);
        // An unnamed mutex, so it serializes writers within this process only.
        logMutex = new Mutex(false);
        enabled = true;
        linePrefixPattern = StringDecoder.ResolveString(-1547223064);
        // Default limit of 8 MiB counted in characters, and 10 backups, both changeable by the
        // setters.
        maxLogSize = 8388608;
        backupsCount = 10;

        int processId = 0;
        // If the process id cannot be read, the start-up rotation is skipped as well and the
        // prefix uses 0.
        try
        {
            processId = Process.GetCurrentProcess().Id;
            RotateLogs();
        }
        catch { }

        // The prefix is used again as a format string in Write, where it is filled with the thread
        // id.
        linePrefix = string.Format(CultureInfo.InvariantCulture, linePrefixPattern, processId);
    }

    internal static void SetEnabled(bool value)
    {
        enabled = value;
    }

    /// <summary>
    /// Move the current log to the backups and start a new one
    /// </summary>
    private static void RotateLogs()
    {
        try
        {
            // The counter is reset because the current file is emptied below.
            writtenSize = 0;
            if (!Directory.Exists(logDirectory))
                Directory.CreateDirectory(logDirectory);

            // Runs from the highest index down so each backup is copied onward before it is
            // overwritten. With 10 backups, index 8 goes to 9, then 7 to 8, down to 0 to 1, and
            // the old backup 9 is replaced. Files are copied, not moved.
            for (int index = backupsCount - 2; index >= 0; index--)
            {
                string targetFile = string.Format(CultureInfo.InvariantCulture, backupFilePattern, index + 1);
                string sourceFile = string.Format(CultureInfo.InvariantCulture, backupFilePattern, index);
                if (File.Exists(sourceFile))
                    File.Copy(sourceFile, targetFile, true);
            }

            // The current log then becomes backup 0 and is truncated; with no backups it is only
            // truncated.
            if (backupsCount > 0 && File.Exists(logFilePath))
                File.Copy(logFilePath, string.Format(CultureInfo.InvariantCulture, backupFilePattern, 0), true);

            File.WriteAllText(logFilePath, string.Empty);
        }
        catch { }
    }

    internal static void SetKernelLogEnabled(bool value)
    {
        kernelLogEnabled = value;
    }

    internal static bool IsKernelLogEnabled()
    {
        return kernelLogEnabled;
    }

    internal static void SetMaxLogSize(int size)
    {
        if (size > 0)
            maxLogSize = size;
    }

    internal static void SetBackupsCount(int count)
    {
        // Values of zero or less are ignored, and anything above 1000 is capped at 1000.
        if (count > 0)
        {
            if (count > 1000)
            {
                backupsCount = 1000;
                return;
            }
            backupsCount = count;
        }
    }

    internal static void Write(string source, string message)
    {
        int threadId = Thread.CurrentThread.ManagedThreadId;
        if (enabled)
        {
            logMutex.WaitOne();
            try
            {
                string line = StringDecoder.ResolveString(-1547223166) + DateTime.Now.ToString(StringDecoder.ResolveString(-1547223113)) + StringDecoder.ResolveString(-1547227051) + source + StringDecoder.ResolveString(-1547227067) + message + StringDecoder.ResolveString(-1547227020);
                // Counts the characters of the line without the prefix, and rotation happens after
                // appending, so the file can pass the limit by one line.
                writtenSize += line.Length;

                if (!Directory.Exists(logDirectory))
                    Directory.CreateDirectory(logDirectory);

                File.AppendAllText(logFilePath, string.Format(CultureInfo.InvariantCulture, linePrefix, threadId) + line);

                if (writtenSize > maxLogSize)
                    RotateLogs();
            }
            catch { }
            // Released after the catch, so a failed write does not leave the mutex held.
            logMutex.ReleaseMutex();
        }
    }

    /// <summary>
    /// This and the following wrappers all forward to Write unchanged.
    /// </summary>
    internal static void WriteLog(string source, string message)
    {
        Write(source, message);
    }

    internal static void QuickLog(string source, string message)
    {
        Write(source, message);
    }

    internal static void LogEvent(string source, string message)
    {
        Write(source, message);
    }

    internal static void Error(string source, string message)
    {
        Write(source, message);
    }

    /// <summary>
    /// Writes to the service log and to the Application event log under the given source.
    /// </summary>
    internal static void LogErrorToEventLog(string source, string message)
    {
        Write(source, message);
        try
        {
            // Any exception from writing the event log entry is ignored; the service log write is
            // attempted first and does not depend on it.
            EventLog.WriteEntry(source, message, EventLogEntryType.Error);
        }
        catch { }
    }
}
