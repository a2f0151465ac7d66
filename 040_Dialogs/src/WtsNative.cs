/*
 * Declares the Wtsapi32 functions that query one item of session information into a native buffer
 * and free that buffer.
 */
using System;
using System.Runtime.InteropServices;

internal sealed partial class WtsNative
{
    [DllImport("Wtsapi32.dll")]
    internal static extern bool WTSQuerySessionInformation(IntPtr server, int session, ae wts, out IntPtr buffer, out int count);

    [DllImport("Wtsapi32.dll")]
    internal static extern void WTSFreeMemory(IntPtr memory);
}
