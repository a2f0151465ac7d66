/*
 * Implements INetApiFunctions by passing each method to a netapi32.dll P/Invoke declaration in the
 * nested Imports class. The functions report failure through their int return value, which is
 * NerrSuccess (zero) on success, rather than through exceptions. Results arrive in a buffer
 * allocated by the system. The level argument chooses which structure layout that buffer holds,
 * and the caller must release it with NetApiBufferFree. The enumeration methods are paged:
 * prefmaxlen bounds each buffer, entriesread and totalentries report counts, and the resume handle
 * carries the position between calls.
 */
using System;
using System.Runtime.InteropServices;

namespace SCMLib.ServerAnalysis.Native
{
    public class NetApiFunctions : INetApiFunctions
    {
        /// <summary>
        /// The level picks which SERVER_INFO structure bufptr points at on success.
        /// </summary>
        public int NetServerGetInfo(String servername, UInt32 level, out IntPtr bufptr)
        {
            return Imports.NetServerGetInfo(servername, level, out bufptr);
        }

        public int NetWkstaGetInfo(string server, UInt32 level, out IntPtr bufptr)
        {
            return Imports.NetWkstaGetInfo(server, level, out bufptr);
        }

        /// <summary>
        /// The buffer is passed by ref, so its value on entry goes to the native call.
        /// </summary>
        public int NetShareGetInfo(string serverName, string netName, int level, ref IntPtr buffer)
        {
            return Imports.NetShareGetInfo(serverName, netName, level, ref buffer);
        }

        /// <summary>
        /// A null servername targets the local machine. The returned structure depends on level.
        /// </summary>
        public int NetUserGetInfo(string servername,
            string username,
            int level,
            out IntPtr ui)
        {
            return Imports.NetUserGetInfo(servername, username, level, out ui);
        }

        public int NetGroupGetInfo(string servername,
            string groupname,
            int level,
            out IntPtr ui)
        {
            return Imports.NetGroupGetInfo(servername, groupname, level, out ui);
        }

        public int NetLocalGroupGetInfo(string servername,
            string groupname,
            int level,
            out IntPtr ui)
        {
            return Imports.NetLocalGroupGetInfo(servername, groupname, level, out ui);
        }

        /// <summary>
        /// Start with resumehandle at 0 and keep calling while the status reports more data. Each
        /// page's buffer must be freed before the next call overwrites bufptr.
        /// </summary>
        public int NetLocalGroupEnum(string servername,
            int level,
            out IntPtr bufptr,
            int prefmaxlen,
            out int entriesread,
            out int totalentries,
            ref int resumehandle)
        {
            return Imports.NetLocalGroupEnum(servername, level, out bufptr, prefmaxlen, out entriesread, out totalentries, ref resumehandle);

        }

        /// <summary>
        /// A prefMaxLen of uint.MaxValue asks the system to allocate enough for all entries at
        /// once.
        /// </summary>
        public int NetShareEnum(String serverName,
            Int32 level,
            out IntPtr buffer,
            UInt32 prefMaxLen,
            out int entriesRead,
            out int totalEntries,
            ref int resumeHandle)
        {
            return Imports.NetShareEnum(serverName, level, out buffer, prefMaxLen, out entriesRead, out totalEntries, out resumeHandle);
        }

        /// <summary>
        /// The filter selects which kinds of account are returned. Paging works as in
        /// NetLocalGroupEnum.
        /// </summary>
        public int NetUserEnum(String servername,
            int level,
            int filter,
            out IntPtr bufptr,
            int prefmaxlen,
            out int entriesread,
            out int totalentries,
            ref int resumehandle)
        {
            return Imports.NetUserEnum(servername, level, filter, out bufptr, prefmaxlen, out entriesread, out totalentries, ref resumehandle);
        }

        /// <summary>
        /// At level 2 the buffer holds entriesread LOCALGROUP_MEMBERS_INFO_2 structs, which
        /// LocalGroupMembersInfo2 copies into managed values.
        /// </summary>
        public int NetLocalGroupGetMembers(string servername,
                                           string localgroupname,
                                           int level,
                                           out IntPtr bufptr,
                                           int prefmaxlen,
                                           out int entriesread,
                                           out int totalentries,
                                           ref int resumehandle)
        {
            return Imports.NetLocalGroupGetMembers(servername, localgroupname, level, out bufptr, prefmaxlen, out entriesread, out totalentries, ref resumehandle);
        }

        /// <summary>
        /// Releases buffers returned by the methods above. Any data still needed must be copied out
        /// first, because the pointer is invalid afterwards.
        /// </summary>
        public int NetApiBufferFree(IntPtr bufptr)
        {
            return Imports.NetApiBufferFree(bufptr);
        }

        /// <summary>
        /// CharSet.Unicode sends strings as UTF-16, matching the wide-character entry points.
        /// </summary>
        private static class Imports
        {
            [DllImport("netapi32.dll", EntryPoint = "NetServerGetInfo", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern int NetServerGetInfo(string serverName, UInt32 level, out IntPtr buffer);
            [DllImport("netapi32.dll", EntryPoint = "NetWkstaGetInfo", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern int NetWkstaGetInfo(string serverName, UInt32 level, out IntPtr buffer);
            [DllImport("netapi32.dll", EntryPoint = "NetShareGetInfo", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern int NetShareGetInfo(string serverName, string netName, int level, ref IntPtr buffer);
            [DllImport("netapi32.dll", EntryPoint = "NetUserGetInfo", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int NetUserGetInfo(string serverName,
                                        string userName,
                                        int level,
                                        out IntPtr buffer);
            [DllImport("netapi32.dll", EntryPoint = "NetGroupGetInfo", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int NetGroupGetInfo(string serverName,
                                        string groupName,
                                        int level,
                                        out IntPtr buffer);
            [DllImport("netapi32.dll", EntryPoint = "NetLocalGroupGetInfo", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int NetLocalGroupGetInfo(string serverName,
                                        string groupName,
                                        int level,
                                        out IntPtr buffer);
            [DllImport("netapi32.dll", EntryPoint = "NetLocalGroupEnum", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int NetLocalGroupEnum(string serverName,
                                        int level,
                                        out IntPtr buffer,
                                        int prefMaxLen,
                                        out int entriesRead,
                                        out int totalEntries,
                                        ref int resumeHandle);
            [DllImport("netapi32.dll", EntryPoint = "NetShareEnum", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern int NetShareEnum(string serverName, Int32 level, out IntPtr buffer, UInt32 prefMaxLen, out int entriesRead, out int totalEntries, out int resumeHandle);
            [DllImport("netapi32.dll", EntryPoint = "NetUserEnum", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int NetUserEnum(string serverName,
                                        int level,
                                        int filter,
                                        out IntPtr buffer,
                                        int prefMaxLen,
                                        out int entriesRead,
                                        out int totalEntries,
                                        ref int resumeHandle);
            [DllImport("netapi32.dll", EntryPoint = "NetLocalGroupGetMembers", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int NetLocalGroupGetMembers(string serverName, string localGroupName, int level, out IntPtr buffer, int prefMaxLen, out int entriesRead, out int totalEntries, ref int resumeHandle);
            [DllImport("netapi32.dll", EntryPoint = "NetApiBufferFree", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern int NetApiBufferFree(IntPtr buffer);
        }
    }
}
