/*
 * Gives the base data path and resolves other paths to data paths.
 */
namespace Ellavan.Common.DataPathResolver
{
    public interface IDataPathResolver
    {
        string GetBaseDataPath();
        string ResolveDataPath(string pathToResolve);
    }
}
