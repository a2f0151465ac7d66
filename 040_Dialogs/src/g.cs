using System.Diagnostics;

/// <summary>
/// The obfuscator's helper for the first process of a lookup, or null when none runs.
/// </summary>
internal static class g
{
    internal static Process bn(Process[] processes)
    {
        return processes.Length != 0 ? processes[0] : null;
    }
}
