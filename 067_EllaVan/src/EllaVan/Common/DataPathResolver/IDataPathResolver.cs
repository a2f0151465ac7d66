namespace Ellavan.Common.DataPathResolver
{
    /// <summary>
    /// Resolves data paths.
    /// </summary>
    public interface IDataPathResolver
    {
        /// <summary>
        /// Gets base data path.
        /// </summary>
        /// <returns>Base data path</returns>
        string GetBaseDataPath();

        /// <summary>
        /// Resolves path relative to base data path.
        /// </summary>
        /// <param name="pathToResolve">Path to resolve</param>
        /// <returns>Resolved path</returns>
        string ResolveDataPath(string pathToResolve);
    }
}
