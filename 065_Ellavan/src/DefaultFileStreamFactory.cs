using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;

/// <summary>
/// Opens files for appending and creates missing files with the given security.
/// </summary>
internal sealed class DefaultFileStreamFactory : ISecureFileOpener
{
    #region Public methods

    /// <summary>
    /// An existing file keeps its current security and is only opened for appending. The given
    /// security is applied only when the file has to be created.
    /// </summary>
    public FileStream FileStreamConstructor(string fileName, FileSecurity fileSecurity)
    {
        // Ensure the fileName is in the long path format
        fileName = GetLongFilePath(fileName);

        // Return:
        return FileExists(fileName)
                ? FileStreamConstructor(fileName) // An existing file is opened for appending
                : CreateFileStream(fileName, fileSecurity); // A missing file is created with the given security
    }

    #endregion

    #region Static methods

    #region FileExists

    #region Private structures

    // Copy of 'WIN32_FILE_ATTRIBUTE_DATA'
    // https://msdn.microsoft.com/en-us/library/windows/desktop/aa364203(v=vs.85).aspx  
    internal struct FileAttributeData
    {
        /// <summary>
        /// The field order must match WIN32_FILE_ATTRIBUTE_DATA because the struct is filled by
        /// reference. Each FILETIME is held as a low/high pair.
        /// </summary>
        internal uint Attributes;
        internal uint CreationTimeLow;
        internal uint CreationTimeHigh;
        internal uint LastAccessTimeLow;
        internal uint LastAccessTimeHigh;
        internal uint LastWriteTimeLow;
        internal uint LastWriteTimeHigh;
        internal int FileSizeHigh;
        internal int FileSizeLow;
    }

    #endregion

    #region Win32 API calls
    // A copy of
    // http://www.pinvoke.net/default.aspx/kernel32/GetFileAttributesEx.html
    // The call returns 0 if file doesn't exist. Otherwise a not-null value is returned
    [DllImport("kernel32.dll", SetLastError = true, BestFitMapping = false, CharSet = CharSet.Unicode)]
    internal static extern UInt32 GetFileAttributesExW(String lpFileName, int fInfoLevelId, ref FileAttributeData lpFileInformation);

    /// <summary>
    /// Returns the previous mode, which FileExists restores afterwards.
    /// </summary>
    [DllImport("kernel32.dll")]
    internal static extern uint SetErrorMode(uint mode);
    #endregion

    #endregion

    #region FileStreamConstructor
    #region Win32 API declarations

    #region Methods
    // https://www.pinvoke.net/default.aspx/kernel32/CreateFile.html
    [DllImport("kernel32.dll", SetLastError = true, PreserveSig = true, CharSet = CharSet.Unicode)]
    private static extern IntPtr CreateFileW(
        string lpFileName,
        uint dwDesiredAccess,
        uint dwShareMode,
        IntPtr lpSecurityAttributes,
        uint dwCreationDisposition,
        uint dwFlagsAndAttributes,
        IntPtr hTemplateFile);

    // https://www.pinvoke.net/default.aspx/kernel32/GetFullPathName.html
    [DllImport("Kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern uint GetFullPathNameW(
       string lpFileName,
       UInt32 nBufferLength,
        System.Text.StringBuilder lpBuffer,
        ref IntPtr lpFilePart);
    #endregion

    #endregion

    #region Win32 structures

    private const int FILE_ATTRIBUTE_NORMAL = 0x80;
    private const uint FileWriteData = 0x2;
    private const uint FileAppendData = 0x4;
    private const uint FileShareRead = 0x1;
    private const uint FileShareDelete = 0x4;
    private const uint CreateNew = 1;
    private const uint OpenExisting = 3;

    [StructLayout(LayoutKind.Sequential)]
    public struct SecurityAttributes
    {
        public uint Length;
        public IntPtr SecurityDescriptor;
        public uint InheritHandle;
    }
    #endregion
    #endregion

    #endregion

    #region Private methods

    #region FileExists

    private static bool FileExists(string fileName)
    {
        bool result;

        // An instance of the FileAttributeData structure
        FileAttributeData fileInfo = new FileAttributeData();

        // Mode 1 (SEM_FAILCRITICALERRORS) makes a probe of a drive that isn't ready fail with an
        // error instead of showing a system dialog.
        uint originalMode = SetErrorMode(1);

        // Info level 0 is GetFileExInfoStandard. Attribute 0x10 is FILE_ATTRIBUTE_DIRECTORY, so a
        // directory counts as missing; the CreateNew attempt on that path then throws.
        try
        {
            // Apply the method:
            result = GetFileAttributesExW(fileName, 0, ref fileInfo) > 0
                    && ((fileInfo.Attributes & 0x10) == 0);
        }
        finally
        {
            // Restored in finally so the error mode is reset even if the call throws.
            SetErrorMode(originalMode);
        }

        return result;
    }

    #endregion

    #region FileStreamConstructor

    /// <summary>
    /// Converts the path to its full form with the long path prefix.
    /// Returns the given path if the conversion fails.
    /// </summary>
    private static string GetLongFilePath(string pathToFile)
    {
        // If the given file doesn't have the "long/UNC" path sign - add it
        var path = pathToFile;
        // The prefix lets paths longer than MAX_PATH (260 characters) be resolved and opened.
        if (!path.StartsWith(@"\\?\"))
            path = @"\\?\" + path;

        // 32768 is the longest extended-length path (32767 characters) plus the terminating null.
        var sb = new System.Text.StringBuilder(32768);
        var ptr = IntPtr.Zero;

        // A zero return means failure, and the caller then gets the original path without the
        // prefix.
        return (GetFullPathNameW(path, (uint)sb.Capacity, sb, ref ptr) != 0)
                    ? sb.ToString()
                    : pathToFile;
    }

    private static FileStream CreateFileStream(string fileName, FileSecurity fileSecurity)
    {
        // Priorly get a security descriptor in a binary form
        var security = new SecurityAttributes();
        // The API requires Length to be the byte size of this structure.
        security.Length = (uint)Marshal.SizeOf(security);

        var sddlBinary = fileSecurity.GetSecurityDescriptorBinaryForm();

        IntPtr dacl = IntPtr.Zero;
        IntPtr attributes = IntPtr.Zero;

        try
        {
            attributes = Marshal.AllocHGlobal((int)security.Length);
            dacl = Marshal.AllocHGlobal(sddlBinary.Length);
            Marshal.Copy(sddlBinary, 0, dacl, sddlBinary.Length);

            security.SecurityDescriptor = dacl;
            Marshal.StructureToPtr(security, attributes, false);

            // CreateNew fails if the file appeared after the existence check, so such a file
            // raises an exception rather than being overwritten.
            return FileStreamConstructor(fileName, CreateNew, attributes);
        }
        finally
        {
            // Freeing here is safe because CreateFileW reads the descriptor only during the call.
            if (dacl != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(dacl);
                dacl = IntPtr.Zero;
            }

            if (attributes != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(attributes);
                attributes = IntPtr.Zero;
            }
        }
    }

    private static FileStream FileStreamConstructor(string fileName, uint creationDisposition, IntPtr attributes)
    {
        // Other handles may read or delete the file, but a second writer is refused.
        uint write = FileShareRead | FileShareDelete;

        // ownsHandle is true, so disposing the stream closes the handle. Win32Exception() reads
        // the last error, which is kept only because of SetLastError = true.
        var handle = new Microsoft.Win32.SafeHandles.SafeFileHandle(
            CreateFileW(
                fileName,
                FileWriteData | FileAppendData,
                write,
                attributes, // lpSecurityAttributes: Optional security attributes.
                creationDisposition,
                FILE_ATTRIBUTE_NORMAL,
                IntPtr.Zero),
            true);

        // Throw if the file couldn't be opened
        if (handle.IsInvalid)
            throw new Win32Exception();

        // Open the stream for writing at the end of the file
        var overlapped = new FileStream(handle, FileAccess.Write);
        // Write-data access allows writes anywhere, and a new handle starts at offset 0. Without
        // this seek, existing content would be overwritten.
        overlapped.Seek(0, SeekOrigin.End);

        return overlapped;
    }

    private static FileStream FileStreamConstructor(string fileName)
    {
        return FileStreamConstructor(fileName, OpenExisting, IntPtr.Zero);
    }
    #endregion

    #endregion
}
