using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;


namespace EllaVan.CommonHelper
{
    /// <summary>
    ///     A memory handle that is managed by safe code
    /// </summary>
    public class SafeHGlobalHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Takes ownership of memory from Marshal.AllocHGlobal. A zero or -1 handle counts as
        /// invalid and is never freed.
        /// </summary>
        public SafeHGlobalHandle(IntPtr handle)
            : base(true)
        {
            SetHandle(handle);
        }

        protected override bool ReleaseHandle()
        {
            Marshal.FreeHGlobal(handle);
            return true;
        }

    }
}
