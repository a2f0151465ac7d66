/*
 * Appends an exception's full ToString text to the file named by Constants.LogFileName, placed in
 * the given directory or resolved against the current directory, and returns success as a boolean
 * instead of throwing.
 */
using System;
using System.IO;

namespace Ellavan.ALE.Infrastructure.API.Logging
{
    public static class ErrorReporter
    {
        public static bool Report(Exception exception, string reportDirectory = "")
        {
            string fileName = Constants.LogFileName;
            try
            {
                if (!String.IsNullOrEmpty(reportDirectory))
                {
                    var reportFileName = Path.Combine(reportDirectory, fileName);
                    Directory.CreateDirectory(reportDirectory);
                    fileName = reportFileName;
                }
                else
                {
                    // GetFullPath resolves a relative name against the process's current
                    // directory, which gives a folder to create.
                    var reportFileName = Path.GetFullPath(fileName);
                    Directory.CreateDirectory(Path.GetDirectoryName(reportFileName));
                    fileName = reportFileName;
                }

                File.AppendAllText(
                    fileName,
                    exception + Environment.NewLine
                    );
            }
            catch
            {
                // Any failure in path handling, folder creation or writing lands here, so a caller
                // reporting one error cannot trigger another.
                return false;
            }
            return true;
        }
    }
}
