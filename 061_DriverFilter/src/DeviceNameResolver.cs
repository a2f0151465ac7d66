/*
 * Maps a path to Windows device names through two native lookups. QueryDeviceTarget trims trailing
 * backslashes, lowercases the path and asks QueryDosDevice for its device target, while
 * QueryDeviceName asks FilterGetDosName for the DOS name of a path. Each method allocates a 64 KiB
 * unmanaged buffer, zeroes it, reads a UTF-16 string from it and frees it. Every failure is logged
 * and returns an empty string rather than throwing.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

internal static class DeviceNameResolver
{
    /// <summary>
    /// Win32 code that QueryDosDevice leaves when the name has no mapping; it gets its own log
    /// message, while other codes are logged with their number.
    /// </summary>
    private const int ERROR_FILE_NOT_FOUND = 2;

    internal static string QueryDeviceTarget(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            Logger.QuickLog(StringDecoder.ResolveString(-1547230743), StringDecoder.ResolveString(-1547230795));
            return string.Empty;
        }

        // A root such as "C:\" becomes "c:", the form QueryDosDevice expects for a drive letter.
        string device = path.TrimEnd('\\').ToLowerInvariant();
        IntPtr buffer = Marshal.AllocHGlobal(65536);
        // There is no finally block, so each return path and the catch free the buffer themselves;
        // a new exit must do the same.
        try
        {
            NativeMethods.ZeroMemory(buffer, new IntPtr(65536));
            // 32768 UTF-16 characters fill the 65536-byte buffer; the returned count includes the
            // terminating nulls, which TrimEnd removes below.
            int length = NativeMethods.QueryDosDevice(device, buffer, 32768);
            if (length == 0)
            {
                int error = Marshal.GetLastWin32Error();
                if (error == ERROR_FILE_NOT_FOUND)
                {
                    Marshal.FreeHGlobal(buffer);
                    Logger.QuickLog(StringDecoder.ResolveString(-1547230743), StringDecoder.ResolveString(-1547230811) + path);
                    return string.Empty;
                }

                Logger.QuickLog(
                    StringDecoder.ResolveString(-1547230743),
                    StringDecoder.ResolveString(-1547230633) + error.ToString(CultureInfo.InvariantCulture) +
                    StringDecoder.ResolveString(-1547230603) + path);
                Marshal.FreeHGlobal(buffer);
                return string.Empty;
            }

            string target = string.Empty;
            if (length != 0)
                target = Marshal.PtrToStringUni(buffer, length);
            Marshal.FreeHGlobal(buffer);
            return target.TrimEnd('\0');
        }
        catch (Exception ex)
        {
            Logger.QuickLog(StringDecoder.ResolveString(-1547230743), StringDecoder.ResolveString(-1547230617) + ex);
            Marshal.FreeHGlobal(buffer);
            return string.Empty;
        }
    }

    internal static string QueryDeviceName(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            Logger.QuickLog(StringDecoder.ResolveString(-1547230743), StringDecoder.ResolveString(-1547230795));
            return string.Empty;
        }

        IntPtr buffer = Marshal.AllocHGlobal(65536);
        try
        {
            NativeMethods.ZeroMemory(buffer, new IntPtr(65536));
            int result = NativeMethods.FilterGetDosName(path, buffer, 65536);
            if (result != 0)
            {
                Logger.QuickLog(
                    StringDecoder.ResolveString(-1547230693),
                    StringDecoder.ResolveString(-1547230681) + result.ToString(CultureInfo.InvariantCulture) +
                    StringDecoder.ResolveString(-1547230521) + path);
                Marshal.FreeHGlobal(buffer);
                return string.Empty;
            }

            string name = Marshal.PtrToStringUni(buffer);
            Marshal.FreeHGlobal(buffer);
            return name.TrimEnd('\0');
        }
        catch (Exception ex)
        {
            Logger.QuickLog(StringDecoder.ResolveString(-1547230693), StringDecoder.ResolveString(-1547231032) + ex);
            Marshal.FreeHGlobal(buffer);
            return string.Empty;
        }
    }
}
