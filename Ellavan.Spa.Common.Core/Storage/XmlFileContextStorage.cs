using System;
using System.IO;
using System.Xml;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Storage;
using System.Xml.Serialization;
using Ellavan.Spa.Common.Storage;

namespace Ellavan.Spa.Common.Core.Storage
{
    /// <summary>
    /// Keeps one object in an XML file named by the context (XmlSerializer); a missing file loads
    /// as null.
    /// </summary>
    public class XmlFileContextStorage<T> : IContextStorage<string, T> where T : class
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(T));

        public T Load(string context)
        {
            if (string.IsNullOrEmpty(context)) throw new ArgumentNullException("context");
            if (!File.Exists(context))
            {
                return null;
            }
            using (var stream = File.OpenRead(context))
            {
                return (T)Serializer.Deserialize(stream);
            }
        }

        public void Save(T instance, string context)
        {
            if (string.IsNullOrEmpty(context)) throw new ArgumentNullException("context");
            var folder = Path.GetDirectoryName(Path.GetFullPath(context));
            Directory.CreateDirectory(folder);
            var temp = context + ".tmp";
            using (var writer = XmlWriter.Create(temp, new XmlWriterSettings { Indent = true }))
            {
                Serializer.Serialize(writer, instance);
            }
            if (File.Exists(context))
            {
                File.Delete(context);
            }
            File.Move(temp, context);
        }
    }

    /// <summary>
    /// Binds a storage to one context, so callers load and save without naming it.
    /// </summary>
    public class ContextStorageDecorator<C, T> : IContextStorage<C, T>, IProvider<T>, IStorage<T>
    {
        private readonly IContextStorage<C, T> storage;
        private readonly C context;

        public ContextStorageDecorator(IContextStorage<C, T> storage, C context)
        {
            if (storage == null) throw new ArgumentNullException("storage");
            this.storage = storage;
            this.context = context;
        }

        public T Load()
        {
            return storage.Load(context);
        }

        public void Save(T instance)
        {
            storage.Save(instance, context);
        }

        T IContextStorage<C, T>.Load(C ignored)
        {
            return Load();
        }

        void IContextStorage<C, T>.Save(T instance, C ignored)
        {
            Save(instance);
        }

        T IProvider<T>.Get()
        {
            return Load();
        }
    }
}
