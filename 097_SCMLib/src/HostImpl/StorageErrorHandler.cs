/*
 * Abstract base for storage error handlers that holds an error listener and leaves handling of
 * open-storage and read failures to subclasses.
 */
using System;
using SCMLib.ServerSessions.Listeners;
using Ellavan.Common.AuditCore.AuditArchive.Storages;



namespace SCMLib.HostImpl
{
    abstract class StorageErrorHandler : IErrorHandler, IStorageErrorHandler
    {
        private IErrorListener errorListener;
        public abstract void HandleOpenStorageError(Exception e);
        public abstract void HandleReadError(Exception e);

        public StorageErrorHandler(IErrorListener listener)
		{
            this.errorListener = listener;
		}

        public IErrorListener ErrorListener
        {
            set
            {
                // Null is rejected here with ArgumentNullException, but the constructor stores its
                // listener without this check.
                if (value == null)
                    throw new ArgumentNullException();
                this.errorListener = value;
            }
        }
    }
}
