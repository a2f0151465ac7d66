using Ellavan.Common.DataPathResolver;
using System;

namespace Ellavan.IUT.Library
{
    /// <summary>
    /// Provides information on certain path.
    /// </summary>
    public interface ICollectorPathsProvider : IDataPathResolver
    {
        /// <summary>
        /// Returns full path to collector short-term datastore.
        /// </summary>
        string GetShortTermPath(Guid dataSourceGuid);

        /// <summary>
        /// Returns full path to collector logs.
        /// </summary>
        string GetLogsPath(Guid dataSourceGuid);
    }
}
