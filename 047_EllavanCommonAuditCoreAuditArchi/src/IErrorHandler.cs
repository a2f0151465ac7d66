using System;

namespace Ellavan.Common.AuditCore.AuditArchive.Storages {

    /// <summary>
    /// Told about an item of a storage that could not be read.
    /// </summary>
    public interface IStorageErrorHandler
    {
        void HandleReadError(Exception ex);
    }

    /// <summary>
    /// Managers also tell it about a leftover storage that could not be opened.
    /// </summary>
    public interface IErrorHandler : IStorageErrorHandler
    {
        void HandleOpenStorageError(Exception ex);
    }
}
