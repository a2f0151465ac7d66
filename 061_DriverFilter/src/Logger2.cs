using System;
using System.IO;
using System.Text;
using System.Globalization;

/// <summary>
/// Buffers encoded log lines and appends them to timestamped files under one directory; nothing
/// here locks, so callers must serialize access to these shared fields.
/// </summary>
internal static class Logger2
{
    #region Fields

    // Current sequential number within _logFileName.
    static int _curSeqNumber = 0;

    static string _logFilePath = null;
    static string _logFileName = null;
    static readonly StringBuilder _logFileBuilder = new StringBuilder();

    // The maximum buffer size.
    static int _bufferSize = 4096;

    // The maximum file size.
    static int _fileSize = 100 * 1024 * 1024; // 100 MB

    // The current file size.
    static int _curFileSize = 0;

    // The flag to determine whether to write logs into the file or not.
    static bool _isLogOn = true;
    #endregion

    #region Methods (accessors)

    // Gets flag to determine whether to write logs into the file or not.
    internal static bool IsEnabled() { return _isLogOn; }

    // Sets flag to determine whether to write logs into the file or not.
    internal static void SetEnabled(bool isLogOn) { _isLogOn = isLogOn; }

    // Gets full log file name.
    internal static string GetLogFileName() { return _logFileName; }
    #endregion

    #region Methods

    // Logs a new entry with the auto increment sequence number.
    internal static void AppendRecord(string entryString)
    {
        try
        {
            // Nothing is buffered or numbered until SetLogDirectory has run, so entries sent
            // before it are dropped, not queued.
            if (string.IsNullOrEmpty(_logFilePath) || string.IsNullOrEmpty(_logFileName))
            {
                // If the logfile information has not been set, then abort logging.
                Logger.LogErrorToEventLog("InvalidOperationException",
                    "Logfile information not specified. Set Logfile or LogDirectory information. Aborting logging!");
                return;
            }

            // The marker is swapped for the running sequence number, e.g. number 42 becomes "42- "
            // in its place.
            string theString = entryString.Replace(StringDecoder.ResolveString(-1547224990), string.Format(CultureInfo.InvariantCulture, "{0}- ",
                _curSeqNumber));

            // Sizes are counted in characters, not bytes, so the disk file can exceed _fileSize
            // when characters encode to more than one byte.
            if ((theString.Length + _curFileSize) > _fileSize)
            {
                // The buffer must be flushed before the name changes, or its lines would land in
                // the new file.
                LogToDisk();
                CreateNewLogFile();
                _curFileSize = 0;
            }
            _logFileBuilder.Append(theString);

            // The flush happens once the buffer passes the limit, so a file write can be up to one
            // entry longer than _bufferSize.
            if (_logFileBuilder.Length > _bufferSize)
            {
                LogToDisk();
            }
            _curFileSize += theString.Length;

            // The number advances only on success; an entry that throws above keeps the same
            // number for the next one.
            _curSeqNumber++;

            // Reset the sequence number before it overflows.
            if (_curSeqNumber == int.MaxValue - 2)
            {
                _curSeqNumber = 0;
            }
            // This is reached only if the counter wraps, since the reset above fires at
            // int.MaxValue - 2.
            if (_curSeqNumber < 0)
            {
                _curSeqNumber = 0;
            }
        }
        catch (Exception e)
        {
            Logger.LogErrorToEventLog("InvalidOperationException", "Exception: " + e.ToString());
        }
    }

    // Sets directory path for the logfile.
    internal static void SetLogDirectory(string filePath)
    {
        try
        {
            // Flush what has been buffered for the current logfile.
            if (!string.IsNullOrEmpty(_logFilePath) && !string.IsNullOrEmpty(_logFileName))
            {
                // Only flush when a file is already named, otherwise LogToDisk would append to a
                // path built from null.
                LogToDisk();
            }
            _logFilePath = filePath;

            // Now create a new logfile.
            CreateNewLogFile();
            // A new file always starts empty, even if the directory already held other logs.
            _curFileSize = 0;
        }
        catch (Exception e)
        {
            Logger.LogErrorToEventLog("Exception Log",
                "Exception: " + e.ToString());
        }
    }

    // Flushes the current logfile and starts a new one.
    internal static void RotateLog()
    {
        try
        {
            if (!string.IsNullOrEmpty(_logFilePath) && !string.IsNullOrEmpty(_logFileName))
            {
                LogToDisk();
            }
            CreateNewLogFile();
            _curFileSize = 0;
        }
        catch (Exception e)
        {
            Logger.LogErrorToEventLog(StringDecoder.ResolveString(-1547224875),
                "Exception: " + e.ToString());
        }
    }

    // Sets the max buffer size.
    internal static void SetBufferFlushSize(int bufferSize)
    {
        // Zero or negative sizes are ignored and the previous limit stays.
        if (bufferSize > 0)
            _bufferSize = bufferSize;
    }

    // Sets the max log file size.
    internal static void SetMaxFileSize(int fileSize)
    {
        if (fileSize > 0)
            _fileSize = fileSize;
    }

    /// <summary>
    /// Appends the buffer to the current file, creating the directory if needed, then empties the
    /// buffer.
    /// </summary>
    static void LogToDisk()
    {
        try
        {
            // Append the buffer to the logfile.
            if (!System.IO.Directory.Exists(_logFilePath))
            {
                System.IO.Directory.CreateDirectory(_logFilePath);
            }
            if (_logFileBuilder.Length != 0)
            {
                string filePath = _logFilePath + "\\" + _logFileName;
                string theString = _logFileBuilder.ToString();
                File.AppendAllText(filePath, theString);
            }
            // The buffer is cleared only when the write succeeds; after an IO error it is kept and
            // retried on the next flush.
            _logFileBuilder.Length = 0;
        }
        catch (Exception e)
        {
            Logger.LogErrorToEventLog("IO Exception",
                "Exception: " + e.ToString());
        }
    }

    /// <summary>
    /// Names the next file from the UTC time to the millisecond, e.g.
    /// DriverFilter_2024-03-05-14-07-09-042.log; two calls in the same millisecond give the same
    /// name and share one file.
    /// </summary>
    static void CreateNewLogFile()
    {
        try
        {
            DateTime currentTime = DateTime.Now;
            DateTime currentUniversalTime = currentTime.ToUniversalTime();
            string logFileName = string.Format(CultureInfo.InvariantCulture,
                "DriverFilter_{0:D4}-{1:D2}-{2:D2}-{3:D2}-{4:D2}-{5:D2}-{6:D3}.log",
                currentUniversalTime.Year, currentUniversalTime.Month, currentUniversalTime.Day,
                currentUniversalTime.Hour, currentUniversalTime.Minute,
                currentUniversalTime.Second, currentUniversalTime.Millisecond);
            _logFileName = logFileName;
        }
        catch (Exception e)
        {
            Logger.LogErrorToEventLog("Permissions UnauthorizedAccessException",
                "Exception: " + e.ToString());
        }
    }
    #endregion
}
