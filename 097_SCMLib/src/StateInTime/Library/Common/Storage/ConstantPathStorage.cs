/*
 * Base for storages rooted at a fixed directory path: existence and creation act on that directory
 * directly, while deletion, file access and sub-storage lookup are left to subclasses.
 */
using System;
using System.IO;
using SCMLib.StateInTime.Library.Common.FileStorage;

namespace SCMLib.StateInTime.Library.Common.Storage
{
    public abstract class ConstantPathStorage : IStorage
    {
        private readonly string path;
        private readonly string name;

        protected ConstantPathStorage(string path, string name)
        {
            // Both path and name must be non-null and non-empty.
            if (string.IsNullOrEmpty(path))
                throw new ArgumentException("Storage root path cannot be empty.", "path");
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("Storage root path cannot be empty.", "rootPath");

            this.path = path;
            this.name = name;
        }

        #region Implementation of IStorage

        /// <summary>
        /// Queries the disk on every read; the result is not cached.
        /// </summary>
        public bool Exists => Directory.Exists(this.path);

        public string Path => this.path;

        public string Name => this.name;

        public abstract void Delete();

        public abstract IFileStorage GetFileStorage();

        public void Create()
        {
            // Creating is a no-op when the directory already exists, and CreateDirectory also
            // builds any missing parent directories.
            if (!Directory.Exists(this.path))
                Directory.CreateDirectory(this.path);
        }

        public abstract IStorage GetSubStorage(string subStorageName);

        public abstract System.Collections.Generic.IEnumerable<IStorage> GetExistingSubStorages();

        /// <summary>
        /// Deletes each sub-storage the subclass reports, using each one's own Delete.
        /// </summary>
        private void ClearSubStorages()
        {
            foreach (var subStorage in GetExistingSubStorages())
            {
                subStorage.Delete();
            }
        }
        #endregion
    }
}
