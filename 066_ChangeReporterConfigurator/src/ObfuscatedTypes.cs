using System;

/// <summary>
/// Argument types of the obfuscated build that ReleaseInfoService and UsageStatisticsFromNodeService
/// take and ignore.
/// </summary>
internal sealed class h
{
}

internal sealed class x
{
}

internal sealed class AuditData
{
}

internal sealed class Connection
{
}

/// <summary>
/// Builds the name of a mutex seen across sessions.
/// </summary>
internal static class MutexHelper
{
    public static string CreateGlobalMutexName(string name)
    {
        return @"Global\" + name;
    }
}

/// <summary>
/// Process-wide values: the application name that connection strings carry is the running
/// program's.
/// </summary>
internal static class Variables
{
    public static readonly string ApplicationName = AppDomain.CurrentDomain.FriendlyName;
}
