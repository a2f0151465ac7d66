using System;
using System.IO;

namespace SCMLib
{
    /// <summary>
    /// A temporary folder that is deleted, with what it holds, on Dispose.
    /// </summary>
    public sealed class TempPathCleaner : IDisposable
    {
        public TempPathCleaner(string tempDirectoryPath)
        {
            TempDirectoryPath = tempDirectoryPath;
        }

        public string TempDirectoryPath { get; }

        /// <summary>
        /// A folder that can't be deleted is traced and left.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (Directory.Exists(TempDirectoryPath))
                    Directory.Delete(TempDirectoryPath, true);
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("Cannot delete temporary folder {0}: {1}", TempDirectoryPath, ex.Message);
            }
        }
    }
}
