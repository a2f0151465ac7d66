/*
 * String helpers for report-server paths that use '/' as the separator. GetLastSegment and
 * GetParentPath trim trailing slashes first and return "/" when no usable segment remains;
 * JoinPath and IsSeparator do no trimming.
 */
using System;
using System.Diagnostics.CodeAnalysis;

static class PathUtility
{
    private static readonly string _SERVER_PATH_SEPARATOR = '/'.ToString();

    public static string GetLastSegment(string pPath)
    {
        if (pPath == null)
            throw new ArgumentNullException(nameof(pPath));
        
        // "/a/b/" becomes "/a/b", the last slash is at index 2, and "b" is returned; "abc" and "/"
        // both have no slash left, so "/" is returned.
        pPath = pPath.TrimEnd('/');

        int lastIndex = pPath.LastIndexOf('/');

        return lastIndex == -1 ? _SERVER_PATH_SEPARATOR : pPath.Substring(lastIndex + 1);
    }

    public static string JoinPath(string[] pPaths)
    {
        char separator = '/';
        // Segments are joined as given, so {"/a/", "b"} yields "/a//b".
        string combinePath = string.Join(separator.ToString(), pPaths);

        return combinePath;
    }

    public static bool IsSeparator(string pPath)
    {
        if (pPath == null)
            throw new ArgumentNullException(nameof(pPath));

        return string.Equals(pPath, _SERVER_PATH_SEPARATOR);
    }

    public static string GetParentPath(string pPath)
    {
        if (pPath == null)
            throw new ArgumentNullException(nameof(pPath));

        pPath = pPath.TrimEnd('/');

        int lastIndex = pPath.LastIndexOf('/');

        string result;
        // "/a/b" gives "/a"; "/a" has its only slash at index 0 and "abc" has none, and both give
        // the root "/".
        switch (lastIndex)
        {
            case -1:
                result = _SERVER_PATH_SEPARATOR;
                break;
            case 0:
                result = _SERVER_PATH_SEPARATOR;
                break;
            default:
                result = pPath.Substring(0, lastIndex);
                break;
        }

        return result;
    }
}
