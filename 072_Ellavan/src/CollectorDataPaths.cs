/*
 * Adapts an IDataPathResolver to the collector-path interface by wrapping it. The logs and
 * short-term paths come from resolving two fixed well-known folder names through the wrapped
 * resolver, whatever collector id is passed. Base-path lookups and any other resolution are
 * forwarded to the wrapped resolver unchanged.
 */
using System;
using Ellavan.Common.DataPathResolver;
using Ellavan.PEA.Library;

internal sealed class CollectorDataPaths : ICollectorPathsProvider, IDataPathResolver
{
    readonly IDataPathResolver m_baseProvider;
    readonly string m_LogFolder    = WellKnownDataPath.Logs;
    readonly string m_TechnicalFolder   = WellKnownDataPath.ShortTerm;

    public CollectorDataPaths(IDataPathResolver baseProvider)
    {
        m_baseProvider = baseProvider;
    }

    public string GetLogsPath(Guid collectorId)
    {
        return m_baseProvider.ResolveDataPath(m_LogFolder);
    }

    public string GetShortTermPath(Guid collectorId)
    {
        return m_baseProvider.ResolveDataPath(m_TechnicalFolder);
    }

    public string GetBaseDataPath()
    {
        return m_baseProvider.GetBaseDataPath();
    }

    public string ResolveDataPath(string path)
    {
        return m_baseProvider.ResolveDataPath(path);
    }
}
