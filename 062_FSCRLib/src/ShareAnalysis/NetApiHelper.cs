/*
 * Lists the shares on a server and reads details of one share through the Win32 NetShareEnum and
 * NetShareGetInfo calls, copying native buffers into managed structures. Each method calls the
 * native function and turns a failing status into a Win32Exception carrying that code. It then
 * marshals the data and frees the system-allocated buffer with NetApiBufferFree in a finally
 * block, so no native pointer is returned to callers. Enumeration picks info level 1 or 2 from the
 * generic type, while single-share lookups use level 502 for full details and level 1005 for
 * flags.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Security.Permissions;
using System.ComponentModel;
using FSCRLib.ServerAnalysis;
using FSCRLib.ShareAnalysis.NetApiWrapper;
 
namespace FSCRLib.ShareAnalysis
{
    static class NetApiHelper
    {
        /// <summary>
        /// The unchecked cast turns -1 into 0xFFFFFFFF, the MAX_PREFERRED_LENGTH value, which lets
        /// the API allocate as much memory as all entries need.
        /// </summary>
        public const uint MaxPrefferedLength = unchecked((uint)-1);
        public const uint NerrSuccess = 0;         ///<summary>Success</summary> 
        public const uint ErrorNoMoreItems = 259;  ///<summary>ERROR_NO_MORE_ITEMS</summary> 
        public const uint ErrorMoreData = 234;     ///<summary>ERROR_MORE_DATA</summary> 

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public static ICollection<T> EnumerateShare<T>(string servername)
        {
            int structLevel;

            // The info level is chosen by exact type match, so a derived type of either structure
            // is not accepted.
            if (typeof(T) == typeof(FSCRLib.ServerAnalysis.ShareInfo1))
            {
                structLevel = 1;
            }
            else if (typeof(T) == typeof(ShareInfo2))
            {
                structLevel = 2;
            }
            else
            {
                // Any other T is rejected before a native call is made, so no buffer exists to
                // free.
                throw new ArgumentException(typeof(T).ToString() + v.mv(912335672));
            }

            IntPtr bufPtr;
            // The API expects a zero resume handle on the first call.
            int resumeHandle = 0;
            int entriesRead;
            int totalEntries;
            int result;

            List<T> lstInfo = new List<T>();

            bufPtr = IntPtr.Zero;
            result = 0;
            // Repeats while the call reports ERROR_MORE_DATA, and entries from every pass are
            // appended to the same list.
            do
            {
                result = NativeMethods.NetShareEnum(servername, structLevel, out bufPtr, MaxPrefferedLength, out entriesRead, out totalEntries, out resumeHandle);

                if (result != NerrSuccess && result != ErrorMoreData)
                {
                    throw new Win32Exception(result);
                }

                try
                {
                    IntPtr itemPtr = bufPtr;
                    for (int i = 0; i < entriesRead; i++)
                    {
                        // Entries sit back to back in the buffer, and each one is copied into a
                        // managed T.
                        T info = (T)Marshal.PtrToStructure(itemPtr, typeof(T));
                        lstInfo.Add(info);
                        // Steps to the next entry by the marshaled size, going through Int64 so
                        // 64-bit addresses are not truncated; with three 24-byte entries the reads
                        // happen at offsets 0, 24 and 48.
                        itemPtr = new IntPtr(itemPtr.ToInt64() + Marshal.SizeOf(info));
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    // Frees the buffer even if marshaling throws, and also on ERROR_MORE_DATA
                    // passes, where the API still requires the buffer to be freed.
                    NativeMethods.NetApiBufferFree(bufPtr);
                }
            }
            while (result == ErrorMoreData);

            return lstInfo;
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, UnmanagedCode = true)]
        internal static ShareInfo1005Native GetShareDfsInfo(string serverName, string shareName)
        {
            ShareInfo1005Native result = new ShareInfo1005Native();

            IntPtr data = IntPtr.Zero;

            // Level 1005 returns the share's flags; a nonzero status throws before data is read.
            int ret = NativeMethods.NetShareGetInfo(serverName, shareName, 1005, ref data);
            if (ret != 0)
            {
                throw new Win32Exception(ret);
            }
            try
            {
                // The structure is copied into managed memory, so it stays valid after the buffer
                // is freed below.
                ShareInfo1005Native shi = (ShareInfo1005Native)Marshal.PtrToStructure(data, typeof(ShareInfo1005Native));
                result = shi;
            }
            finally
            {
                ret = NativeMethods.NetApiBufferFree(data);
            }

            return result;
        }

        /// <summary>
        /// Certain information about a shared resource. 
        /// The NetShareGetInfo function retrieves this information for a specified shared resource on the server.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, UnmanagedCode = true)]
        internal static ShareInfo502 GetShareInfo(string serverName, string shareName)
        {
            ShareInfo502Native result = new ShareInfo502Native();

            IntPtr data = IntPtr.Zero;
            
            // Level 502 includes a pointer to the share's security descriptor in addition to the
            // name, path, type, use counts and permissions.
            int ret = NativeMethods.NetShareGetInfo(serverName, shareName, 502, ref data);
            if (ret != 0)
            {
                throw new Win32Exception(ret);
            }
            try
            {
                ShareInfo502Native shi = (ShareInfo502Native)Marshal.PtrToStructure(data, typeof(ShareInfo502Native));
                result = shi;

                byte[] sd = null;
                // The descriptor bytes are copied out while the native buffer is still allocated;
                // a null pointer leaves shi_sd null.
                if (result.shi_security_descriptor != IntPtr.Zero)
                {
                    // The length comes from the descriptor itself, and exactly that many bytes are
                    // copied.
                    int sdSize = NativeMethods.GetSecurityDescriptorLength(result.shi_security_descriptor);
                    sd = new byte[sdSize];
                    Marshal.Copy(result.shi_security_descriptor, sd, 0, sdSize);
                }

                // Copies each field into the managed ShareInfo502, with the descriptor as a byte
                // array instead of a pointer.
                ShareInfo502 info = new ShareInfo502();
                info.shi_current_uses = result.shi_current_uses;
                info.shi_max_uses = result.shi_max_uses;
                info.shi_netname = result.shi_netname;
                info.shi_passwd = result.shi_passwd;
                info.shi_path = result.shi_path;
                info.shi_permissions = result.shi_permissions;
                info.shi_remark = result.shi_remark;
                info.shi_reserved = result.shi_reserved;
                info.shi_sd = sd;
                info.shi_type = result.shi_type;
                // Returning from inside try still runs the finally block, so the buffer is freed
                // after the copy.
                return info;
            }
            finally
            {
                ret = NativeMethods.NetApiBufferFree(data);
            }
        }

        internal static int GetShareFlags(string serverName, string shareName)
        {
            int result;

            IntPtr data = IntPtr.Zero;

            int ret = NativeMethods.NetShareGetInfo(serverName, shareName, 1005, ref data);
            if (ret != 0)
            {
                throw new Win32Exception(ret);
            }
            try
            {
                ShareInfo1005Native shi = (ShareInfo1005Native)Marshal.PtrToStructure(data, typeof(ShareInfo1005Native));
                result = shi.shi1005_flags;
            }
            finally
            {
                ret = NativeMethods.NetApiBufferFree(data);
            }

            return result;
        }
    }
}
