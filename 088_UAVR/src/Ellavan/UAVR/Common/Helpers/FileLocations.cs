/*
 * Builds the file and directory paths used by components. The agent configuration file sits under
 * the common application data folder. All the other paths sit under a data root that is resolved
 * once through the static DataPathResolver. DataPathResolver must be assigned before any
 * data-root-based property is first read.
 */
namespace Ellavan.UAVR.Common.Helpers
{
    using System;
    using System.IO;
    using Ellavan.Common.DataPathResolver;

    /// <summary>
    /// Filepathes used by components, non shared.
    /// </summary>
    public static class FileLocations
    {
        /// <summary>
        /// The platform directory separator as a string, for concatenation.
        /// </summary>
        public static readonly string DIRSEPARATOR = Path.DirectorySeparatorChar.ToString();

        public static string AgentConfiguration
        {
            // This path does not depend on DataRootPath or the resolver.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Configuration.xml"); }
        }

        public static string AgentStorage
        {
            get { return Path.Combine(DataRootPath, "AgentStorage"); }
        }

        public static string ManagedObjectStateStorage
        {
            get { return Path.Combine(DataRootPath, "ManagedObjectStateStorage"); }
        }

        public static string AgentsOmitListsStorage
        {
            get { return Path.Combine(DataRootPath, "AgentsOmitListsStorage"); }
        }

        /// <summary>
        /// Path to the sessions mapping file.
        /// </summary>
        public static string SessionsMap 
        { 
            get { return Path.Combine(DataRootPath, "SessionsMap.dat"); } 
        }

        /// <summary>
        /// Platform-specific data root path.
        /// </summary>
        public static string DataRootPath
        {
            get
            {
                // The resolved path is cached after the first call, so assigning a different
                // resolver later has no effect. The check-then-assign is not locked.
                if (_dataRootPath == null)
                {
                    _dataRootPath = DataPathResolver.ResolveDataPath("ABDDataRootPath");
                    // The directory is created when missing, so callers can write files under the
                    // returned path directly.
                    if (!Directory.Exists(_dataRootPath))
                    {
                        Directory.CreateDirectory(_dataRootPath);
                    }
                }

                return _dataRootPath;
            }
        }

        /// <summary>
        /// Data path resolver instance, to be set on startup.
        /// </summary>
        public static IDataPathResolver DataPathResolver
        {
            get { return _dataPathResolver; }
            set { _dataPathResolver = value; }
        }

        private static IDataPathResolver _dataPathResolver;
        private static string _dataRootPath;
    }
}
