/*
 * Implements IPathProvider by reading the application domain's base directory once and combining
 * it with a fixed name for each of the other directories.
 */
using System;
using System.IO;
using System.Security;

public sealed class PathProvider : IPathProvider
{
    private readonly string baseDirectory;

    public PathProvider()
    {
        // TrimEnd removes every trailing separator, so C:\App\ becomes C:\App. Path.Combine adds
        // one back when it joins a name, giving C:\App\name.
        baseDirectory = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
    }

    public string BaseDirectory()
    {
        return baseDirectory;
    }

    public string DataDirectory()
    {
        return Path.Combine(BaseDirectory(), b.au(964785251));
    }

    public string SettingsDirectory()
    {
        return Path.Combine(BaseDirectory(), b.au(964785174));
    }

    public string CacheDirectory()
    {
        return Path.Combine(BaseDirectory(), b.au(964785176));
    }

    public string LogDirectory()
    {
        return Path.Combine(BaseDirectory(), b.au(964785160));
    }

    public string RuntimeDirectory()
    {
        return Path.Combine(BaseDirectory(), b.au(964785208));
    }
}
