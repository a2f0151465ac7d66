namespace Ellavan.Common.DataPathResolver
{
    ///<Summary>
    /// Provides data path stored in Registry.
    ///</Summary>
    public class RegistryDataPathResolver : IDataPathResolver
    {
        readonly DataPathResolver2 _impl;

        ///<Summary>
        /// Constructs an object of class <see cref="RegistryDataPathResolver"/>.
        ///</Summary>
        internal RegistryDataPathResolver()
        {
            // Delegates to DataPathResolver2 and passes the default resolver as its fallback
            // source.
            _impl = new DataPathResolver2(DefaultDataPathResolver.Instance);
        }

        ///<Summary>
        /// Returns constructed instance of <see cref="RegistryDataPathResolver"/>.
        ///</Summary>
        public static RegistryDataPathResolver CreateInstance()
        {
            return new RegistryDataPathResolver();
        }

        /// <summary>
        /// Gets base data path stored in Registry.
        /// </summary>
        public string GetBaseDataPath()
        {
            return _impl.GetBaseDataPath();
        }

        /// <summary>
        /// Returns the expanded path one level below the base data path stored in Registry.
        /// </summary>
        public string ResolveDataPath(string pathToResolve)
        {
            return _impl.ResolveDataPath(pathToResolve);
        }
    }
}
