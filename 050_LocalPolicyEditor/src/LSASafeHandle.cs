/*
 * A SafeHandle that owns an LSA handle and closes it with LsaClose when released.
 * ThrowExceptionForWin32Error turns a nonzero code into a Win32Exception.
 */
namespace LocalPolicyEditor
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using Microsoft.Win32.SafeHandles;
    using System.Security.Permissions;

    public class LSASafeHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        [DllImport("Advapi32.dll", EntryPoint = "LsaClose")]
        private static extern int LsaClose(IntPtr p0);

        /// <summary>
        /// Passes ownsHandle = true, so ReleaseHandle runs when the handle is disposed or
        /// finalized.
        /// </summary>
        public LSASafeHandle() : base(true)
        {
        }

        public static void ThrowExceptionForWin32Error(int res)
        {
            if (res != 0)
            {
                throw new Win32Exception(res);
            }
        }

        /// <summary>
        /// Reports success only when LsaClose returns 0.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            return LsaClose(this.handle) == 0;
        }
    }
}
