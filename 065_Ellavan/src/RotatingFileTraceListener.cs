/*
 * A TraceListener that writes to a file through an inner TextWriterTraceListener. That inner
 * listener is closed and opened again on the same path once flushIntervalMS has passed since the
 * last open, or whenever none is open. Each Write, WriteLine and Fail override takes lockObject,
 * calls PrepareTraceListener, then forwards to the inner listener. If opening fails, the path gets
 * a Guid prefix and opening is retried, but only while no such fallback has happened yet. Files
 * are created with a FileSecurity granting full control to authenticated users and to local
 * system.
 */
using System;
using System.Diagnostics;

sealed class RotatingFileTraceListener : TraceListener
{
    string strTraceFile;
    TextWriterTraceListener tl;
    ISecureFileOpener fileSystem;

    /// <summary>
    /// Volatile because SetRotationInterval writes it without taking lockObject, while
    /// PrepareTraceListener reads it under the lock.
    /// </summary>
    volatile int flushIntervalMS = 5000;
    /// <summary>
    /// Starting at MinValue makes the elapsed-time test true on the first call as well.
    /// </summary>
    DateTime previousFlush = DateTime.MinValue;

    object lockObject = new object();
    /// <summary>
    /// Stays true until the fallback name has been used once; a successful open does not clear it.
    /// </summary>
    bool firstAccess = true;

    public RotatingFileTraceListener(string fileName)
    {
        fileSystem = new DefaultFileStreamFactory();

        strTraceFile = fileName;
    }

    public void SetRotationInterval(int timeMS)
    {
        this.flushIntervalMS = timeMS;
        Trace.TraceInformation("FLUSH TRACE -------------\r\n\r\n\r\n");
    }

    private void FlushTracesAndCloseFile()
    {
        if (tl != null)
        {
            tl.Flush();
            tl.Close();
            tl.Dispose();
            tl = null;
        }
    }

    /// <summary>
    /// Must run under lockObject. Example with the default 5000 ms: a write 6 s after the last open
    /// flushes and closes the file, then opens a new stream, so buffered text reaches disk at
    /// roughly that interval. A write 2 s after the open reuses the current stream.
    /// </summary>
    private void PrepareTraceListener()
    {
        if (
            ((DateTime.UtcNow - previousFlush).TotalMilliseconds > flushIntervalMS) ||
            tl == null)
        {
            FlushTracesAndCloseFile();

            try
            {
                tl = new TextWriterTraceListener(
                    fileSystem.FileStreamConstructor(
                        strTraceFile,
                        CreateProductFileSecurity()));
            }
            catch (Exception) when (firstAccess)
            {
                string newFileName = GetNewFilePath(strTraceFile);

                tl = new TextWriterTraceListener(
                    fileSystem.FileStreamConstructor(
                        newFileName,
                        CreateProductFileSecurity()));

                // Later reopenings go to the Guid-prefixed file, not the original name.
                strTraceFile = newFileName;

                firstAccess = false;
            }

            // The interval restarts after either the normal or the fallback open.
            previousFlush = DateTime.UtcNow;
        }
    }

    private static System.Security.AccessControl.FileSecurity CreateProductFileSecurity()
    {
        var fileSecurity = new System.Security.AccessControl.FileSecurity();

        fileSecurity.AddAccessRule(
            new System.Security.AccessControl.FileSystemAccessRule(
                new System.Security.Principal.SecurityIdentifier(
                    System.Security.Principal.WellKnownSidType.AuthenticatedUserSid, null), 
                System.Security.AccessControl.FileSystemRights.FullControl,
                System.Security.AccessControl.AccessControlType.Allow
            ));

        fileSecurity.AddAccessRule(
            new System.Security.AccessControl.FileSystemAccessRule(
                new System.Security.Principal.SecurityIdentifier(
                    System.Security.Principal.WellKnownSidType.LocalSystemSid, null),
                System.Security.AccessControl.FileSystemRights.FullControl,
                System.Security.AccessControl.AccessControlType.Allow
            ));

        return fileSecurity;
    }

    /// <summary>
    /// Only a backslash counts as a separator. For example, C:\Logs\trace.log becomes
    /// C:\Logs\{guid}_trace.log, and trace.log becomes {guid}_trace.log. A new Guid is produced on
    /// each call.
    /// </summary>
    private static string GetNewFilePath(string filePath)
    {
        var separatorIndex = filePath.LastIndexOf('\\');

        if (separatorIndex >= 0)
        {
            var directoryPath = filePath.Substring(
                startIndex: 0, 
                length: separatorIndex + 1);

            return directoryPath +
                Guid.NewGuid().ToString("D") +
                "_" +
                filePath.Substring(
                    startIndex: separatorIndex + 1);
        }
        else
        {
            return Guid.NewGuid().ToString("D") + "_" + filePath;
        }
    }

    public override void Write(string message)
    {
        lock (lockObject)
        {
            PrepareTraceListener();
            tl.Write(message);
        }
    }

    public override void WriteLine(string message)
    {
        lock (lockObject)
        {
            PrepareTraceListener();
            // Only this overload passes the text through TraceTextFormatter.DeleteDoubleSpaces;
            // the other write overloads forward it unchanged.
            tl.WriteLine(TraceTextFormatter.DeleteDoubleSpaces(message));
        }
    }

    /// <summary>
    /// Closes under the lock so a concurrent write cannot use the stream while it is being
    /// disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            lock (lockObject)
            {
                FlushTracesAndCloseFile();
            }
        }

        base.Dispose(disposing);
    }

    public override void Close()
    {
        lock (lockObject)
        {
            if (tl != null)
            {
                tl.Close();
            }
        }
    }

    public override void Flush()
    {
        lock (lockObject)
        {
            if (tl != null)
            {
                tl.Flush();
            }
        }
    }

    /// <summary>
    /// PrepareTraceListener runs first so that a failure message opens the file when no listener is
    /// open yet.
    /// </summary>
    public override void Fail(string message)
    {
        lock (lockObject)
        {
            PrepareTraceListener();

            if (tl != null)
            {
                tl.Fail(message);
            }
        }
    }

    public override void Fail(string message, string detailMessage)
    {
        lock (lockObject)
        {
            PrepareTraceListener();

            if (tl != null)
            {
                tl.Fail(message, detailMessage);
            }
        }
    }

    public override void Write(object o)
    {
        lock (lockObject)
        {
            PrepareTraceListener();

            if (tl != null)
            {
                tl.Write(o);
            }
        }
    }

    public override void Write(string message, string category)
    {
        lock (lockObject)
        {
            PrepareTraceListener();

            if (tl != null)
            {
                tl.Write(message, category);
            }
        }
    }

    public override void Write(object o, string category)
    {
        lock (lockObject)
        {
            PrepareTraceListener();

            if (tl != null)
            {
                tl.Write(o, category);
            }
        }
    }

    public override void WriteLine(object o)
    {
        lock (lockObject)
        {
            PrepareTraceListener();

            if (tl != null)
            {
                tl.WriteLine(o);
            }
        }
    }

    public override void WriteLine(string message, string category)
    {
        lock (lockObject)
        {
            PrepareTraceListener();

            if (tl != null)
            {
                tl.WriteLine(message, category);
            }
        }
    }

    public override void WriteLine(object o, string category)
    {
        lock (lockObject)
        {
            PrepareTraceListener();

            if (tl != null)
            {
                tl.WriteLine(o, category);
            }
        }
    }
}
