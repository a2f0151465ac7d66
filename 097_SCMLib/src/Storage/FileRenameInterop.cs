using System;
using System.Runtime.InteropServices;

namespace SCMLib.Storage
{
    /// <summary>FILE_RENAME_INFORMATION; the new name's UTF-16 bytes follow in place of FileName.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct FileRenameInfo
    {
        [MarshalAs(UnmanagedType.U1)]
        public bool ReplaceIfExists;
        public IntPtr RootDirectory;
        public int FileNameLength;
        public int FileName;
    }

    /// <summary>IO_STATUS_BLOCK.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct IoStatusBlock
    {
        public IntPtr Status;
        public IntPtr Information;
    }

    /// <summary>FILE_INFORMATION_CLASS values NtSetInformationFile is called with.</summary>
    internal enum FileInformationClass
    {
        FileRenameInformation = 10
    }
}
