using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Ellavan.Vma.Common
{
    /// <summary>
    /// The Windows calls of this part (StreamUtils flushes a file to disk).
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool FlushFileBuffers(SafeFileHandle hFile);
    }
}
