/*
 * A storage location with a path and a name that can be created, deleted, split into named
 * sub-storages of the same type, and exposed as a file storage.
 */
using System;
using System.Collections.Generic;
using SCMLib.StateInTime.Library.Common.FileStorage;

using System.Collections.Generic;

namespace SCMLib.StateInTime.Library.Common.Storage
{
    public interface IStorage
    {
        bool Exists { get; }
        string Path { get; }

        string Name { get; }

        void Create();
        void Delete();
        IStorage GetSubStorage(string subStorageName);
        IEnumerable<IStorage> GetExistingSubStorages();
        IFileStorage GetFileStorage();
    }
}
