/*
 * P/Invoke declarations for native NT calls in ntdll: opening files, directory objects and
 * symbolic links, listing directory entries, sending file-system control codes, and reading
 * security descriptors. Each returns an NTSTATUS code instead of throwing; 0 means success and a
 * set high bit means an error, so callers check the value after every call. Buffers pass as raw
 * pointers with byte lengths, so callers allocate them, keep them alive for the call and free
 * them.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace FSCRLib.NtApi
{
    using UFunctions;
    using NativeStructures;

    /// <summary>
    /// Handles returned as IntPtr are not released by the runtime, so the code that opens them owns
    /// closing them; NtOpenFile is the one call here that wraps its handle in a SafeFileHandle.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// ObjectAttributes names the file, Access and OpenOptions carry the native access mask and
        /// open options, and StatusBlock receives the outcome; a returned value of 0x80000000 or
        /// more has the high bit set and signals an error.
        /// </summary>
        [DllImport("ntdll.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern UInt32 NtOpenFile( out SafeFileHandle FileHandle, int Access, ref OBJECT_ATTRIBUTES ObjectAttributes, ref IO_STATUS_BLOCK StatusBlock, EFileShare ShareAccess, UInt32 OpenOptions );

        /// <summary>
        /// Fills FileInformation with up to Length bytes of entries in the layout chosen by
        /// FileInformationClass, chained by NextEntryOffset. RestartScan true starts from the first
        /// entry, false continues where the last call on the handle stopped. FileName may point to
        /// a UNICODE_STRING pattern or be IntPtr.Zero to list everything, and
        /// IoStatusBlock.information reports the bytes written.
        /// </summary>
        [DllImport("ntdll.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int NtQueryDirectoryFile( IntPtr FileHandle,
                                                         IntPtr EventHandle,
                                                         IntPtr ApcRoutine,
                                                         IntPtr ApcContext,
                                                         ref IO_STATUS_BLOCK IoStatusBlock,
                                                         IntPtr FileInformation,
                                                         int Length,
                                                         FILE_INFORMATION_CLASS FileInformationClass,
                                                         bool ReturnSingleEntry,
                                                         IntPtr FileName,
                                                         bool RestartScan );

        /// <summary>
        /// Sends IoControlCode to the file system for the handle, with raw input and output buffers
        /// sized in bytes; IoStatusBlock.information reports how much output was written.
        /// </summary>
        [DllImport("ntdll.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint NtFsControlFile( IntPtr FileHandle,
                                                     IntPtr Event,
                                                     IntPtr ApcRoutine,
                                                     IntPtr ApcContext,
                                                     ref IO_STATUS_BLOCK IoStatusBlock,
                                                     uint IoControlCode,
                                                     IntPtr InputBuffer,
                                                     int InputBufferLength,
                                                     IntPtr OutputBuffer,
                                                     int OutputBufferLength );

        /// <summary>
        /// Opens an object manager directory; DesiredAccess takes NtAccessMask bits, e.g.
        /// DIRECTORY_QUERY | DIRECTORY_TRAVERSE = 3.
        /// </summary>
        [DllImport( "ntdll.dll", CharSet = CharSet.Unicode, SetLastError = true )]
        internal static extern UInt32 NtOpenDirectoryObject( out IntPtr DirectoryHandle,
                                                              UInt32 DesiredAccess,
                                                              ref OBJECT_ATTRIBUTES ObjectAttributes );

        /// <summary>
        /// Opens the symbolic link object that ObjectAttributes names, giving a handle for
        /// NtQuerySymbolicLinkObject.
        /// </summary>
        [DllImport( "ntdll.dll", CharSet = CharSet.Unicode, SetLastError = true )]
        internal static extern UInt32 NtOpenSymbolicLinkObject( out IntPtr LinkHandle,
                                                                 uint DesiredAccess,
                                                                 ref OBJECT_ATTRIBUTES ObjectAttributes );

        /// <summary>
        /// Writes the descriptor parts selected by SecurityInformation into a buffer of Length
        /// bytes. LengthNeeded reports the size required, so a first call with too small a buffer
        /// gives the size to allocate before calling again. The int return shows errors as negative
        /// values.
        /// </summary>
        [DllImport( "ntdll.dll", CharSet = CharSet.Unicode, SetLastError = true )]
        internal static extern int NtQuerySecurityObject(IntPtr Handle,
                                                         SecurityInformation SecurityInformation,
                                                         IntPtr SecurityDescriptor,
                                                         int Length,
                                                         out int LengthNeeded);

        /// <summary>
        /// Enumerates entries as OBJECT_DIRECTORY_INFORMATION records; Context carries the
        /// position, so pass back the value the previous call left in it, or set RestartScan to
        /// start over. ReturnLength gives the bytes written.
        /// </summary>
        [DllImport( "ntdll.dll", CharSet = CharSet.Unicode, SetLastError = true )]
        internal static extern UInt32 NtQueryDirectoryObject( IntPtr DirectoryHandle,
                                                               IntPtr Buffer,
                                                               int BufferLength,
                                                               bool ReturnSingleEntry,
                                                               bool RestartScan,
                                                               ref UInt32 Context,
                                                               out int ReturnLength );

        /// <summary>
        /// Copies the link target into the caller's UNICODE_STRING, whose Buffer and MaximumLength
        /// the caller sets first; ReturnedLength gives the bytes the target needs.
        /// </summary>
        [DllImport( "ntdll.dll", CharSet = CharSet.Unicode, SetLastError = true )]
        internal static extern UInt32 NtQuerySymbolicLinkObject( IntPtr LinkHandle,
                                                                  ref UNICODE_STRING LinkTarget,
                                                                  out int ReturnedLength );
    }
}
