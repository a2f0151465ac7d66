/*
 * Trace listener that writes to one log file and reopens it periodically. Every writing call goes
 * through CheckLogTime under a single lock, which closes the current writer and opens the file
 * again through NativeFileAccess once the timeout has elapsed or no writer exists. If opening
 * fails, it switches once, permanently, to a name with a random hex prefix in the same directory.
 * Flush, Close and Dispose act on the current writer under the same lock.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Diagnostics;

internal sealed class RollingFileTraceListener : System.Diagnostics.TraceListener
{
    private string _logFilePath;
    private System.Diagnostics.TextWriterTraceListener _currentWriter;
    private ISecureFileFactory _fileOps;

    /// <summary>
    /// Milliseconds between reopenings, default 5000. It is volatile because SetTraceLevel writes
    /// it without taking the lock that CheckLogTime reads it under.
    /// </summary>
    private volatile int _timeoutMillisecond = 5000;
    private DateTime _lastCheck = DateTime.MinValue;
    
    private Object m_syncRoot = new Object();
    /// <summary>
    /// Cleared after the first fallback, so a later open failure rethrows instead of renaming
    /// again.
    /// </summary>
    private bool _canUseDefaultLogPath = true;

    public RollingFileTraceListener(string logFilePath)
    {
        _fileOps = new NativeFileAccess();
        _logFilePath = logFilePath;
    }

	public void SetTraceLevel(Int32 timeoutMillisecond, EllaVan.CommonHelper.Tracing.RichTraceLevel traceLevel)
    {
        _timeoutMillisecond = timeoutMillisecond;
        // The level is stored on the static TraceHelper rather than on this instance.
        EllaVan.CommonHelper.Tracing.TraceHelper.TraceLevel = traceLevel;
        Trace.TraceInformation("Logging timeout have set to {0} milliseconds. Logging level is set to {1}.", timeoutMillisecond, traceLevel);
    }

    /// <summary>
    /// Callers must hold m_syncRoot; the writer is flushed before closing so buffered text reaches
    /// the file.
    /// </summary>
    private void Close_NoLock()
    {
        // close file
        if (_currentWriter != null)
        {
            _currentWriter.Flush();
            _currentWriter.Close();
            _currentWriter.Dispose();
            _currentWriter = null;
        }
    }

    private void CheckLogTime()
    {
        // With the default 5000 ms, a write 6 s after the last reopen closes and reopens the file,
        // while one 2 s later reuses the open writer.
        if ((DateTime.UtcNow - _lastCheck).TotalMilliseconds > _timeoutMillisecond || _currentWriter == null)
        {
            Close_NoLock();
            try
            {
                _currentWriter = new TextWriterTraceListener(_fileOps.CreateSecureFile(_logFilePath, GetFileSecurity()));
            }
            catch (Exception)
            {
                if (_canUseDefaultLogPath)
                {
                    // E.g. C:\logs\app.log becomes C:\logs\<32 hex digits>_app.log; _logFilePath
                    // keeps the new name, so later reopens use it.
                    var pathWithGuid = GetLogPath(_logFilePath);
                    _currentWriter = new TextWriterTraceListener(_fileOps.CreateSecureFile(pathWithGuid, GetFileSecurity()));
                    _logFilePath = pathWithGuid;
                    _canUseDefaultLogPath = false;
                }
                else
                    throw;
            }
            // The timestamp is updated only after a writer was opened; a thrown open leaves it
            // unchanged, so the next call tries again.
            _lastCheck = DateTime.UtcNow;
        }
    }
    
	/// <summary>
	/// Built fresh on each reopen; grants full control to authenticated users and to the local
	/// system account.
	/// </summary>
	private static FileSecurity GetFileSecurity()
	{
		FileSecurity fileSecurity = new FileSecurity();
        System.Security.Principal.SecurityIdentifier s_authenticatedUser = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
        System.Security.Principal.SecurityIdentifier s_localSystem = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);

		fileSecurity.AddAccessRule(new FileSystemAccessRule(s_authenticatedUser,
			FileSystemRights.FullControl, AccessControlType.Allow));
		fileSecurity.AddAccessRule(new FileSystemAccessRule(s_localSystem,
			FileSystemRights.FullControl, AccessControlType.Allow));

		return fileSecurity;
	}

    private static string GetLogPath(string logFilePath)
    {
        Guid guid;
        // Only a backslash counts as a separator. Format N gives 32 hex digits without hyphens,
        // and the prefix goes on the file-name part, after the directory and its trailing
        // backslash.
        int separatorIndex = logFilePath.LastIndexOf('\\');
        if (separatorIndex < 0)
        {
            guid = Guid.NewGuid();
            return guid.ToString("N") + "_" + logFilePath;
        }
        string directory = logFilePath.Substring(0, separatorIndex + 1);
        guid = Guid.NewGuid();
        return string.Concat(directory + guid.ToString("N") + "_", logFilePath.Substring(separatorIndex + 1));
    }

    public override void Write(string message)
    {
		object toLock = m_syncRoot;
		bool lockTaken = false;
		try
		{
			// lockTaken guards Exit so the lock is released only if Enter actually acquired it;
			// the members below use the same pattern.
			System.Threading.Monitor.Enter(toLock, ref lockTaken);
			CheckLogTime();
			// No null check is needed: CheckLogTime either leaves a writer in place or throws.
			_currentWriter.Write(message);
		}
		finally
		{
			if (lockTaken) System.Threading.Monitor.Exit(toLock);
		}
    }

    public override void WriteLine(string message)
    {
		object toLock = m_syncRoot;
		bool lockTaken = false;
		try
		{
			System.Threading.Monitor.Enter(toLock, ref lockTaken);
			CheckLogTime();
			// Only this overload passes the text through TraceTextFormatter.InnerLogLeaksTest
			// before writing; the other overloads write their arguments as given.
			_currentWriter.WriteLine(TraceTextFormatter.InnerLogLeaksTest(message));
		}
		finally
		{
			if (lockTaken) System.Threading.Monitor.Exit(toLock);
		}
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
			object toLock = m_syncRoot;
			bool lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(toLock, ref lockTaken);
				// Managed cleanup runs only when disposing; base.Dispose is called in both cases.
				Close_NoLock();
			}
			finally
			{
				if (lockTaken) System.Threading.Monitor.Exit(toLock);
			}
        }
        base.Dispose(disposing);
    }

    public override void Close()
    {
		object toLock = m_syncRoot;
		bool lockTaken = false;
		try
		{
			System.Threading.Monitor.Enter(toLock, ref lockTaken);
			if (_currentWriter != null)
				_currentWriter.Close();
		}
		finally
		{
			if (lockTaken) System.Threading.Monitor.Exit(toLock);
		}
    }

    public override void Flush()
    {
		object toLock = m_syncRoot;
		bool lockTaken = false;
		try
		{
			System.Threading.Monitor.Enter(toLock, ref lockTaken);
			// Flush does not call CheckLogTime, so it never opens a file; with no writer it does
			// nothing.
			if (_currentWriter != null)
				_currentWriter.Flush();
		}
		finally
		{
			if (lockTaken) System.Threading.Monitor.Exit(toLock);
		}
    }

    public override void Fail(string message)
    {
		object toLock = m_syncRoot;
		bool lockTaken = false;
		try
		{
			System.Threading.Monitor.Enter(toLock, ref lockTaken);
			// Fail and the other overloads reopen first like Write, so a failure message can also
			// trigger the rollover.
			CheckLogTime();
			if (_currentWriter != null)
				_currentWriter.Fail(message);
		}
		finally
		{
			if (lockTaken) System.Threading.Monitor.Exit(toLock);
		}
    }

    public override void Fail(string message, string detailMessage)
    {
		object toLock = m_syncRoot;
		bool lockTaken = false;
		try
		{
			System.Threading.Monitor.Enter(toLock, ref lockTaken);
			CheckLogTime();
			if (_currentWriter != null)
				_currentWriter.Fail(message, detailMessage);
		}
		finally
		{
			if (lockTaken) System.Threading.Monitor.Exit(toLock);
		}
    }

    public override void Write(object o)
    {
		object toLock = m_syncRoot;
		bool lockTaken = false;
		try
		{
			System.Threading.Monitor.Enter(toLock, ref lockTaken);
			CheckLogTime();
			if (_currentWriter != null)
				_currentWriter.Write(o);
		}
		finally
		{
			if (lockTaken) System.Threading.Monitor.Exit(toLock);
		}
    }

    public override void Write(string message, string category)
    {
		object toLock = m_syncRoot;
		bool lockTaken = false;
		try
		{
			System.Threading.Monitor.Enter(toLock, ref lockTaken);
			CheckLogTime();
			if (_currentWriter != null)
				_currentWriter.Write(message, category);
		}
		finally
		{
			if (lockTaken) System.Threading.Monitor.Exit(toLock);
		}
    }

    public override void Write(object o, string category)
    {
		object toLock = m_syncRoot;
		bool lockTaken = false;
		try
		{
			System.Threading.Monitor.Enter(toLock, ref lockTaken);
			CheckLogTime();
			if (_currentWriter != null)
				_currentWriter.Write(o, category);
		}
		finally
		{
			if (lockTaken) System.Threading.Monitor.Exit(toLock);
		}
    }

    public override void WriteLine(object o)
    {
		object toLock = m_syncRoot;
		bool lockTaken = false;
		try
		{
			System.Threading.Monitor.Enter(toLock, ref lockTaken);
			CheckLogTime();
			if (_currentWriter != null)
				_currentWriter.WriteLine(o);
		}
		finally
		{
			if (lockTaken) System.Threading.Monitor.Exit(toLock);
		}
    }

    public override void WriteLine(string message, string category)
    {
		object toLock = m_syncRoot;
		bool lockTaken = false;
		try
		{
			System.Threading.Monitor.Enter(toLock, ref lockTaken);
			CheckLogTime();
			if (_currentWriter != null)
				_currentWriter.WriteLine(message, category);
		}
		finally
		{
			if (lockTaken) System.Threading.Monitor.Exit(toLock);
		}
    }

    public override void WriteLine(object o, string category)
    {
		object toLock = m_syncRoot;
		bool lockTaken = false;
		try
		{
			System.Threading.Monitor.Enter(toLock, ref lockTaken);
			CheckLogTime();
			if (_currentWriter != null)
				_currentWriter.WriteLine(o, category);
		}
		finally
		{
			if (lockTaken) System.Threading.Monitor.Exit(toLock);
		}
    }
}
