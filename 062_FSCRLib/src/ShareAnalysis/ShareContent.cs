/*
 * Holds the scan state for one path on a share, and converts native file records into Details
 * entries. The SharePath constructor records the server, share and path on share and seeds the
 * path list with the share's UNC path. The parameterless constructor leaves these fields null and
 * the lists empty. The static CollectInfo overloads fill a Details from three sources:
 * FindFirstFile-style Win32FindData, NT FileIdFullDirInformation records (optionally with a volume
 * serial for a file id), and FileInfoU handle information. Each overload marks the entry as Folder
 * or File from the directory attribute bit.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using FSCRLib.Database;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using FSCRLib.TaskInfo.Version1;
using FSCRLib.UFunctions;
using FSCRLib.NtApi.NativeStructures;

namespace FSCRLib.ShareAnalysis
{
    public class ShareContent
    {
        string serverName;
        string shareName;
        string pathOnServer;
        /// <summary>
        /// Starts with the share's UNC path when the SharePath constructor is used.
        /// </summary>
        List<string> lstLowLevelPaths = new System.Collections.Generic.List<string>();
        List<Details> lstContent = new List<Details>();
        /// <summary>
        /// The counter is built with Tracer.AccessErrorLimit as its limit.
        /// </summary>
        ExceptionCounter<UnauthorizedAccessException> uaexCounter = new ExceptionCounter<UnauthorizedAccessException>(Tracer.AccessErrorLimit);
        CTaskInfo mCTaskInfo;

        public ShareContent()
        { 
        }
        public ShareContent(SharePath sp, CTaskInfo taskInfo)
            :this()
        {
            serverName = sp.Share.ServerName;
            shareName = sp.Share.ShareName;
            pathOnServer = sp.PathOnShare;
            lstLowLevelPaths.Add(sp.ConstructUncPath());
            mCTaskInfo = taskInfo;
        }

        internal List<Details> DetailsList
        {
            get { return lstContent; }
            set { lstContent = value; }
        }

        internal static Details CollectInfo(string path, Win32FindData data)
        {
            Details det = new Details(path);
            // Win32FindData holds raw FILETIME values, which are converted through
            // FileInfoU.ConvertTime.
            det.LastCreated = FileInfoU.ConvertTime(data.ftCreationTime);
            det.LastAccessed = FileInfoU.ConvertTime(data.ftLastAccessTime);
            det.LastModified = FileInfoU.ConvertTime(data.ftLastWriteTime);
            det.Attributes = data.dwFileAttributes;
            det.Size = data.FileSize;
            // A nonzero directory bit gives Folder: attributes 0x30 AND 0x10 give 0x10, so Folder,
            // while 0x20 AND 0x10 give 0, so File.
            if (((int)det.Attributes & (int)NtApi.NativeStructures.FILE_ATTRIBUTE.DIRECTORY) > 0)
                det.DetailsType = DetailsType.Folder;
            else
                det.DetailsType = DetailsType.File;
            return det;
        }
        internal static Details CollectInfo(string path, FileIdFullDirInformation data, ulong volSerialNumber)
        {
            // Builds the common fields, then adds the file id from the volume serial number and
            // the record's FileId.
            Details det = CollectInfo(path, data);
            det.fileIdInfo = new FileIdInfo(volSerialNumber, data.FileId);
            return det;
        }
        internal static Details CollectInfo(string path, FileIdFullDirInformation data)
        {
            Details det = new Details(path);
            // The NT record already supplies usable times, so no conversion is applied here.
            det.LastCreated = data.CreationTime;
            det.LastAccessed = data.LastAccessTime;
            det.LastModified = data.LastWriteTime;
            det.Attributes = (System.IO.FileAttributes)data.FileAttributes;
            det.Size = (long)data.Size;
            if (((int)det.Attributes & (int)NtApi.NativeStructures.FILE_ATTRIBUTE.DIRECTORY) > 0)
                det.DetailsType = DetailsType.Folder;
            else
                det.DetailsType = DetailsType.File;
            return det;
        }

        /// <summary>
        /// Reads FileInfoU's UTC properties and Length, whereas CollectInfo(FileInfoU) reads the
        /// raw FileInformation and converts the times itself.
        /// </summary>
        internal static Details CollectInfo0(FileInfoU fi)
        {
            Details det = new Details();
            det.Name = fi.Name;
            det.Dir = FileInfoU.GetParent(fi.FullName);
            det.LastCreated = fi.CreationTimeUtc;
            det.LastAccessed = fi.LastAccessTimeUtc;
            det.LastModified = fi.LastWriteTimeUtc;
            det.Attributes = fi.Attributes;
            det.Size = fi.Length;
            det.fileIdInfo = new FileIdInfo(fi.FileInformation);
            if (((int)det.Attributes & (int)NtApi.NativeStructures.FILE_ATTRIBUTE.DIRECTORY) > 0)
                det.DetailsType = DetailsType.Folder;
            else
                det.DetailsType = DetailsType.File;
            return det;
        }
        internal static Details CollectInfo(FileInfoU fi)
        {
            Details det = new Details();
            det.Name = fi.Name;
            // Dir is derived from the full name, since only the name and parent are stored, not
            // the full path.
            det.Dir = FileInfoU.GetParent(fi.FullName);
            ByHandleFileInformation data = fi.FileInformation;
            det.LastCreated = FileInfoU.ConvertTime(data.ftCreationTime);
            det.LastAccessed = FileInfoU.ConvertTime(data.ftLastAccessTime);
            det.LastModified = FileInfoU.ConvertTime(data.ftLastWriteTime);
            det.Attributes = data.dwFileAttributes;
            det.Size = data.FileSize;
            // The file id comes from the same handle information as the times and size.
            det.fileIdInfo = new FileIdInfo(data);
            if (((int)det.Attributes & (int)NtApi.NativeStructures.FILE_ATTRIBUTE.DIRECTORY) > 0)
                det.DetailsType = DetailsType.Folder;
            else
                det.DetailsType = DetailsType.File;
            return det;
        }
    }
}
