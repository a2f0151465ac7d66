/*
 * Base for storages whose directory is treated as always present: Exists is always true, and
 * Create and Delete throw NotSupportedException, so this type never creates or removes the
 * directory. Subclasses supply file access and sub-storages.
 */
using System;
using System.Collections.Generic;
using SCMLib.StateInTime.Library.Common.FileStorage;

namespace SCMLib.StateInTime.Library.Common.Storage
{
    public abstract class PermanentStorage : IStorage
    {
        private readonly string name;
        private readonly string path;

        protected PermanentStorage(string path, string name)
        {
            // Both path and name must be non-null and non-empty.
            if (string.IsNullOrEmpty(path))
                throw new ArgumentException("Storage root path cannot be empty.", nameof(path));
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("Storage root path cannot be empty.", nameof(path));

            this.path = path;
            this.name = name;
        }

        #region Implementation of IStorage

        /// <summary>
        /// Reports true without touching the disk, even if the directory is absent.
        /// </summary>
        public bool Exists => true;

        public string Path => this.path;

        public string Name => this.name;

        public void Create()
        {
            throw new NotSupportedException();
        }

        public void Delete()
        {
            throw new NotSupportedException();
        }

        public abstract IFileStorage GetFileStorage();

        public abstract IStorage GetSubStorage(string subStorageName);

        public abstract IEnumerable<IStorage> GetExistingSubStorages();

        #endregion
    }
}
