using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ellavan.SQLA.Common.Helpers
{
    /// <summary>
    /// Saves and loads an object in a file with an XML serializer or a binary formatter.
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// A missing file gives the default the caller supplies.
        /// </summary>
        public static T Load<T>(string path, XmlSerializer serializer, Func<T> getDefault)
        {
            return Load(path, stream => (T)serializer.Deserialize(stream), getDefault);
        }

        public static T Load<T>(string path, IFormatter formatter, Func<T> getDefault)
        {
            return Load(path, stream => (T)formatter.Deserialize(stream), getDefault);
        }

        public static void Save<T>(string path, XmlSerializer serializer, T item)
        {
            Save(path, stream => serializer.Serialize(stream, item));
        }

        public static void Save<T>(string path, IFormatter formatter, T item)
        {
            Save(path, stream => formatter.Serialize(stream, item));
        }

        public static void Delete(string path)
        {
            if (File.Exists(path))
                File.Delete(path);
        }

        private static T Load<T>(string path, Func<Stream, T> read, Func<T> getDefault)
        {
            if (!File.Exists(path))
                return getDefault();
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return read(stream);
            }
        }

        private static void Save(string path, Action<Stream> write)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                write(stream);
            }
        }
    }
}
