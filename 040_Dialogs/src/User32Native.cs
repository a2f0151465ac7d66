/*
 * Declares three user32 functions: test whether a window is minimized, change its show state, and
 * bring it to the foreground.
 */
using System;
using System.Runtime.InteropServices;

internal sealed class User32Native
{
    [DllImport("User32.dll")]
    internal static extern bool ShowWindow(IntPtr hwnd, int command);

    [DllImport("User32.dll")]
    internal static extern bool IsIconic(IntPtr hwnd);

    [DllImport("user32.dll")]
    internal static extern bool SetForegroundWindow(IntPtr hwnd);
}
