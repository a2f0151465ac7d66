using System;
using System.IO;

namespace Ellavan.Common.DataPathResolver
{
    /// <summary>
    /// Default %ALLUSERSPROFILE%\Ellavan Auditor\Data360Dsp data path resolver.
    /// </summary>
    public class DefaultDataPathResolver : IDataPathResolver
    {
        /// <summary>
        /// The singleton is created eagerly when the type is first used, so the environment is read
        /// only once per process.
        /// </summary>
        private static readonly DefaultDataPathResolver instance = new DefaultDataPathResolver();

        private readonly string dataPath;

        /// <summary>
        /// Default implementation of data path resolver.
        /// </summary>
        private DefaultDataPathResolver()
        {
            // The trailing backslash makes the value a folder path; variables are expanded once,
            // so later changes to them are not seen.
            this.dataPath = Environment.ExpandEnvironmentVariables(@"%ALLUSERSPROFILE%\Ellavan Auditor\Data360Dsp\");
        }

        /// <summary>
        /// DefaultDataPathResolver implementation as singleton class
        /// </summary>
        public static DefaultDataPathResolver Instance => instance;

        /// <inheritdoc />
        public string GetBaseDataPath()
        {
            return this.dataPath;
        }

        /// <inheritdoc />
        public string ResolveDataPath(string pathToResolve)
        {
            // The subpath is normalized before combining; if it were rooted, Path.Combine would
            // drop the base folder.
            return Path.Combine(this.dataPath, PathHelper.NormalizePath(pathToResolve));
        }
    }
}
