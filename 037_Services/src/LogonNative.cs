/*
 * Declares the imports for logging a user on, duplicating the resulting token at an impersonation
 * level, and closing a raw handle.
 */
using System;
using System.Runtime.InteropServices;

internal static class LogonNative
{
    /// <summary>
    /// The token comes back wrapped in a SafeNativeHandle. SetLastError keeps the Win32 error code
    /// readable after a false return.
    /// </summary>
    [DllImport("advapi32.dll", EntryPoint = "LogonUser", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out SafeNativeHandle token);

    [DllImport("advapi32.dll", EntryPoint = "DuplicateToken", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern bool DuplicateToken(SafeNativeHandle existingToken, int impersonationLevel, out SafeNativeHandle duplicateToken);

    /// <summary>
    /// Takes a bare IntPtr, so it closes handles that are not wrapped in SafeNativeHandle.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "CloseHandle", CharSet = CharSet.Auto)]
    internal static extern bool CloseHandle(IntPtr handle);
}
