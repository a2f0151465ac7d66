/*
 * Opens a trace file for writing. An existing file is opened for appending, and the supplied
 * FileSecurity is ignored. A missing file is created with full-control rights, a 4096-byte buffer
 * and that security. In both cases other handles may read or delete the file while it stays open.
 */
using System.IO;
using System.Security.AccessControl;
using Ellavan.PEA.Library;

internal sealed class TraceFileOperator : ITraceFileOperator
{
    public FileStream OpenTraceFile(string filePath, FileSecurity security)
    {
        return OpenTraceFileEx(filePath, security);
    }

    private static FileStream CreateTraceFile(string filePath, FileSecurity security)
    {
        return new FileStream(filePath, FileMode.Create,
            FileSystemRights.FullControl,
            (FileShare.Read | FileShare.Delete), 4096, FileOptions.None, security);
    }

    private static FileStream OpenTraceFileEx(string filePath, FileSecurity security)
    {
        return File.Exists(filePath)
            ? File.Open(filePath, FileMode.Append, FileAccess.Write, (FileShare.Read | FileShare.Delete))
            : CreateTraceFile(filePath, security);
    }
}
