using System;
using System.Diagnostics;
using Ellavan.Common.DataPathResolver;

namespace EllaVan.CommonHelper
{
    /// <summary>
    /// Runs an action with the paths provider built on the registry resolver, or on the default
    /// resolver when the registry one cannot be built; that error is traced again after the action.
    /// </summary>
    public static class CollectorPathsProviderHelper
    {
        public static void ExecuteAction(Action<ICollectorPathsProvider> action)
        {
            ICollectorPathsProvider provider;
            Exception error = null;

            try
            {
                provider = new WellKnownPathsProvider(RegistryDataPathResolver.CreateInstance());
            }
            catch (Exception e)
            {
                Trace.TraceError("Cannot read path data from registry. Use defaults. Details: {0}", e);
                error = e;
                provider = new WellKnownPathsProvider(DefaultDataPathResolver.Instance);
            }

            action(provider);

            if (error != null)
                Trace.TraceError("Cannot read path data from registry. Use defaults. Details: {0}", error);
        }
    }
}
