using System;
using System.IO;

namespace Ellavan.Spa.Common.Core.Configurations
{
    /// <summary>
    /// Keeps each audited item's configuration in its own folder under RootPath: creates it,
    /// loads it and deletes it; the product's manager says where the folder is and what it holds.
    /// </summary>
    public abstract class ManagedObjectConfigurationManager<TConfiguration, TManagedObject, TItem>
        where TItem : class
    {
        protected ManagedObjectConfigurationManager(string rootPath)
        {
            if (string.IsNullOrEmpty(rootPath)) throw new ArgumentNullException("rootPath");
            RootPath = rootPath;
        }

        public string RootPath { get; private set; }

        public abstract int CurrentVersion { get; }

        public TConfiguration GetItemConfiguration(TManagedObject managedObject, TItem item, ILockPolicy lockPolicy, bool lazyLoading)
        {
            ValidateParameters(GetItemName(item), item);
            return GetManagedObjectConfigurationCore(managedObject, item, lockPolicy, lazyLoading);
        }

        /// <summary>
        /// Writes a new configuration into the item's folder, replacing what was there.
        /// </summary>
        public TConfiguration CreateItemConfiguration(TManagedObject managedObject, TItem item, ILockPolicy lockPolicy)
        {
            ValidateParameters(GetItemName(item), item);
            var path = GetItemDirectory(item);
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            Directory.CreateDirectory(path);
            return CreateManagedObjectConfigurationContent(path, managedObject, item, lockPolicy);
        }

        /// <summary>
        /// Deletes the item's configuration folder; a missing folder is no error.
        /// </summary>
        public void DeleteManagedObjectConfiguration(string managedObjectName, TItem item)
        {
            ValidateParameters(managedObjectName, item);
            var path = GetItemDirectory(item);
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }

        protected virtual void ValidateParameters(string managedObjectName, TItem item)
        {
            if (item == null) throw new ArgumentNullException("item");
        }

        protected abstract string GetItemDirectory(TItem item);

        protected abstract string GetItemName(TItem item);

        protected abstract TConfiguration GetManagedObjectConfigurationCore(TManagedObject managedObject, TItem item, ILockPolicy lockPolicy, bool lazyLoading);

        protected abstract TConfiguration CreateManagedObjectConfigurationContent(string path, TManagedObject managedObject, TItem item, ILockPolicy lockPolicy);
    }
}
