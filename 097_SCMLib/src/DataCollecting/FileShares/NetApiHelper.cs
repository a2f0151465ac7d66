using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SCMLib.ServerAnalysis.Native;

namespace SCMLib.DataCollecting.FileShares
{
    /// <summary>
    /// Thin wrappers over the netapi32 share queries (062's, over this library's NetApi wrapper).
    /// Every buffer the API returns is released in a finally block.
    /// </summary>
    internal static class NetApiHelper
    {
        public const uint MaxPrefferedLength = unchecked((uint)-1);
        public const int NerrSuccess = 0;
        public const int ErrorMoreData = 234;

        /// <summary>
        /// The shares of a server at level 2 (ShareInfo2); any other T throws.
        /// </summary>
        public static ICollection<T> EnumerateShare<T>(string servername)
        {
            if (typeof(T) != typeof(ShareInfo2))
                throw new ArgumentException(typeof(T).ToString());

            var list = new List<T>();
            int resumeHandle = 0;
            int result;
            do
            {
                IntPtr bufPtr;
                int entriesRead, totalEntries;
                result = NativeMethods.NetApiWrapper.NetShareEnum(servername, 2, out bufPtr, MaxPrefferedLength, out entriesRead, out totalEntries, ref resumeHandle);
                if (result != NerrSuccess && result != ErrorMoreData)
                    throw new Win32Exception(result);
                try
                {
                    IntPtr itemPtr = bufPtr;
                    for (int i = 0; i < entriesRead; i++)
                    {
                        T info = (T)Marshal.PtrToStructure(itemPtr, typeof(T));
                        list.Add(info);
                        itemPtr = new IntPtr(itemPtr.ToInt64() + Marshal.SizeOf(typeof(T)));
                    }
                }
                finally
                {
                    NativeMethods.NetApiWrapper.NetApiBufferFree(bufPtr);
                }
            }
            while (result == ErrorMoreData);
            return list;
        }

        /// <summary>
        /// The share's level-502 information, its security descriptor copied out of the API buffer.
        /// </summary>
        internal static ShareInfo502 GetShareInfo(string serverName, string shareName)
        {
            IntPtr data = IntPtr.Zero;
            int ret = NativeMethods.NetApiWrapper.NetShareGetInfo(serverName, shareName, 502, ref data);
            if (ret != NerrSuccess)
                throw new Win32Exception(ret);
            try
            {
                var shi = (ShareInfo502Native)Marshal.PtrToStructure(data, typeof(ShareInfo502Native));
                byte[] sd = null;
                if (shi.shi_security_descriptor != IntPtr.Zero)
                {
                    int sdSize = NativeMethods.GetSecurityDescriptorLength(shi.shi_security_descriptor);
                    sd = new byte[sdSize];
                    Marshal.Copy(shi.shi_security_descriptor, sd, 0, sdSize);
                }
                return new ShareInfo502
                {
                    shi_current_uses = shi.shi_current_uses,
                    shi_max_uses = shi.shi_max_uses,
                    shi_netname = shi.shi_netname,
                    shi_passwd = shi.shi_passwd,
                    shi_path = shi.shi_path,
                    shi_permissions = shi.shi_permissions,
                    shi_remark = shi.shi_remark,
                    shi_reserved = shi.shi_reserved,
                    shi_sd = sd,
                    shi_type = shi.shi_type
                };
            }
            finally
            {
                NativeMethods.NetApiWrapper.NetApiBufferFree(data);
            }
        }
    }
}
