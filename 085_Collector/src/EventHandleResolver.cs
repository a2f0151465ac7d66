/*
 * Rebuilds a wait handle from a numeric OS handle value passed in through an environment variable.
 * OpenInheritedEventHandle reads and parses the value, then CreateEventFromHandle duplicates it
 * within the current process and swaps the copy into a fresh AutoResetEvent.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using Ellavan.SQLA.Common.Native;

internal static class EventHandleResolver
{
    private const uint DuplicateSameAccess = 2u;

    /// <summary>
    /// Returns null instead of throwing: a missing or empty variable logs a warning, and a
    /// non-numeric or out-of-range value or a failed duplication is caught below and also gives
    /// null.
    /// </summary>
    public static EventWaitHandle OpenInheritedEventHandle()
    {
        try
        {
            string handleValue = Environment.GetEnvironmentVariable(StringTable.jk(-128503998));
            if (string.IsNullOrEmpty(handleValue))
            {
                Trace.TraceWarning(StringTable.jk(-128504050));
                return null;
            }
            return CreateEventFromHandle(Convert.ToInt64(handleValue));
        }
        catch (Exception ex)
        {
            Trace.TraceWarning(string.Format(StringTable.jk(-128503832), ex));
            return null;
        }
    }

    private static SafeWaitHandle DuplicateEventHandle(long handle)
    {
        SafeWaitHandle duplicate;
        // Source and target process are both the current one, access is copied from the source
        // handle (value 2), and the copy is marked inheritable.
        bool duplicated = NativeMethods.DuplicateHandle(NativeMethods.GetCurrentProcess().DangerousGetHandle(), new IntPtr(handle),
            NativeMethods.GetCurrentProcess().DangerousGetHandle(), out duplicate, 0u, true, DuplicateSameAccess);
        if (!duplicated)
        {
            throw new Win32Exception(string.Format(StringTable.jk(-128503862), handle));
        }
        return duplicate;
    }

    private static EventWaitHandle CreateEventFromHandle(long handle)
    {
        AutoResetEvent waitHandle = new AutoResetEvent(false);
        waitHandle.SafeWaitHandle = DuplicateEventHandle(handle);
        return waitHandle;
    }
}
