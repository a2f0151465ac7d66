using System;
using System.IO;
using Ellavan.Common.DataPathResolver;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.Common.Configurations.Host;
using Microsoft.Win32;

namespace Ellavan.Spa.Common.Core.Configurations
{
    /// <summary>
    /// The folders and archive settings every service instance of a product shares.
    /// </summary>
    public interface ICommonConfiguration
    {
        string DataPath { get; }

        string TempDataPath { get; }

        string HealthDataPath { get; }

        string AuditArchiveDataPath { get; }

        string SitDataPath { get; }

        AuditArchiveConfiguration GetAuditArchiveConfiguration();

        int GetBulkActivityRecordCount();
    }

    /// <summary>
    /// An instance's common configuration: its data folders under the repository of this machine
    /// (the data path resolver's base folder), the product's sub-folder and the instance's folder.
    /// </summary>
    public class CommonConfiguration<TKey, THolder> : ICommonConfiguration, ILockPolicy
        where TKey : class
        where THolder : HostItemConfiguration<TKey>
    {
        private readonly ILockPolicy lockPolicy;

        public CommonConfiguration(IRootNode node, THolder holder, string subProductName, ILockPolicy lockPolicy)
            : this(node, holder, subProductName, lockPolicy, DefaultDataPathResolver.Instance)
        {
        }

        public CommonConfiguration(IRootNode node, THolder holder, string subProductName, ILockPolicy lockPolicy, IDataPathResolver dataPathResolver)
        {
            if (holder == null) throw new ArgumentNullException("holder");
            if (lockPolicy == null) throw new ArgumentNullException("lockPolicy");
            RootNode = node;
            Holder = holder;
            this.lockPolicy = lockPolicy;
            Repository = CommonConfigurationHelper.GetRepositoryConfiguration(dataPathResolver);
            DataPath = CommonConfigurationHelper.GetManagedObjectDataPath(Repository.StoreDataPath, holder.FolderName, subProductName);
        }

        public IRootNode RootNode { get; private set; }

        public THolder Holder { get; private set; }

        public RepositoryConfiguration Repository { get; private set; }

        public string DataPath { get; private set; }

        public string TempDataPath => CommonConfigurationHelper.GetTempDataFolder(DataPath);

        public string HealthDataPath => CommonConfigurationHelper.GetHealthDataFolder(DataPath);

        public string AuditArchiveDataPath => Path.Combine(DataPath, "AuditArchive");

        public string SitDataPath => Path.Combine(DataPath, "Sit");

        public virtual AuditArchiveConfiguration GetAuditArchiveConfiguration()
        {
            return new AuditArchiveConfiguration();
        }

        /// <summary>
        /// How many activity records go to the archive in one bulk.
        /// </summary>
        public int GetBulkActivityRecordCount()
        {
            return GetAuditArchiveConfiguration().BulkNodeCount;
        }

        public void Lock()
        {
            lockPolicy.Lock();
        }

        public void Unlock()
        {
            lockPolicy.Unlock();
        }
    }

    public static class CommonConfigurationHelper
    {
        public static RepositoryConfiguration GetRepositoryConfiguration(IDataPathResolver dataPathResolver)
        {
            if (dataPathResolver == null) throw new ArgumentNullException("dataPathResolver");
            var basePath = dataPathResolver.GetBaseDataPath();
            return new RepositoryConfiguration { StoreDataPath = basePath, LongTermStoreDataPath = basePath };
        }

        public static string GetManagedObjectDataPath(string rootPath, string folderName, string subProductName)
        {
            return Path.Combine(rootPath, subProductName, folderName);
        }

        public static string GetTempDataFolder(string managedObjectDataPath)
        {
            return Path.Combine(managedObjectDataPath, "Temp");
        }

        public static string GetHealthDataFolder(string managedObjectDataPath)
        {
            return Path.Combine(managedObjectDataPath, "Health");
        }

        public static string GetEmailDataFolder(string tempDataPath)
        {
            return Path.Combine(tempDataPath, "Email");
        }
    }
}

namespace Ellavan.Spa.Common.Core
{
    using Ellavan.Vma.Common.Configurations.Host;

    /// <summary>
    /// Where a product keeps its installation and configuration on this machine.
    /// </summary>
    public static class ProductConfigurationHelper
    {
        /// <summary>
        /// The product's registry key under HKEY_LOCAL_MACHINE, named in the host's log.
        /// </summary>
        public static string RootRegistryPath
        {
            get { return GetProductRootRegistryKey(); }
        }

        /// <summary>
        /// The data path resolver the host sets at start (StartUtils.Init) and its parts read.
        /// </summary>
        public static Ellavan.Common.DataPathResolver.IDataPathResolver DataPathResolver { get; set; }

        public static string GetProductRootRegistryKey()
        {
            return @"SOFTWARE\Ellavan";
        }

        /// <summary>
        /// The InstallPath value of the product's key under HKEY_LOCAL_MACHINE; null where none.
        /// </summary>
        public static string GetProductInstallationPath(string productRegistryKey)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(productRegistryKey))
            {
                return key == null ? null : key.GetValue("InstallPath") as string;
            }
        }

        public static string GetManagedObjectsConfigurationPath(IProductInfo productInfo)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ellavan", productInfo.FolderName, "Configuration");
        }

        public static string GetHostConfigurationFileName(IProductInfo productInfo)
        {
            return Path.Combine(GetManagedObjectsConfigurationPath(productInfo), Ellavan.Vma.Common.Configurations.Host.Constants.MapFile.FileName);
        }
    }
}
