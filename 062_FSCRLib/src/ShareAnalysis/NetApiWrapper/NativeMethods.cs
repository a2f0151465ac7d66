using System;
using System.Runtime.InteropServices;
using FSCRLib.ServerAnalysis;

namespace FSCRLib.ShareAnalysis.NetApiWrapper
{
    /// <summary>
    /// P/Invoke declarations. Netapi32 functions return their status code directly, so callers
    /// check the return value rather than the last Win32 error.
    /// </summary>
    static class NativeMethods
    {
        /// <summary>
        /// The NetApiBufferFree function frees the memory that the NetApiBufferAllocate function allocates.
        /// Call NetApiBufferFree to free the memory that other network management functions return.
        /// </summary>
        /// <param name="Buffer">Handle returned from netApi Invokes</param>
        [DllImport("netapi32.dll", SetLastError = true)]
        internal static extern int NetApiBufferFree(IntPtr Buffer);

        /// <summary>
        /// The NetShareEnum function retreives information about each shared resource on a server.
        /// </summary>
        /// <param name="serverName">long pointer to a constant string that specifies the DNS or NetBIOS name of the remote server" on which the function is to execute.</param>
        /// <param name="level">Specifies the information level of the data. This parameter can be 0 or 1. For information about these levels, see SHARE_INFO_0 (share_info_0.asp) and SHARE_INFO_1.</param>
        /// <param name="bufPtr">long pointer to the buffer that receives the data. The format of this data depends on the value of the level parameter. This buffer is allocated by the system and must be freed using the NetApiBufferFree function. Ignore the prefferedMaximumLength parameter when the buffer is allocated by the system. Note that you must free the buffer even if the function fails with ERROR_MORE_DATA.</param>
        /// <param name="prefferedMaximumLength">Specifies the preferred maximum length of returned data, in 8-bit bytes. If you specify MAX_PREFERRED_LENGTH, the function allocates the amount of memory required for the data. If you specify another value in this parameter, it can restrict the number of bytes that the function returns. If the buffer size is insufficient to hold all entries, the function returns ERROR_MORE_DATA. For more information, see Network Management Function Buffers and Network Management Function Buffer Lengths.</param>
        /// <param name="entriesRead">Pointer to a value that receives the count of elements actually enumerated.</param>
        /// <param name="totalEntries">Pointer to a value that receives the total number of entries that could have been enumerated from the current resume position.</param>
        /// <param name="resumeHandle">Pointer to a value that contains a resume handle which is used to continue an existing share search. The handle should be zero on the first call and left unchanged for subsequent calls. If resumeHandle is NULL, then no resume handle is stored.</param>
        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int NetShareEnum(
            string serverName,          // server name
            int level,                  // info level
            out IntPtr bufPtr,          // buffer
            uint prefferedMaximumLength,    // max length
            out int entriesRead,        // entries read
            out int totalEntries,       // total entries
            out int resumeHandle        // resume handle
            );

        /// <summary>
        /// Retrieves information about a particular shared resource on a server.
        /// </summary>
        /// <param name="serverName">DNS or NetBIOS name of the server on which the function is to execute</param>
        /// <param name="shareName">the share we want to get information on</param>
        /// <param name="level">the detail level of information we want</param>
        /// <param name="bufPtr">a pointer to the structure returned by the call</param>
        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int NetShareGetInfo(
            string serverName,
            string shareName,
            int level,
            ref IntPtr bufPtr);

        /// <summary>
        /// This takes a pointer to a valid security descriptor and returns its length in bytes.
        /// There is no error return, so callers pass only non-null pointers.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "GetSecurityDescriptorLength")]
        internal static extern int GetSecurityDescriptorLength(IntPtr sd);
    }
}
