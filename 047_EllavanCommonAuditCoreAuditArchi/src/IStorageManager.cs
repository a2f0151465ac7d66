using System;
using System.Collections.Generic;

namespace Ellavan.Common.AuditCore.AuditArchive.Storages {

    /// <summary>
    /// The buffer files of one folder: old ones left from an earlier run and new ones made by this
    /// one.
    /// </summary>
    public interface IStorageManager<T> : IDisposable
    {
        IDataStorage<T> CreateStorage();

        IEnumerable<IDataStorage<T>> GetOldStorage();

        IEnumerable<IDataStorage<T>> GetNewStorage();

        bool RemoveOldStorage(IDataStorage<T> storage);

        bool RemoveNewStorage(IDataStorage<T> storage);
    }
}
