/*
 * Attaches the filter port named by DriverManager.PortNameString to volumes and records which
 * device targets it has attached. RegisterAllPorts lists the logical drive roots, strips their
 * trailing backslash and hands each to RegisterPort. RegisterPort and UnregisterPort turn a path
 * into its device target with DeviceNameResolver.QueryDeviceTarget and lowercase it. They call
 * FilterAttach or FilterDetach only when the shared registeredPorts list shows the device as
 * absent or present. While PortNameString is empty, both only log.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

internal static class PortRegistry
{
    /// <summary>
    /// Lowercased device targets, one entry per device, shared by the register and unregister
    /// paths.
    /// </summary>
    private static List<string> registeredPorts = new List<string>();

    internal static List<string> GetRegisteredPorts()
    {
        // Returns a fresh copy, so callers can't change the registry through it; with nothing
        // registered the copy is empty.
        var pps = new List<string>();
        if (registeredPorts.Count > 0)
            pps.AddRange(registeredPorts);

        return pps;
    }

    internal static void RegisterAllPorts()
    {
        IntPtr buffer = IntPtr.Zero;
        IntPtr scratch = IntPtr.Zero;
        try
        {
            // With a zero-size buffer the call returns the needed size in characters, counting the
            // final extra null.
            int length = NativeMethods.GetLogicalDriveStrings(0, IntPtr.Zero);
            if (length == 0)
            {
                int error = Marshal.GetLastWin32Error();
                Logger.QuickLog(
                    StringDecoder.ResolveString(-1547231185),
                    StringDecoder.ResolveString(-1547231032) + error.ToString(CultureInfo.InvariantCulture));
            }

            // Sizes are in UTF-16 characters, so the byte count is twice the length.
            buffer = Marshal.AllocHGlobal(length * 2);
            NativeMethods.ZeroMemory(buffer, new IntPtr(length * 2));
            int written = NativeMethods.GetLogicalDriveStrings(length, buffer);
            if (written == 0)
            {
                int error = Marshal.GetLastWin32Error();
                Logger.QuickLog(
                    StringDecoder.ResolveString(-1547231185),
                    StringDecoder.ResolveString(-1547231032) + error.ToString(CultureInfo.InvariantCulture));
                if (buffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(buffer);
                return;
            }

            // A successful fill returns the characters written without the final null, so it must
            // be one less than the first size; with roots "C:\" and "D:\" the first call gives 9
            // and the second 8. Any other value means the drive set changed between the two calls,
            // and the method returns without registering anything.
            if (written + 1 != length)
            {
                Logger.QuickLog(
                    StringDecoder.ResolveString(-1547231185),
                    string.Format(CultureInfo.InvariantCulture, StringDecoder.ResolveString(-1547231082), length, written));
                if (buffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(buffer);
                return;
            }

            // The buffer holds null-terminated drive roots, ended by an extra null.
            bool previousWasNull = false;
            string current = string.Empty;
            var drives = new List<string>();
            // Walks the buffer one UTF-16 unit at a time; a null closes the current root, and a
            // second null in a row ends the list. A null at index 0, as when no drives are listed,
            // yields an empty root that is logged and skipped.
            for (int i = 0; i < length; i++)
            {
                char c = (char)Marshal.ReadInt16(new IntPtr(buffer.ToInt64() + i * 2));
                if (c == 0)
                {
                    if (previousWasNull)
                        break;

                    previousWasNull = true;
                    if (string.IsNullOrEmpty(current))
                    {
                        Logger.QuickLog(StringDecoder.ResolveString(-1547231185), StringDecoder.ResolveString(-1547231066));
                    }
                    else
                    {
                        current = current.TrimEnd('\\');
                        drives.Add(current);
                    }
                    current = string.Empty;
                }
                else
                {
                    previousWasNull = false;
                    current += c.ToString();
                }
            }

            scratch = Marshal.AllocHGlobal(65536);
            NativeMethods.ZeroMemory(scratch, new IntPtr(65536));
            foreach (string drive in drives)
                RegisterPort(drive);

            Marshal.FreeHGlobal(buffer);
            // Zeroing the freed pointers keeps the catch block from freeing them a second time.
            buffer = IntPtr.Zero;
            Marshal.FreeHGlobal(scratch);
            scratch = IntPtr.Zero;
        }
        catch (Exception ex)
        {
            Logger.QuickLog(StringDecoder.ResolveString(-1547231185), StringDecoder.ResolveString(-1547231032) + ex);
            if (buffer != IntPtr.Zero)
                Marshal.FreeHGlobal(buffer);
            if (scratch != IntPtr.Zero)
                Marshal.FreeHGlobal(scratch);
        }
    }

    internal static void RegisterPort(string path)
    {
        if (string.IsNullOrEmpty(DriverFilter.DriverManager.PortNameString))
        {
            Logger.QuickLog(StringDecoder.ResolveString(-1547230882), StringDecoder.ResolveString(-1547224972));
            return;
        }

        if (string.IsNullOrEmpty(path))
        {
            Logger.QuickLog(StringDecoder.ResolveString(-1547231185), StringDecoder.ResolveString(-1547230861));
            return;
        }

        string device = DeviceNameResolver.QueryDeviceTarget(path);
        if (string.IsNullOrEmpty(device))
        {
            Logger.QuickLog(StringDecoder.ResolveString(-1547231185), StringDecoder.ResolveString(-1547230868));
            return;
        }

        // QueryDeviceTarget lowercases only its input, so the result is lowercased here to make
        // the Contains check and the stored entries compare in one case.
        device = device.ToLowerInvariant();
        if (!registeredPorts.Contains(device))
        {
            int result = NativeMethods.FilterAttach(DriverFilter.DriverManager.PortNameString, device, IntPtr.Zero, 0, IntPtr.Zero);
            if (result != 0)
            {
                Logger.QuickLog(
                    StringDecoder.ResolveString(-1547230882),
                    StringDecoder.ResolveString(-1547230921) + result.ToString(CultureInfo.InvariantCulture));
            }
            // The device is recorded even when FilterAttach returned a nonzero result, so later
            // calls for the same path won't try to attach it again.
            registeredPorts.Add(device);
        }
    }

    internal static void UnregisterPort(string path)
    {
        if (string.IsNullOrEmpty(DriverFilter.DriverManager.PortNameString))
        {
            Logger.QuickLog(StringDecoder.ResolveString(-1547230933), StringDecoder.ResolveString(-1547224972));
            return;
        }

        if (string.IsNullOrEmpty(path))
        {
            Logger.QuickLog(StringDecoder.ResolveString(-1547230776), StringDecoder.ResolveString(-1547230861));
            return;
        }

        string device = DeviceNameResolver.QueryDeviceTarget(path);
        if (string.IsNullOrEmpty(device))
        {
            Logger.QuickLog(StringDecoder.ResolveString(-1547230776), StringDecoder.ResolveString(-1547230868));
            return;
        }

        device = device.ToLowerInvariant();
        if (registeredPorts.Contains(device))
        {
            int result = NativeMethods.FilterDetach(DriverFilter.DriverManager.PortNameString, device, IntPtr.Zero);
            if (result != 0)
            {
                Logger.QuickLog(
                    StringDecoder.ResolveString(-1547230933),
                    StringDecoder.ResolveString(-1547230921) + result.ToString(CultureInfo.InvariantCulture));
            }
            // Removal happens whatever FilterDetach returned, mirroring RegisterPort.
            registeredPorts.Remove(device);
        }
    }
}
