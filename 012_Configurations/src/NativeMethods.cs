/*
 * Imports the Win32 WaitForMultipleObjects call so callers can block on several native handles,
 * with the error code kept for Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;

internal static class NativeMethods
{
	[DllImport("kernel32.dll", SetLastError = true, EntryPoint = "WaitForMultipleObjects")]

	public static extern UInt32 WaitForMultipleObjects(
		UInt32 numberOfObjects,
		IntPtr[] lpHandles,
		[MarshalAs(UnmanagedType.Bool)] Boolean waitAll,
		UInt32 milliseconds
	);
}
