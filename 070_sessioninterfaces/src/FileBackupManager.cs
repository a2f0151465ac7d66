using sessioninterfaces.Collection;
using System.IO;

namespace sessioninterfaces
{
    /// <summary>
    /// Collection manager which operates with backup objects
    /// <seealso cref="sessioninterfaces.Collection.CollectionManager{T}"/>
    /// </summary>
    public class FileBackupManager<T> : CollectionManager<Collection.CollectionItem<T>>, Collection.ICollectionManager<Collection.Collection<Collection.CollectionItem<T>>>
    {
        private IBackupProvider provider;

        /// <param name="path">Path to a folder which contains backups</param>
        public FileBackupManager(string path)
        {
            // A bare folder path gets the date-time provider, which names new backups and lists
            // existing ones there.
            this.provider = new BackupDateTimeProvider(path);
        }

        /// <param name="provider">Provider that can generate backup names and retrieve backup list</param>
        public FileBackupManager(IBackupProvider provider) {
            this.provider = provider;
        }

        /// <summary>
        /// Creates backup and adds it to the Collection
        /// </summary>
        public void CreateBackup(T contents)
        {
            // The item gets a fresh name from the provider; it is only staged in the collection
            // until Save runs.
            Collection.Add(new Collection.CollectionItem<T>(
                                    this.provider.Name(), contents));
        }

        /// <summary>
        /// Loads all backups in a folder
        /// </summary>
        public void Load()
        {
            // Both the visible list and the pending changes are reset, so any unsaved changes are
            // dropped on reload.
            Collection.Clear();
            shadow.Clear();
            
            foreach (var item in this.provider.AvailableBackups())
            {
                try
                {
                    // A backup that fails to load is skipped, so one unreadable entry does not
                    // stop the rest from loading.
                    this.Collection.Add(new Collection.CollectionItem<T>(item));
                }catch {
                }
            }            
        }

        /// <summary>
        /// Applies changes that are in the shadow collection
        /// </summary>
        public void Save()
        {
            // Each pending entry is applied in order: removals delete the stored copy, additions
            // write it.
            foreach(var entry in shadow) {
                // We need to remove before added. Because if we restoring file
                // just added for restoring will be deleted. But restoring file will
                // remain untounched

                if(entry.Value == State.Removed) entry.Key.Delete();
                if(entry.Value == State.Added) entry.Key.Save();
            }
        }
    }
}
