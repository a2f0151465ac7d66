/* This module provides native .NET bindings to some methods of Win32 API */

using System;
using System.Runtime.InteropServices;
using SCMLib.StateInTime.Library.Common.ContextLock;

namespace SCMLib.ServerAnalysis.Native
{
    /// <summary>
    /// Exposes single shared NetApi and AdvApi wrappers plus a few direct Win32 imports.
    /// </summary>
    internal static class NativeMethods
    {
        private static readonly INetApiFunctions _NetApi;
        private static readonly IAdvApiFunctions _AdvApi;

        /// <summary>
        /// Runs once, before the class is first used, so every caller shares the same two wrapper
        /// instances.
        /// </summary>
        static NativeMethods()
        {
            // One lock instance goes to both wrappers, so NetApi and AdvApi calls aimed at the
            // same server are serialized against each other, not only within each family.
            IContextLock<string> contextLock = new CriticalSectionContextLock<string>();

            _NetApi = new NetApiFunctionsServerExclusiveWrapper(new NetApiFunctions(), contextLock);

            _AdvApi = new AdvApiFunctionsServerExclusiveWrapper(new AdvApiFunctions(), contextLock);
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetDiskFreeSpaceEx", SetLastError = true)]
        public static extern bool GetDiskFreeSpaceEx(string drive, out long freeBytesAvailable, out long totalNumberOfBytes, out long totalNumberOfFreeBytes);

        /// <summary>
        /// Both pointers must reference valid SIDs, because the comparison reads native memory
        /// directly.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool EqualSid(IntPtr sid1, IntPtr sid2);

        [DllImport("advapi32.dll")]
        internal static extern int GetSecurityDescriptorLength(IntPtr sd);

        public static INetApiFunctions NetApiWrapper
        {
            get
            {
                return _NetApi;
            }
        }

        public static IAdvApiFunctions AdvApiWrapper
        {
            get
            {
                return _AdvApi;
            }
        }

        /// <summary>
        /// The NetApi functions return this value when they succeed. Any other value is an error
        /// code.
        /// </summary>
        public const uint NerrSuccess = 0;
    }
}
