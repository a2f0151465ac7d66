/*
 * Resolves per-product logs and short-term directories. A product id is looked up in a
 * WellKnownFolderMap to get a folder name, and the wrapped resolver turns that name into a path.
 * The base-path and generic resolve calls pass straight through to that resolver.
 */
using System;
using Ellavan.Common.DataPathResolver;
using EllaVan.CommonHelper;

internal sealed class CollectorPathsProvider: ICollectorPathsProvider, IDataPathResolver
{
    private readonly IDataPathResolver _baseResolver;
    private readonly WellKnownFolderMap _knownGuids;

    public CollectorPathsProvider(IDataPathResolver baseResolver)
    {
        _knownGuids = new WellKnownFolderMap();
        _baseResolver = baseResolver;
    }

    public string GetLogsPath(Guid productId)
    {
        // An id not in the map, or an empty folder name, returns null without consulting the base
        // resolver.
        string retValue = null;
        string pathId = _knownGuids.GetLogsFolder(productId);
        if (!String.IsNullOrEmpty(pathId))
            retValue = _baseResolver.ResolveDataPath(pathId);

        return retValue;
    }

    public string GetShortTermPath(Guid productId)
    {
        string retValue = null;
        string pathId = _knownGuids.GetShortTermFolder(productId);
        if (!String.IsNullOrEmpty(pathId))
            retValue = _baseResolver.ResolveDataPath(pathId);

        return retValue;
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
