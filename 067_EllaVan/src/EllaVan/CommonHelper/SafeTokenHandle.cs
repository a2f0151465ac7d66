/*
 * Wraps an owned native token handle so the runtime closes it once through CloseHandle; zero and
 * minus one count as invalid.
 */
using System;
using Microsoft.Win32.SafeHandles;


namespace EllaVan.CommonHelper
{
    public class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeTokenHandle(IntPtr handle)
            : base(true)
        {
            SetHandle(handle);
        }

        protected override bool ReleaseHandle()
        {
            NativeAPI.CloseHandle(handle);
            return true;
        }
    }
}
