using System;
using System.Diagnostics;
using System.IO;

namespace Ellavan.Common.Services.IO
{
    public static class FileHelper
    {
        /// <summary>Deletes the file if it is there; a failure is only traced.</summary>
        public static void DeleteFileSafe(string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Could not delete [{0}]: {1}", path, ex.Message);
            }
        }
    }
}
