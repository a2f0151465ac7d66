using System;
using Ellavan.Common.DataPathResolver;

namespace Ellavan.SQLA.Common.Helpers
{
    public static class ConfigurationHelper
    {
        /// <summary>
        /// The ShortTerm data folder, from the data-path registry settings when they can be read,
        /// else from the default data path.
        /// </summary>
        public static string GetShortTermPath()
        {
            return ResolveDataPath(WellKnownDataPath.ShortTerm);
        }

        /// <summary>
        /// The Logs data folder, resolved the same way.
        /// </summary>
        public static string GetLogPath()
        {
            return ResolveDataPath(WellKnownDataPath.Logs);
        }

        private static string ResolveDataPath(string folder)
        {
            IDataPathResolver resolver;
            try
            {
                resolver = RegistryDataPathResolver.CreateInstance();
            }
            catch (Exception)
            {
                resolver = DefaultDataPathResolver.Instance;
            }
            return resolver.ResolveDataPath(folder);
        }
    }
}
