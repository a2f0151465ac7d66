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

namespace Ellavan.Spa.Common.Core.Health
{
    /// <summary>
    /// Keeps the value in one file through a serializer (005's state-in-time status, as JSON);
    /// with createIfNotExists a missing file reads as a new value.
    /// </summary>
    public class FileStorageAccessor<T> : IStorageAccessor<T> where T : class
    {
        private readonly string fileName;
        private readonly System.Text.Encoding encoding;
        private readonly Ellavan.Spa.Common.Data.IObjectSerializer<T> serializer;
        private readonly bool createIfNotExists;
        private readonly object sync = new object();

        public FileStorageAccessor(string fileName, System.Text.Encoding encoding, Ellavan.Spa.Common.Data.IObjectSerializer<T> serializer, bool createIfNotExists)
        {
            if (fileName == null) throw new ArgumentNullException("fileName");
            if (serializer == null) throw new ArgumentNullException("serializer");
            this.fileName = fileName;
            this.encoding = encoding;
            this.serializer = serializer;
            this.createIfNotExists = createIfNotExists;
        }

        public T Get()
        {
            lock (sync)
            {
                if (!System.IO.File.Exists(fileName))
                {
                    return createIfNotExists ? Activator.CreateInstance<T>() : null;
                }
                using (var stream = System.IO.File.OpenRead(fileName))
                {
                    return serializer.Deserialize(stream, encoding);
                }
            }
        }

        public void Set(T value)
        {
            lock (sync)
            {
                string folder = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(fileName));
                System.IO.Directory.CreateDirectory(folder);
                string temp = fileName + ".tmp";
                using (var stream = System.IO.File.Create(temp))
                {
                    serializer.Serialize(stream, encoding, value);
                }
                if (System.IO.File.Exists(fileName))
                {
                    System.IO.File.Delete(fileName);
                }
                System.IO.File.Move(temp, fileName);
            }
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
