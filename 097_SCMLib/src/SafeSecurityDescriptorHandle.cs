/*
 * Holds a copy of a security descriptor's bytes in unmanaged memory that the handle owns and frees
 * through FreeHGlobal when released.
 */
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace SCMLib {
    internal class SafeSecurityDescriptorHandle : SafeHandleZeroOrMinusOneIsInvalid {
        public SafeSecurityDescriptorHandle(byte[] securityDescriptor) : base(true) {
            SetHandle(Marshal.AllocHGlobal(securityDescriptor.Length));
            Marshal.Copy(securityDescriptor, 0, handle, securityDescriptor.Length);
        }

        protected override bool ReleaseHandle() {
            Marshal.FreeHGlobal(handle);
            return true;
        }
    }
}
