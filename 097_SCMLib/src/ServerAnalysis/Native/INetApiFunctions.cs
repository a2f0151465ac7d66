using SCMLib.StateInTime.Library.Common.ContextLock;
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace SCMLib.ServerAnalysis.Native
{
    public interface INetApiFunctions
    {
        int NetLocalGroupEnum(string servername, int level, out IntPtr bufptr, int prefmaxlen, out int entriesread, out int totalentries, ref int resumehandle);
        int NetLocalGroupGetMembers(string servername, string localgroupname, int level, out IntPtr bufptr, int prefmaxlen, out int entriesread, out int totalentries, ref int resumehandle);
        int NetWkstaGetInfo(string server, UInt32 level, out IntPtr bufptr);
        int NetShareEnum(String serverName, Int32 level, out IntPtr buffer, UInt32 prefMaxLen, out int entriesRead, out int totalEntries, ref int resumeHandle);
        int NetUserGetInfo(string servername, string username, int level, out IntPtr ui);
        int NetApiBufferFree(IntPtr bufptr);
        int NetGroupGetInfo(string servername, string groupname, int level, out IntPtr ui);
        int NetServerGetInfo(String servername, UInt32 level, out IntPtr bufptr);
        int NetUserEnum(String servername, int level, int filter, out IntPtr bufptr, int prefmaxlen, out int entriesread, out int totalentries, ref int resumehandle);
        int NetLocalGroupGetInfo(string servername, string groupname, int level, out IntPtr ui);
        int NetShareGetInfo(string serverName, string netName, int level, ref IntPtr buffer);
    }
}
