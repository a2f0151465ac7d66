using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Ellavan.Common.Services.IO
{
    /// <summary>
    /// File operations on shares that a busy writer may hold for a moment: each is tried again a few
    /// times before its error is passed on.
    /// </summary>
    public static class RetryFileHelper
    {
        private const int Attempts = 3;
        private static readonly TimeSpan Pause = TimeSpan.FromSeconds(1);

        /// <summary>Copies the file over the destination, trying again on an I/O error.</summary>
        public static void CopyFileWithRetry(string sourceFileName, string destFileName)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    File.Copy(sourceFileName, destFileName, true);
                    return;
                }
                catch (IOException ex) when (attempt < Attempts && !(ex is FileNotFoundException) && !(ex is DirectoryNotFoundException))
                {
                    Trace.TraceWarning("Copying [{0}] to [{1}] failed ({2}), trying again", sourceFileName, destFileName, ex.Message);
                    Thread.Sleep(Pause);
                }
            }
        }
    }
}
