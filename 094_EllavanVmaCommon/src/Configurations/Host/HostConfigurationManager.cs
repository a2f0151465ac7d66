/*
 * Keeps a list of keyed item configurations in an XML file or in a supplied context storage. Every
 * operation takes the lock policy through AutoLock and loads the whole configuration. Changes save
 * the whole configuration back before the lock is released, so each change is one
 * read-modify-write. Key and folder lookups load under the lock and search the copy after
 * releasing it. In file mode the file must exist first, through Create, because loading opens it
 * with FileMode.Open. Keys match through TKey.Equals; for HostItemKey that means container id and
 * item value, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.Spa.Common;

namespace Ellavan.Vma.Common.Configurations.Host
{
    public class HostConfigurationManager<TKey, TItemConfiguration> : IHostConfigurationManager<TKey, TItemConfiguration>
        where TKey : class where TItemConfiguration : HostItemConfiguration<TKey>
    {
        private readonly string _fileName;

        private readonly ILockPolicy _lockPolicy;

        /// <summary>
        /// UTF-8 with no byte order mark, set to throw on invalid bytes; SaveConfiguration writes
        /// the XML with it.
        /// </summary>
        private static readonly System.Text.Encoding Utf8WithoutBom = new System.Text.UTF8Encoding(false, true);

        public HostConfigurationManager(string fileName, ILockPolicy lockPolicy)
        {
            _fileName = fileName;
            _lockPolicy = lockPolicy;
        }

        /// <summary>
        /// Keeps the configuration through the given storage instead of the file.
        /// </summary>
        public HostConfigurationManager(ILockPolicy lockPolicy, Ellavan.Spa.Common.Storage.IContextStorage<string, HostConfiguration<TItemConfiguration>> storage)
        {
            // _fileName stays null here, so LoadConfiguration and SaveConfiguration pass null to
            // the storage as its key.
            _lockPolicy = lockPolicy;
            _storage = storage;
        }

        /// <summary>
        /// When set, loading and saving go to this storage and the file is not touched.
        /// </summary>
        private readonly Ellavan.Spa.Common.Storage.IContextStorage<string, HostConfiguration<TItemConfiguration>> _storage;

        public TItemConfiguration TryGetItemByFolder(string folderName)
        {
            HostConfiguration<TItemConfiguration> hostConfiguration;
            using (new AutoLock(_lockPolicy))
            {
                hostConfiguration = LoadConfiguration();
            }
            // Folder names match ordinally, ignoring case; returns null when no item matches.
            return hostConfiguration.Items.FirstOrDefault(i => string.Equals(i.FolderName, folderName, StringComparison.OrdinalIgnoreCase));
        }

        public bool TryAddItem(TKey key, TItemConfiguration item)
        {
            using (new AutoLock(_lockPolicy))
            {
                var hostConfiguration = LoadConfiguration();

                // A key already present returns false before anything is written.
                if (SearchByKey(hostConfiguration.Items, key).Any())
                {
                    return false;
                }

                hostConfiguration.Items.Add(item);

                SaveConfiguration(hostConfiguration);

                return true;
            }
        }

        /// <summary>
        /// Replaces the item of the key; false (the file unchanged) where there is none.
        /// </summary>
        public bool TryUpdateItem(TKey key, TItemConfiguration item)
        {
            using (new AutoLock(_lockPolicy))
            {
                var hostConfiguration = LoadConfiguration();
                // ToList materialises the lazy Where, so the later removals do not change the
                // collection while it is being enumerated.
                var existing = SearchByKey(hostConfiguration.Items, key).ToList();
                if (!existing.Any())
                {
                    return false;
                }

                // The new item takes the place of the first match, e.g. [A, K, B, K] with K
                // matching becomes [A, new, B].
                int index = hostConfiguration.Items.IndexOf(existing[0]);
                existing.ForEach(x => hostConfiguration.Items.Remove(x));
                hostConfiguration.Items.Insert(System.Math.Min(index, hostConfiguration.Items.Count), item);
                SaveConfiguration(hostConfiguration);
                return true;
            }
        }

        /// <summary>
        /// Replaces every item by what the update gives for it, in one locked read and write
        /// (005 stamps its farm id this way; an exception leaves the file unchanged).
        /// </summary>
        public void UpdateItems(Func<TKey, TItemConfiguration, TItemConfiguration> update)
        {
            using (new AutoLock(_lockPolicy))
            {
                var hostConfiguration = LoadConfiguration();
                for (int i = 0; i < hostConfiguration.Items.Count; i++)
                {
                    hostConfiguration.Items[i] = update(hostConfiguration.Items[i].Key, hostConfiguration.Items[i]);
                }
                SaveConfiguration(hostConfiguration);
            }
        }

        public bool TryRemoveItem(TKey key)
        {
            using (new AutoLock(_lockPolicy))
            {
                var hostConfiguration = LoadConfiguration();
                var removedItems = SearchByKey(hostConfiguration.Items, key).ToList();
                removedItems.ForEach(i => hostConfiguration.Items.Remove(i));

                // Saves even when no item matched; the result only tells whether anything was
                // removed.
                SaveConfiguration(hostConfiguration);

                return removedItems.Any();
            }
        }

        public IEnumerable<TItemConfiguration> GetItems()
        {
            using (new AutoLock(_lockPolicy))
            {
                // The collection is enumerated by the caller after the lock is released, and
                // changes to it are not saved.
                return LoadConfiguration().Items;
            }
        }

        private static IEnumerable<TItemConfiguration> SearchByKey(IEnumerable<TItemConfiguration> items, TKey key)
        {
            return items.Where(i => i.Key.Equals(key));
        }

        public TItemConfiguration TryGetItemByKey(TKey key)
        {
            HostConfiguration<TItemConfiguration> hostConfiguration;
            using (new AutoLock(_lockPolicy))
            {
                hostConfiguration = LoadConfiguration();
            }
            // Returns null when no item has the key.
            return SearchByKey(hostConfiguration.Items, key).FirstOrDefault();
        }

        /// <summary>
        /// Writes an empty configuration; HostConfigurationHelper calls this when the map file is
        /// missing.
        /// </summary>
        public void Create()
        {
            using (new AutoLock(_lockPolicy))
            {
                var hostConfiguration = new HostConfiguration<TItemConfiguration>();
                SaveConfiguration(hostConfiguration);
            }
        }

        private HostConfiguration<TItemConfiguration> LoadConfiguration()
        {
            if (_storage != null)
            {
                // A null from the storage becomes an empty configuration, so callers always get an
                // Items collection.
                return _storage.Load(_fileName) ?? new HostConfiguration<TItemConfiguration>();
            }
            // FileShare.None keeps other handles off the file during the read. A missing file
            // throws FileNotFoundException.
            using (var fs = File.Open(_fileName, FileMode.Open, FileAccess.Read, FileShare.None))
            using (var reader = System.Xml.XmlReader.Create(fs))
            {
                return XmlUtils.LoadObject<HostConfiguration<TItemConfiguration>>(reader);
            }
        }

        private void SaveConfiguration(HostConfiguration<TItemConfiguration> hostConfiguration)
        {
            if (_storage != null)
            {
                _storage.Save(hostConfiguration, _fileName);
                return;
            }
            // The writer is flushed first so its buffered text reaches the stream. Flush(true)
            // then pushes the OS buffers to disk, which with WriteThrough puts the data on disk
            // before the lock is released.
            using (var fs = FileUtils.CreateNewFile(_fileName, FileAccess.Write, FileShare.None, FileOptions.WriteThrough, 4096))
            using (var sw = new StreamWriter(fs, Utf8WithoutBom))
            {
                XmlUtils.SaveObject(sw, hostConfiguration);
                sw.Flush();
                fs.Flush(true);
            }
        }
    }
}
