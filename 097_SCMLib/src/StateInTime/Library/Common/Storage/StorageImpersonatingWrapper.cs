/*
 * Decorator that runs each file-system operation of an inner storage inside an impersonation
 * context taken from the provider. Every sub storage and file storage it hands out is wrapped with
 * the same provider, so the impersonation carries down the tree. Path and Name pass straight
 * through without opening a context.
 */
using System.Collections.Generic;
using SCMLib.Impersonation;
using SCMLib.StateInTime.Library.Common.FileStorage;
using System;

namespace SCMLib.StateInTime.Library.Common.Storage
{
    internal class StorageImpersonatingWrapper : IStorage
    {
        private readonly IStorage storage;
        private readonly IImpersonationContextProvider provider;

        #region .ctor

        /// <summary>
        /// Both arguments are required; null throws ArgumentNullException.
        /// </summary>
        public StorageImpersonatingWrapper(IStorage storage, IImpersonationContextProvider provider)
        {
            if (storage == null)
            {
                throw new ArgumentNullException("storage");
            }

            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            this.storage = storage;
            this.provider = provider;
        }

        #endregion

        #region IStorage Members

        public string Path
        {
            get { return this.storage.Path; }
        }

        public string Name
        {
            get { return this.storage.Name; }
        }

        public bool Exists
        {
            get { return this.DoInContext<bool>(this.ExistsInternal); }
        }

        public void Create()
        {
            this.DoInContext(this.CreateInternal);
        }

        public void Delete()
        {
            this.DoInContext(this.DeleteInternal);
        }

        /// <summary>
        /// The inner lookup runs outside any context. Only operations on the returned wrapper are
        /// impersonated.
        /// </summary>
        public IStorage GetSubStorage(string subStorageName)
        {
            var innerStorage = this.storage.GetSubStorage(subStorageName);
            return new StorageImpersonatingWrapper(innerStorage, this.provider);
        }

        public IFileStorage GetFileStorage()
        {
            var fileStorage = this.storage.GetFileStorage();
            return new FileStorageImpersonatingWrapper(fileStorage, this.provider);
        }

        //it's implemented like this to call the impersonation context provider when the calling code starts enumerating
        public IEnumerable<IStorage> GetExistingSubStorages()
        {
            // Fetching the enumerator and every MoveNext each open their own context, so a lazily
            // evaluated inner query runs impersonated. Reading Current and disposing the
            // enumerator happen outside it.
            using (IEnumerator<IStorage> innerEnumerator = this.DoInContext<IEnumerator<IStorage>>(this.GetSubStoragesInternal))
            {
                while (this.DoInContext(() => innerEnumerator.MoveNext()))
                {
                    yield return new StorageImpersonatingWrapper(innerEnumerator.Current, this.provider);
                }
            }
        }

        #endregion

        #region Context wrappers

        /// <summary>
        /// The context is disposed even when the action throws.
        /// </summary>
        private void DoInContext(Action action)
        {
            using (this.provider.GetImpersonationContext())
            {
                action();
            }
        }

        /// <summary>
        /// The result is taken inside the context and returned after the context has been disposed.
        /// </summary>
        private T DoInContext<T>(Func<T> action)
        {
            T result = default(T);
            using (this.provider.GetImpersonationContext())
            {
                var internalResult = action();
                result = internalResult;
            }

            return result;
        }

        #endregion

        #region private CreateInternal(), ExistsInternal(), DeleteInternal(), GetSubStoragesInternal()

        private bool ExistsInternal()
        {
            return this.storage.Exists;
        }

        private void CreateInternal()
        {
            this.storage.Create();
        }

        private void DeleteInternal()
        {
            this.storage.Delete();
        }

        private IEnumerator<IStorage> GetSubStoragesInternal()
        {
            return this.storage.GetExistingSubStorages().GetEnumerator();
        }

        #endregion
    }
}
