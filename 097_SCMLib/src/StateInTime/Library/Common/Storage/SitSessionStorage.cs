/*
 * Leaf storage for one session: it holds files and has no child storages, so both sub-storage
 * methods throw InvalidOperationException naming the path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SCMLib.StateInTime.Library.Common.FileStorage;

namespace SCMLib.StateInTime.Library.Common.Storage
{
    public class SitSessionStorage : ConstantPathStorage
    {
        public SitSessionStorage(string path, string name)
            : base(path, name)
        {
        }

        #region overrides

        /// <summary>
        /// Files go first so that the non-recursive Directory.Delete finds the directory empty.
        /// </summary>
        public override void Delete()
        {
            GetFileStorage().DeleteAllFiles();

            if (Directory.Exists(this.Path))
            {
                Directory.Delete(this.Path);
            }
        }

        public override IFileStorage GetFileStorage()
        {
            // A new file storage over this storage is built on every call.
            return new FileStorage.FileStorage(this);
        }

        public override IEnumerable<IStorage> GetExistingSubStorages()
        {
            throw GetInvalidOperationException();
        }

        public override IStorage GetSubStorage(string subStorageName)
        {
            throw GetInvalidOperationException();
        }

        #endregion

        private Exception GetInvalidOperationException()
        {
            return new InvalidOperationException("The storage doesn't support any sub storages: " + this.Path + ".");
        }
    }
}
