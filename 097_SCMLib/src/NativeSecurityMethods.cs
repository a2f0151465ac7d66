using System;
using System.Runtime.InteropServices;

namespace SCMLib {
    /// <summary>
    /// advapi32 calls on a security descriptor held in unmanaged memory.
    /// </summary>
    internal static class NativeSecurityMethods {
        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetSecurityDescriptorSacl(SafeSecurityDescriptorHandle pSecurityDescriptor,
            [MarshalAs(UnmanagedType.Bool)] out bool lpbSaclPresent, out IntPtr pSacl,
            [MarshalAs(UnmanagedType.Bool)] out bool lpbSaclDefaulted);
    }
}
