/*
 * Gives the same logs and short-term directories for every product, since productId has no effect.
 * The fixed WellKnownDataPath ids are resolved through the wrapped resolver on each call, while
 * the other two members delegate to it directly.
 */
using System;
using Ellavan.Common.DataPathResolver;
using EllaVan.CommonHelper;

internal sealed class WellKnownPathsProvider: ICollectorPathsProvider, IDataPathResolver
{
    private readonly string _logsPath = WellKnownDataPath.Logs;
    private readonly string _shortTermPath = WellKnownDataPath.ShortTerm;
    private readonly IDataPathResolver _baseResolver;

    public WellKnownPathsProvider(IDataPathResolver baseResolver)
    {
        _baseResolver = baseResolver;
    }

    public string GetLogsPath(Guid productId)
    {
        return _baseResolver.ResolveDataPath(_logsPath);
    }

    public string GetShortTermPath(Guid productId)
    {
        return _baseResolver.ResolveDataPath(_shortTermPath);
    }

    public string GetBaseDataPath()
    {
        return _baseResolver.GetBaseDataPath();
    }

    public string ResolveDataPath(String pathId)
    {
        return _baseResolver.ResolveDataPath(pathId);
    }
}
