using System;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Ellavan.PEA.Library;

/// <summary>
/// Writes trace output to a file that is closed and opened again once the rotation interval has
/// passed, so the file is not held open between writes for longer than that. New files are
/// created through TraceFileOpener, readable by everyone and fully controlled by administrators.
/// </summary>
internal sealed class RollingFileTraceListener : TraceListener
{
    private readonly string _fileName;
    private readonly ITraceFileOperator _opener = new TraceFileOpener();
    private readonly object _lock = new object();
    private volatile int _rotationIntervalMs = 5000;
    private DateTime _opened = DateTime.MinValue;
    private StreamWriter _writer;

    public RollingFileTraceListener(string fileName)
    {
        _fileName = fileName;
    }

    public void SetRotationInterval(int timeMs)
    {
        _rotationIntervalMs = timeMs;
    }

    public override void Write(string message)
    {
        lock (_lock)
        {
            GetWriter().Write(message);
        }
    }

    public override void WriteLine(string message)
    {
        lock (_lock)
        {
            GetWriter().WriteLine(message);
        }
    }

    public override void Flush()
    {
        lock (_lock)
        {
            _writer?.Flush();
        }
    }

    public override void Close()
    {
        lock (_lock)
        {
            CloseWriter();
        }
    }

    private StreamWriter GetWriter()
    {
        if (_writer == null || (DateTime.UtcNow - _opened).TotalMilliseconds > _rotationIntervalMs)
        {
            CloseWriter();
            var security = new FileSecurity();
            security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.Read, AccessControlType.Allow));
            security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null), FileSystemRights.FullControl, AccessControlType.Allow));
            _writer = new StreamWriter(_opener.OpenTraceFile(_fileName, security)) { AutoFlush = true };
            _opened = DateTime.UtcNow;
        }
        return _writer;
    }

    private void CloseWriter()
    {
        if (_writer != null)
        {
            _writer.Dispose();
            _writer = null;
        }
    }
}
