using System;
using System.Collections.Generic;

namespace Ellavan.Common.AuditCore.AuditArchive.Storages {

    /// <summary>
    /// One buffer file of items waiting for the Audit Archive.
    /// </summary>
    public interface IDataStorage<T> : IDisposable
    {
        void AddItem(T item);

        void AddItems(IEnumerable<T> items);

        IEnumerable<T> GetItems();

        /// <summary>
        /// Keeps on disk how far GetItems has read, so a storage opened later resumes there.
        /// </summary>
        void UpdateFile();

        void DeleteFile();
    }
}
