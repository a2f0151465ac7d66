using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using Ellavan.Common.DataPathResolver;

/// <summary>
/// Resolves path ids against a map of named roots. The empty key, when present, sets the base
/// folder.
/// </summary>
internal sealed class ConfiguredDataPathResolver : IDataPathResolver
{
    private readonly string _basePath;
    private readonly IDictionary<string, string> _pathesMap;

    public ConfiguredDataPathResolver(IDictionary<string, string> pathesMap)
    {
        if (pathesMap == null)
            throw new ArgumentNullException("pathesMap");

        _pathesMap = pathesMap;

        // In case there's no base path config set, try to use default one
        _basePath = pathesMap.ContainsKey(string.Empty) ? ExpandString(pathesMap[string.Empty]) : DefaultDataPathResolver.Instance.GetBaseDataPath();
        // A relative base is anchored under the expanded Program Files path.
        if (!Path.IsPathRooted(_basePath))
        {
            _basePath = Path.Combine(ExpandString(WellKnownDataPath.ProgramFiles), _basePath);
        }
        _basePath = PathHelper.ConvertToFullPath(_basePath);
        
    }

    /// <summary>
    /// Returns absolute path to the base data directory.
    /// </summary>
    /// <returns>Absolute path to data directory.</returns>
    public string GetBaseDataPath()
    {
        return _basePath;
    }

    /// <summary>
    /// Rooted ids are returned normalised as they are. Otherwise the longest matching map key is
    /// swapped for its configured folder, and a still-relative result is placed under the base
    /// path. For example, with "Logs" mapped to "D:\L", the id "Logs\A" becomes "D:\L\A".
    /// </summary>
    public string ResolveDataPath(string pathId)
    {
        pathId = ExpandString(pathId);
        if (Path.IsPathRooted(pathId))
            return PathHelper.ConvertToFullPath(pathId);

        string subPath;
        string cutLeftPathPart;
        GetAndRemovePrefix(pathId, out subPath, out cutLeftPathPart);

        // An empty prefix means no key matched, so the remainder is used as it stands.
        var subPathDir = !subPath.Equals(string.Empty)
            ? Path.Combine(ExpandString(_pathesMap[subPath]), cutLeftPathPart)
            : cutLeftPathPart;
        var path = (Path.IsPathRooted(subPathDir))
            ? subPathDir
            : Path.Combine(GetBaseDataPath(), subPathDir);

        return PathHelper.ConvertToFullPath(path);
    }
 
    /// <summary>
    /// The method checks if anyone of the subpath items from the array go in the start of a path
    /// </summary>
    /// <param name="path"></param>
    /// <param name="firstSubPath"></param>
    /// <returns></returns>
    private static bool CheckAsStartFromSubPath(string path, string firstSubPath)
    {
        // Matches only on whole path segments: "Logs" matches "Logs" and "Logs\x" but not
        // "LogsOld".
        return path.IndexOf(firstSubPath) == 0 && ((path.Length == firstSubPath.Length) || path[firstSubPath.Length] == Path.DirectorySeparatorChar);
    }

    /// <summary>
    /// Method removes directory seporator at the beginning of an array if was found.
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    private static string RemoveBeginningDirChar(string input)
    {
        string directoryChar = string.Empty;
        char dc = Path.DirectorySeparatorChar;
        if (input.StartsWith(directoryChar = dc.ToString()))
            return input.Substring(1);
        return input;
    }

    /// <summary>
    /// Method expands the string and returns it.
    /// </summary>
    /// <param name="inputString"></param>
    /// <returns></returns>
    private static string ExpandString(string inputString)
    {
        string expandedString = inputString;
        expandedString = Environment.ExpandEnvironmentVariables(expandedString);
        return expandedString;
    }

    /// <summary>
    /// The method seporate the parts of the path and return them
    /// </summary>
    /// <param name="input"></param>
    /// <param name="prefix"></param>
    /// <param name="suffix"></param>
    private void GetAndRemovePrefix(string input, out string prefix, out string suffix)
    {
        string nextSubPath = string.Empty;
        prefix = string.Empty;
        suffix = string.Empty;

        // The longest matching key wins regardless of dictionary order. The empty key matches only
        // an empty input, since the next-character test needs a separator.
        foreach (var subPath in _pathesMap.Keys)
        {
            nextSubPath = subPath;
            if (!CheckAsStartFromSubPath(input, nextSubPath))
            {
                continue;
            }
            if (nextSubPath.Length > prefix.Length)
                prefix = nextSubPath;
        }

        // Drops the single separator that followed the matched key.
        suffix = RemoveBeginningDirChar(input.Substring(prefix.Length));
    }
}
