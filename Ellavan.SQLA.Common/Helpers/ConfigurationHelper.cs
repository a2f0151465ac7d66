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
            IDataPathResolver resolver;
            try
            {
                resolver = RegistryDataPathResolver.CreateInstance();
            }
            catch (Exception)
            {
                resolver = DefaultDataPathResolver.Instance;
            }
            return resolver.ResolveDataPath(WellKnownDataPath.ShortTerm);
        }
    }
}
