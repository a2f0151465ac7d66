/*
 * Reads the string values of an installation key under HKEY_LOCAL_MACHINE and supplies small path
 * helpers. The key's subkey path is chosen through GetInstallationRegKeyPath, which depends on
 * Is64BitProcess.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

internal static class PathHelper
{
    public static IDictionary<string, string> GetRegistryValues()
    {
        using (var hkey = Registry.LocalMachine.OpenSubKey(GetInstallationRegKeyPath()))
        {
            // A missing key gives an empty dictionary, not null.
            if (hkey == null)
                return new Dictionary<string, string>();

            var ret = new Dictionary<string, string>();
            foreach (var valueName in hkey.GetValueNames())
            {
                // Values that are not strings, such as DWORD, are skipped.
                if (hkey.GetValueKind(valueName) != RegistryValueKind.String)
                    continue;

                ret.Add(valueName, (string)hkey.GetValue(valueName));
            }

            return ret;
        }
    }

    public static string AppendDirectorySeparator(string path)
    {
        // Null or empty input is returned unchanged. Otherwise "C:\logs" becomes "C:\logs\", while
        // "C:\logs\" or "C:/logs/" is kept as is.
        if (!string.IsNullOrEmpty(path))
        {
            if (path.EndsWith(Path.DirectorySeparatorChar.ToString()))
                return path;

            if (path.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                return path;

            return path + Path.DirectorySeparatorChar;
        }

        return path;
    }

    public static string ConvertToFullPath(string path)
    {
        return Path.GetFullPath(path);
    }

    public static bool Is64BitProcess()
    {
        // The pointer size is 8 bytes in a 64-bit process and 4 in a 32-bit one. Any other size
        // throws.
        if (System.IntPtr.Size == 8)
            return true;

        if (System.IntPtr.Size == 4)
            return false;

        throw new System.NotSupportedException(string.Format(ResourceStrings.Lookup(1475265788), System.IntPtr.Size));
    }

    private static string GetInstallationRegKeyPath()
    {
        return Is64BitProcess()
            ? ResourceStrings.Lookup(1475265623)
            : ResourceStrings.Lookup(1475265671);
    }
}
