/*
 * Brings a process's main window forward, first calling ShowWindow with command 9 when the window
 * is iconic.
 */
using System.Diagnostics;

internal static class WindowRestorer
{
    internal static void RestoreWindow(Process process)
    {
        System.IntPtr hwnd = process.MainWindowHandle;

        if (User32Native.IsIconic(hwnd))
        {
            User32Native.ShowWindow(hwnd, 9);
        }

        User32Native.SetForegroundWindow(hwnd);
    }
}
