using System;
using System.Runtime.InteropServices;

namespace EllaVan.CommonHelper
{
    internal static class NativeAPI
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);
    }
}
