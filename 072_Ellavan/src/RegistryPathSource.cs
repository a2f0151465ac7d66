/*
 * Resolves data folders against a remap table whose keys are leading path components and whose
 * values are target folders. The empty key, if present, supplies the base data path. Environment
 * variables are expanded in the inputs and in the mapped values. Each result goes through
 * SystemHelpers.EnsureTrailingSeparator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.Common.DataPathResolver;

internal sealed class RegistryPathSource : IDataPathResolver
{
    private readonly string m_baseDataPath;
    private readonly IDictionary<string, string> m_remaps;

    public RegistryPathSource(IDictionary<string, string> remaps)
    {
        if (remaps == null)
            throw new ArgumentNullException(ResourceStringLoader.GetString(1030562897));

        m_remaps = remaps;
        // Without an empty-key entry, the default resolver's base path is used instead.
        m_baseDataPath = remaps.ContainsKey(string.Empty)
                             ? ExpandEnvironmentVariables(remaps[string.Empty])
                             : DefaultDataPathResolver.Instance.GetBaseDataPath();

        // A relative base is placed under a resource-named folder, after expanding environment
        // variables in that folder.
        if (!Path.IsPathRooted(m_baseDataPath))
            m_baseDataPath = Path.Combine(ExpandEnvironmentVariables(ResourceStringLoader.GetString(1030562854)), m_baseDataPath);

        m_baseDataPath = SystemHelpers.EnsureTrailingSeparator(m_baseDataPath);
    }

    public string GetBaseDataPath()
    {
        return m_baseDataPath;
    }

    public string ResolveDataPath(string path)
    {
        path = ExpandEnvironmentVariables(path);

        // Rooted input skips the remap table entirely.
        if (Path.IsPathRooted(path))
            return SystemHelpers.EnsureTrailingSeparator(path);

        string redirectFrom;
        string relativePartOfPath;

        ExtractRedirectFromAndRelativePartOfPath(path, out redirectFrom, out relativePartOfPath);

        // With a remap of Logs to D:\Data, the path Logs\App gives the key Logs and the relative
        // part App, so the result is D:\Data\App. With no matching key, the whole path stays
        // relative and lands under the base path.
        var fullResultPath = !redirectFrom.Equals(string.Empty)
                           ? Path.Combine(ExpandEnvironmentVariables(m_remaps[redirectFrom]), relativePartOfPath)
                           : relativePartOfPath;

        // The resulting path can be either relative to the base data path or absolute
        return SystemHelpers.EnsureTrailingSeparator(Path.IsPathRooted(fullResultPath) ? fullResultPath : Path.Combine(GetBaseDataPath(), fullResultPath));
    }

    private static bool PathStartsWith(string path, string with)
    {
        // Only whole leading components match. For example, Logs matches Logs and Logs\x but not
        // LogsOld, because the next character must be a separator or the end of the path.
        return path.IndexOf(with) == 0 && (path.Length == with.Length || path[with.Length] == Path.DirectorySeparatorChar);
    }

    private static string TrimBeginningPathChars(string path)
    {
        var trimChar = Path.DirectorySeparatorChar;
        // Only one leading separator is removed.
        return path.StartsWith(trimChar.ToString()) ? path.Substring(1) : path;
    }

    private static string ExpandEnvironmentVariables(string path)
    {
        return Environment.ExpandEnvironmentVariables(path);
    }

    private void ExtractRedirectFromAndRelativePartOfPath(string path, out string redirectFrom, out string relativePartOfPath)
    {
        redirectFrom = string.Empty;
        relativePartOfPath = string.Empty;

        foreach (var redirectRule in m_remaps.Keys)
        {
            if (!PathStartsWith(path, redirectRule))
                continue;

            // The longest matching key wins. For example, for Logs\Old\x the key Logs\Old beats
            // Logs. An empty key never replaces the initial empty value.
            if (redirectRule.Length > redirectFrom.Length)
                redirectFrom = redirectRule;
        }

        // Cuts the matched prefix and its following separator, so Logs\App becomes App.
        relativePartOfPath = TrimBeginningPathChars(path.Substring(redirectFrom.Length));
    }
}
