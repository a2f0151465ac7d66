using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

/// <summary>
/// Path and registry helpers of the data path resolvers.
/// </summary>
internal static class PathHelper
{
    /// <summary>
    /// The Data360Dsp key under HKLM; its string values map path ids to folders, the empty name
    /// setting the base folder.
    /// </summary>
    private const string RegistryKeyPath = @"SOFTWARE\Ellavan\Data360Dsp";

    /// <summary>
    /// Returns the string values of the Data360Dsp key by name. A missing key yields an empty
    /// map, so the resolver falls back to the default base path.
    /// </summary>
    public static IDictionary<string, string> GetRegistryKeyName()
    {
        var values = new Dictionary<string, string>();
        using (var key = Registry.LocalMachine.OpenSubKey(RegistryKeyPath))
        {
            if (key == null)
                return values;

            foreach (var valueName in key.GetValueNames())
            {
                if (key.GetValueKind(valueName) == RegistryValueKind.String)
                    values.Add(valueName, (string)key.GetValue(valueName));
            }
        }

        return values;
    }

    /// <summary>
    /// Null becomes empty and leading separators are dropped, so the result stays relative.
    /// </summary>
    public static string NormalizePath(string path)
    {
        return (path ?? string.Empty).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }

    public static string ConvertToFullPath(string path)
    {
        return Path.GetFullPath(path);
    }
}
