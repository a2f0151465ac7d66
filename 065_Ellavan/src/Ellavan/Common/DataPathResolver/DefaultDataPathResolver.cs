using System;
using System.IO;

namespace Ellavan.Common.DataPathResolver
{
    ///<Summary>
    /// Provides default (expanded) data path.
    ///</Summary>
    public class DefaultDataPathResolver : IDataPathResolver
    {
        ///<Summary>
        /// Private constructs an object of class <see cref="DefaultDataPathResolver"/>.
        ///</Summary>
        private DefaultDataPathResolver()
        {
            // Expanded once when the singleton is built, so later changes to the environment are
            // not seen.
            _baseDataPath = Environment.ExpandEnvironmentVariables(
                @"%ProgramData%\Ellavan Corporation\Ellavan Auditor");
        }

        readonly string _baseDataPath;

        /// <summary>
        /// Built during type initialization; the constructor only expands a string.
        /// </summary>
        private static readonly DefaultDataPathResolver _instance = new DefaultDataPathResolver();

        ///<Summary>
        /// Returns constructed instance of <see cref="DefaultDataPathResolver"/>.
        ///</Summary>
        public static DefaultDataPathResolver Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Gets default (expanded) base data path.
        /// </summary>
        public string GetBaseDataPath()
        {
            return _baseDataPath;
        }

        /// <summary>
        /// Returns the expanded path one level below the default base data path.
        /// </summary>
        public string ResolveDataPath(string pathToResolve)
        {
            return Path.Combine(GetBaseDataPath(), pathToResolve ?? string.Empty);
        }
    }
}
