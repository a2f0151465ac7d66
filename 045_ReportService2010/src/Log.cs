/*
 * Static logger that formats each entry as a prefix built from Fields, the current indent and the
 * message, and sends it to every writer in Writers. LogScope writes an entry line, indents
 * everything logged inside it, and writes an exit line on Dispose. Writers, Fields and indent are
 * shared static state, so writers and fields must be added before logging. While Writers is empty,
 * entries are dropped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

internal static partial class Log
{
    internal sealed class ConsoleLogWriter : ILogWriter
    {
        public ConsoleLogWriter()
        {
            // This sets the console encoding for the whole process, not only for this writer.
            Console.OutputEncoding = Encoding.UTF8;
        }

        public void Dispose()
        {
        }

        public void Write(string message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(StringResolver.GetString(-1851572029));
            }
            Console.WriteLine(message);
        }
    }

    /// <summary>
    /// Meant for using blocks: nested scopes must be disposed in reverse order of creation to keep
    /// the indent balanced.
    /// </summary>
    internal sealed class LogScope : IDisposable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private LogLevel level;

        /// <summary>
        /// CallerMemberName fills in the calling member when the name is omitted. An explicit null
        /// still throws.
        /// </summary>
        public LogScope([System.Runtime.CompilerServices.CallerMemberName] string name = null, LogLevel level = LogLevel.Info)
        {
            if (name == null)
            {
                throw new ArgumentNullException(StringResolver.GetString(-1851572000));
            }
            SetName(name);
            SetLevel(level);
            // The entry line is written before indenting and the exit line after unindenting, so
            // both sit at the outer level.
            WriteEntry(GetLevel(), StringResolver.GetString(-1851572073) + GetName());
            IncreaseIndent();
        }

        public string GetName()
        {
            return name;
        }

        private void SetName(string value)
        {
            name = value;
        }

        public LogLevel GetLevel()
        {
            return level;
        }

        private void SetLevel(LogLevel value)
        {
            level = value;
        }

        public void Dispose()
        {
            DecreaseIndent();
            WriteEntry(GetLevel(), StringResolver.GetString(-1851572034) + GetName());
        }
    }

    internal sealed class FileLogWriter : ILogWriter
    {
        private readonly FileStream stream;

        public FileLogWriter(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(StringResolver.GetString(-1851571978));
            }
            // FileMode.Append creates a missing file and writes at its end. FileShare.ReadWrite
            // lets other handles open the same file.
            stream = File.Open(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
        }

        public void Dispose()
        {
            stream.Dispose();
        }

        public void Write(string message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(StringResolver.GetString(-1851571987));
            }
            byte[] bytes = Encoding.UTF8.GetBytes(message + Environment.NewLine);
            stream.Write(bytes, 0, bytes.Length);
            // Flushing after every message pushes it out of the stream's buffer even if Dispose is
            // never called.
            stream.Flush();
        }
    }

    internal interface ILogWriter : IDisposable
    {
        void Write(string message);
    }

    /// <summary>
    /// Log never disposes these writers. Their owner must do so.
    /// </summary>
    public static readonly List<ILogWriter> Writers = new List<ILogWriter>();

    private static readonly StringBuilder indent = new StringBuilder();

    /// <summary>
    /// Order here sets field order in the prefix. An empty list gives an empty prefix.
    /// </summary>
    public static readonly List<LogField> Fields = new List<LogField>();

    public static bool HasWriters()
    {
        return Writers.Count > 0;
    }

    private static void WriteEntry(LogLevel level, string message)
    {
        foreach (ILogWriter item in Writers)
        {
            // The prefix is rebuilt for each writer, so the Timestamp for one entry can differ
            // slightly between writers.
            item.Write(string.Format(StringResolver.GetString(-1851572056), (object)BuildPrefix(level), (object)indent.ToString(), (object)message));
        }
    }

    private static void WriteEntry(LogLevel level, object message)
    {
        // Convert.ToString turns a null message into an empty string instead of throwing.
        WriteEntry(level, Convert.ToString(message));
    }

    private static void WriteEntry(LogLevel level, object[] messages)
    {
        // Each element becomes its own entry with its own prefix. A null array throws in the loop.
        foreach (object item in messages)
        {
            WriteEntry(level, item);
        }
    }

    public static void LogInfo(object message)
    {
        WriteEntry(LogLevel.Info, message);
    }

    public static void LogInfo(object[] messages)
    {
        WriteEntry(LogLevel.Info, messages);
    }

    public static void LogWarning(object message)
    {
        WriteEntry(LogLevel.Warning, message);
    }

    public static void LogWarning(object[] messages)
    {
        WriteEntry(LogLevel.Warning, messages);
    }

    public static void LogError(object message)
    {
        WriteEntry(LogLevel.Error, message);
    }

    public static void LogError(object[] messages)
    {
        WriteEntry(LogLevel.Error, messages);
    }

    public static void LogDebug(object message)
    {
        WriteEntry(LogLevel.Debug, message);
    }

    public static void LogDebug(object[] messages)
    {
        WriteEntry(LogLevel.Debug, messages);
    }

    private static void IncreaseIndent()
    {
        indent.Append(StringResolver.GetString(-1851572136));
    }

    private static void DecreaseIndent()
    {
        // This removes four characters from the end. Disposing more scopes than were opened leaves
        // too few characters, and StringBuilder.Remove throws ArgumentOutOfRangeException.
        indent.Remove(indent.Length - 4, 4);
    }

    private static string GetLevelName(LogLevel level)
    {
        switch (level)
        {
            case LogLevel.Info:
                return StringResolver.GetString(-1851572145);
            case LogLevel.Warning:
                return StringResolver.GetString(-1851572158);
            case LogLevel.Error:
                return StringResolver.GetString(-1851572103);
            case LogLevel.Debug:
                return StringResolver.GetString(-1851572116);
            default:
                throw new ArgumentOutOfRangeException(nameof(level));
        }
    }

    private static string GetFieldValue(LogField field, LogLevel level)
    {
        switch (field)
        {
            case LogField.ModuleName:
                return Path.GetFileName(Assembly.GetEntryAssembly().Location);
            case LogField.Timestamp:
                // Uses local time formatted with the resolved format string.
                return DateTime.Now.ToString(StringResolver.GetString(-1851572125));
            case LogField.ProcessId:
                return Process.GetCurrentProcess().Id.ToString();
            case LogField.ThreadId:
                return Thread.CurrentThread.ManagedThreadId.ToString();
            case LogField.Level:
                return GetLevelName(level);
            default:
                throw new ArgumentOutOfRangeException(nameof(field));
        }
    }

    private static string BuildPrefix(LogLevel level)
    {
        StringBuilder stringBuilder = new StringBuilder();
        foreach (LogField item in Fields)
        {
            // A separator follows every field value, including the last, so a non-empty prefix
            // ends with a separator.
            stringBuilder.Append(GetFieldValue(item, level) + StringResolver.GetString(-1851572220));
        }
        return stringBuilder.ToString();
    }
}
