namespace Ellavan.Common.DataPathResolver
{
    /// <summary>
    /// Data path resolver which gets path info from Data360Dsp registry key.
    /// </summary>
    public class RegistryDataPathResolver : IDataPathResolver
    {
        /// <summary>
        /// All work is handed to a configured resolver built from the registry key name.
        /// </summary>
        private readonly ConfiguredDataPathResolver resolver;

        internal RegistryDataPathResolver()
        {
            // The key name is taken once at construction, so a later change needs a new instance.
            this.resolver = new ConfiguredDataPathResolver(PathHelper.GetRegistryKeyName());
        }

        /// <summary>
        /// Creates new instance of dp resolver.
        /// </summary>
        public static RegistryDataPathResolver CreateInstance()
        {
            // Each call returns a new instance, unlike the default resolver's singleton.
            return new RegistryDataPathResolver();
        }
        
        /// <inheritdoc />
        public string GetBaseDataPath()
        {
            return this.resolver.GetBaseDataPath();
        }

        /// <inheritdoc />
        public string ResolveDataPath(string pathToResolve)
        {
            return this.resolver.ResolveDataPath(pathToResolve);
        }
    }
}
