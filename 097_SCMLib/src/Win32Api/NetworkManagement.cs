using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SCMLib.Win32Api
{
    /// <summary>
    /// Results of the network management (NetApi32) functions.
    /// </summary>
    internal static class NetworkManagement
    {
        private const int NERR_Success = 0;

        /// <summary>
        /// A result other than NERR_Success becomes a Win32Exception.
        /// </summary>
        public static void ThrowExceptionForWin32Error(int result)
        {
            if (result != NERR_Success)
                throw new Win32Exception(result);
        }
    }

    /// <summary>USER_INFO_20 of NetUserGetInfo.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal class UserInfo20
    {
        public string name;
        public string full_name;
        public string comment;
        public int flags;
        public int rid;
    }
}
