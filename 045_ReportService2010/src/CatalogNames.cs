using System;
using System.IO;

/// <summary>
/// Name of a folder: the last segment of a local directory path or of a catalog path. Folders have no suffix.
/// </summary>
internal sealed class ReportName : IItemPath
{
    private readonly string _value;

    private ReportName(string value)
    {
        _value = value;
    }

    public static ReportName FromFileName(string path)
    {
        if (path == null)
            throw new ArgumentNullException(nameof(path));

        return new ReportName(PathHelper.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)));
    }

    public static ReportName FromPath(string path)
    {
        if (path == null)
            throw new ArgumentNullException(nameof(path));

        return new ReportName(NameResolver.Resolve(path));
    }

    public string Value
    {
        get { return _value; }
    }

    public string FullPath
    {
        get { return Value; }
    }
}

/// <summary>
/// Local file names for the item paths.
/// </summary>
internal static class PathHelper
{
    public static string GetFileName(string path)
    {
        return Path.GetFileName(path);
    }

    /// <summary>
    /// Drops the suffix when the name ends with it (ignoring case); other names are kept whole.
    /// </summary>
    public static string RemoveExtension(string name, string extension)
    {
        if (name.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
            return name.Substring(0, name.Length - extension.Length);

        return name;
    }
}
