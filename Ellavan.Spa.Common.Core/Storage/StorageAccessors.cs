using System;
using Ellavan.Spa.Common.Storage;

namespace Ellavan.Spa.Common.Storage
{
    /// <summary>
    /// One stored value, loaded and saved as a whole.
    /// </summary>
    public interface IStorage<T>
    {
        T Load();

        void Save(T instance);
    }
}

namespace Ellavan.Spa.Common.Core.Health
{
    /// <summary>
    /// A stored value read and replaced under the accessor's lock.
    /// </summary>
    public interface IStorageAccessor<T>
    {
        T Get();

        void Set(T value);
    }

    /// <summary>
    /// Keeps the value in a context storage (an XML file) under one context, under a lock.
    /// </summary>
    public class ContextStorageAccessor<C, T> : IStorageAccessor<T>
    {
        private readonly IContextStorage<C, T> storage;
        private readonly C context;
        private readonly ILockPolicy lockPolicy;

        public ContextStorageAccessor(IContextStorage<C, T> storage, C context, ILockPolicy lockPolicy)
        {
            if (storage == null) throw new ArgumentNullException("storage");
            this.storage = storage;
            this.context = context;
            this.lockPolicy = lockPolicy ?? new NoLockPolicy();
        }

        public T Get()
        {
            return Utils.ExecuteWithLock(lockPolicy, () => storage.Load(context));
        }

        public void Set(T value)
        {
            Utils.ExecuteWithLock(lockPolicy, () => storage.Save(value, context));
        }
    }
}

namespace Ellavan.Spa.Common.ContextProvider
{
    /// <summary>
    /// Gives the value that belongs to a context.
    /// </summary>
    public interface IContextProvider<in C, out T>
    {
        T Get(C context);
    }
}
