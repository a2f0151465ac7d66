/*
 * Wraps directory creation and recursive deletion so that any failure is written to the trace as
 * an error, with the path and the full exception text, before it propagates. CreateDirectory and
 * DeleteDirectory rethrow; TryDeleteDirectory reuses DeleteDirectory and turns any failure into
 * false.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Ellavan.Vma.Host.Helpers
{
    public static class DirectoryHelper
    {
        public static void CreateDirectory(string path)
        {
            try
            {
                // An existing directory is left alone, so calling this twice is harmless.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch (Exception e)
            {
                var message = string.Format("Unable to create the directory '{0}' because: {1}", path, e);
                Trace.TraceError(message);
                throw;
            }
        }

        public static void DeleteDirectory(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    // Passing true removes the directory together with all its files and
                    // subdirectories.
                    Directory.Delete(path, true);
                }
            }
            catch (Exception e)
            {
                var message = string.Format("Unable to delete the directory '{0}' because: {1}", path, e);
                Trace.TraceError(message);
                throw;
            }
        }


        public static bool TryDeleteDirectory(string path)
        {
            try
            {
                DeleteDirectory(path);
                return true;
            }
            catch (Exception)
            {
                // DeleteDirectory has already traced the error before it is swallowed here.
                return false;
            }
        }
    }
}
