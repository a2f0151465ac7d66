/*
 * Appends an exception's text and a newline to a log file at a fixed relative name. The file goes
 * under the given directory, or is resolved against the current directory when none is given.
 * Returns false, without throwing, when any step fails.
 */
using System;
using System.IO;

public static class ErrorLogger
{
    public static bool LogException(Exception exception, string directory)
    {
        string logPath = b.au(964785197);
        try
        {
            if (!string.IsNullOrEmpty(directory))
            {
                logPath = Path.Combine(directory, logPath);
                Directory.CreateDirectory(directory);
            }
            else
            {
                logPath = Path.GetFullPath(logPath);
                Directory.CreateDirectory(Path.GetDirectoryName(logPath));
            }

            File.AppendAllText(logPath, exception + Environment.NewLine);
        }
        catch
        {
            return false;
        }
        return true;
    }
}
