/*
 * Caches Environment.MachineName and rereads it only when a call comes more than an hour after the
 * last refresh, timed with DateTime.Now file times.
 */
using System;

internal static class MachineNameCache
{
    private static string machineName = Environment.MachineName;
    private static long lastRefresh = DateTime.Now.ToFileTime();

    internal static string GetMachineName()
    {
        long now = DateTime.Now.ToFileTime();
        // Refresh once an hour (file time counts 100 ns ticks).
        if (now - lastRefresh > 36000000000L)
        {
            machineName = Environment.MachineName;
            lastRefresh = now;
        }
        return machineName;
    }
}
