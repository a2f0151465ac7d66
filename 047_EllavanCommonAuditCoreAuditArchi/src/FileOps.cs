using System;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace Ellavan.Common.AuditCore.AuditArchive.Storages {

    [Flags]
    internal enum OpenFlags
    {
        Delete = 1
    }

    /// <summary>
    /// File steps the storages share.
    /// </summary>
    internal static class FileOps
    {
        /// <summary>
        /// Asks the system to write the file's data to disk. The stream made here does not own the
        /// handle, so the caller's stream stays open.
        /// </summary>
        public static void Flush(SafeFileHandle handle)
        {
            using (var stream = new FileStream(handle.DangerousGetHandle(), FileAccess.Write, false))
                stream.Flush(true);
        }

        public static bool IsMissing(string path)
        {
            return !File.Exists(path);
        }

        /// <summary>
        /// The file is first renamed to tmpPath, so its own name is free at once; with
        /// OpenFlags.Delete the renamed file is then deleted.
        /// </summary>
        public static bool Delete(string path, string tmpPath, OpenFlags flags)
        {
            File.Move(path, tmpPath);
            if ((flags & OpenFlags.Delete) == OpenFlags.Delete)
                File.Delete(tmpPath);
            return true;
        }
    }
}
