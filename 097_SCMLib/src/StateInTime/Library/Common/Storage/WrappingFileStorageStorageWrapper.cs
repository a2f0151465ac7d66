/*
 * Pass-through storage that changes only GetFileStorage: the inner file storage is handed to a
 * caller-supplied function, and whatever that function returns is used instead. All other members
 * delegate directly to the target.
 */
using System;
using System.Collections.Generic;
using SCMLib.StateInTime.Library.Common.FileStorage;

namespace SCMLib.StateInTime.Library.Common.Storage
{
    public class WrappingFileStorageStorageWrapper : IStorage
    {
        private readonly IStorage target;
        /// <summary>
        /// Applied to the target's file storage on every GetFileStorage call.
        /// </summary>
        private readonly Func<IFileStorage, IFileStorage> wrapper;

        public WrappingFileStorageStorageWrapper(IStorage target, Func<IFileStorage, IFileStorage> wrapper)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            if (wrapper == null)
            {
                throw new ArgumentNullException("wrapper");
            }

            this.target = target;
            this.wrapper = wrapper;
        }

        #region IStorage Members

        public bool Exists
        {
            get { return this.target.Exists; }
        }

        public string Name
        {
            get { return this.target.Name; }
        }

        public string Path
        {
            get { return this.target.Path; }
        }

        public void Create()
        {
            this.target.Create();
        }

        public void Delete()
        {
            this.target.Delete();
        }

        public IEnumerable<IStorage> GetExistingSubStorages()
        {
            return this.target.GetExistingSubStorages();
        }

        /// <summary>
        /// Each call yields a freshly wrapped file storage, and no instance is kept.
        /// </summary>
        public IFileStorage GetFileStorage()
        {
            return this.wrapper(this.target.GetFileStorage());
        }

        /// <summary>
        /// The child is returned unwrapped, so the file-storage function affects only this level.
        /// </summary>
        public IStorage GetSubStorage(string subStorageName)
        {
            return this.target.GetSubStorage(subStorageName);
        }

        #endregion
    }
}
