/*
 * Supplies fixed product settings, and the data folders derived from them, through one shared
 * instance returned by GetProductInfo. That method sets every value once through the private
 * setters, so callers can only read them. The folder properties ask a data path resolver, created
 * on first use by _init, to turn a name under DataRootName, or a well-known path, into a full
 * path. The registry-based resolver is tried first, and a default resolver is used if it cannot be
 * created.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Globalization;
using System.Reflection;
using Ellavan.Common.DataPathResolver;
using PrivaLio;

using sessioninterfaces;

namespace ELMLib
{
    public class ProductInfo
    {
        /// <summary>
        /// Null until the first GetProductInfo call, then reused by every later call.
        /// </summary>
        private static ProductInfo _uniqueInstance;

        /// <summary>
        /// A per-instance lock that only guards creation of the resolver within the shared
        /// instance.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Stays null until a path property is first read.
        /// </summary>
        private IDataPathResolver resolver;

        private ProductInfo()
        {
        }

        /// <summary>
        /// Creates the resolver once. Each path property calls this first, so the resolver is never
        /// used while unset. Any exception from the registry-based resolver is swallowed, and the
        /// default resolver takes its place.
        /// </summary>
        private void _init()
        {
            lock (_lock)
            {
                if (resolver == null)
                {
                    try
                    {
                        resolver = RegistryDataPathResolver.CreateInstance();
                    }
                    catch (Exception)
                    {
                        resolver = DefaultDataPathResolver.Instance;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the full path of the folder that holds the assembly containing this code.
        /// </summary>
        private static string GetEntryAssembly()
        {
            return Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName;
        }

        private int productId;

        public int ProductId
        {
            get { return productId; }
        }
        private void SetProductId(int value)
        {
            this.productId = value;
        }

        private int dbVersion;

        public int DbVersion
        {
            get { return dbVersion; }
        }
        private void SetDbVersion(int value)
        {
            this.dbVersion = value;
        }

        private string productCode;

        public string ProductCode
        {
            get { return productCode; }
        }
        private void SetProductCode(string value)
        {
            this.productCode = value;
        }

        private string databaseSettings;

        public string DatabaseSettings
        {
            get { return databaseSettings; }
        }
        private void SetDatabaseSettings(string value)
        {
            this.databaseSettings = value;
        }

        private string productName;

        public string ProductName
        {
            get
            {
                return productName;
            }
        }
        private void SetProductName(string value)
        {
            this.productName = value;
        }

        private bool isFullVersion;

        public bool IsFullVersion
        {
            get { return isFullVersion; }
        }
        private void SetIsFullVersion(bool value)
        {
            this.isFullVersion = value;
        }

        private string eventLogSource;

        public string EventLogSource
        {
            get { return eventLogSource; }
        }
        private void SetEventLogSource(string value)
        {
            this.eventLogSource = value;
        }

        private string eventLogName;

        public string EventLogName
        {
            get { return eventLogName; }
        }
        private void SetEventLogName(string value)
        {
            this.eventLogName = value;
        }

        /// <summary>
        /// Each read resolves the path again; only the resolver itself is kept between calls.
        /// </summary>
        public string LocalStorage
        {
            get
            {
                _init();
                return resolver.ResolveDataPath(DataRootName);
            }
        }

        public string TempPath
        {
            get
            {
                _init();
                // Temp, Health and ConfigurationStorage are subfolders of the data root. The data
                // root name and the subfolder name are combined first, then the result is
                // resolved.
                return resolver.ResolveDataPath(System.IO.Path.Combine(DataRootName, "Temp"));
            }
        }

        public string HealthStorage
        {
            get
            {
                _init();
                return resolver.ResolveDataPath(System.IO.Path.Combine(DataRootName, @"Health"));
            }
        }

        public string ConfigurationStorage
        {
            get
            {
                _init();
                return resolver.ResolveDataPath(System.IO.Path.Combine(DataRootName,@"ConfigurationStorage"));
            }
        }

        public string ShortTermPath
        {
            get {
                _init();
                return resolver.ResolveDataPath(WellKnownDataPath.ShortTerm);
            }
        }

        public string TraceLogDir
        {
            get
            {
                _init();
                // Uses only the last folder name in the assembly's path. For an assembly in
                // C:\App\Bin, the result is the resolved form of the well-known Logs path followed
                // by \Bin.
                return resolver.ResolveDataPath(string.Format(CultureInfo.InvariantCulture, @"{0}\{1}", WellKnownDataPath.Logs, new DirectoryInfo(GetEntryAssembly()).Name));
            }
        }

        /// <summary>
        /// A constant folder name, not set by GetProductInfo.
        /// </summary>
        public string RuleDirName
        {
            get { return "Rules"; }
        }

        private string registryRootName;

        public string RegistryRootName
        {
            get { return registryRootName; }
        }
        private void SetRegistryRootName(string value)
        {
            this.registryRootName = value;
        }

        private string repositoryRootName;

        public string RepositoryRootName
        {
            get { return repositoryRootName; }
        }
        private void SetRepositoryRootName(string value)
        {
            this.repositoryRootName = value;
        }

        private string dataRootName;

        public string DataRootName
        {
            get { return dataRootName; }
        }
        private void SetDataRootName(string value)
        {
            this.dataRootName = value;
        }

        /// <summary>
        /// Creates and fills the instance on the first call only. Later calls return the same
        /// object, and its values do not change after this point.
        /// </summary>
        public static ProductInfo GetProductInfo()
        {
            if (_uniqueInstance == null)
            {
                ProductInfo result = new ProductInfo();
                result.SetProductId(6);
                result.SetDbVersion(3);
                result.SetProductCode("NSHNTWRXAUDITNATIVE");
                result.SetDatabaseSettings("NTWRXAUDITNATIVE");
                result.SetProductName("EllaVan Audit Solution Standard");
                result.SetEventLogSource("EventLogSource");
                result.SetEventLogName("EllaVan IAC Management Native");
                result.SetDataRootName("Ellavan_Auditor_Add-on_for_Event_Log");
                result.SetRegistryRootName("EllaVan IAC Management Native");
                result.SetRepositoryRootName("EllaVan IAC Management Native");
                result.SetIsFullVersion(true);

                _uniqueInstance = result;
            }

            return _uniqueInstance;
        }
    }
}
