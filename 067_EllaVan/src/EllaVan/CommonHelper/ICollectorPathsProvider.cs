namespace EllaVan.CommonHelper
{
    using System;

    using Ellavan.Common.DataPathResolver;

    /// <summary>
    /// Provides path for collector
    /// </summary>
    public interface ICollectorPathsProvider : IDataPathResolver
    {
        /// <summary>
        /// Gets Logs container path (Logs).
        /// </summary>
        /// <param name="dataSourceGuid">Data source guid</param>
        /// <returns>logs directory path</returns>
        string GetLogsPath(Guid dataSourceGuid);

        /// <summary>
        /// Gets ShortTerm container path (Temp).
        /// </summary>
        /// <param name="dataSourceGuid">Data source guid</param>
        /// <returns>Short term directory path</returns>
        string GetShortTermPath(Guid dataSourceGuid);
    }
}
