/*
 * Forwards every call to the wrapped resolver. The logs and short-term lookups pass fixed
 * well-known names, so the Guid argument of either method has no effect and every agent resolves
 * to the same path.
 */
using System;
using Ellavan.Common.DataPathResolver;
using Ellavan.IUT.Library;

internal sealed class DefaultCollectorPathsProvider : ICollectorPathsProvider, IDataPathResolver
{
    private readonly IDataPathResolver _handler;
    private readonly string _logsPath = WellKnownDataPath.Logs;
    private readonly string _shortTermPath = WellKnownDataPath.ShortTerm;
    
    public DefaultCollectorPathsProvider(IDataPathResolver handler)
    {
        _handler = handler;
    }
    
    public string GetLogsPath(Guid agentId)
    {
        return _handler.ResolveDataPath(_logsPath);
    }

    public string GetShortTermPath(Guid arg)
    {
        return _handler.ResolveDataPath(_shortTermPath);
    }

    public string GetBaseDataPath()
    {
        return _handler.GetBaseDataPath();
    }

    public string ResolveDataPath(string data)
    {
        return _handler.ResolveDataPath(data);
    }
}
