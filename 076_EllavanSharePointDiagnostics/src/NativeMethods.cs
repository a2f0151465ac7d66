/*
 * Exposes the Win32 OutputDebugString call, which sends text to an attached debugger.
 */
using System.Runtime.InteropServices;

namespace Ellavan.SharePoint.Diagnostics
{
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        public static extern void OutputDebugString(string str);
    }
}
