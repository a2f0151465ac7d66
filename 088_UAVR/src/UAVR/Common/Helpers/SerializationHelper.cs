/*
 * Wraps XmlSerializer to write objects to new files, read them back, render them as XML strings,
 * or take a SHA-1 hash of their serialized XML.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace UAVR.Common.Helpers
{
    public static class SerializationHelper
    {
        public static void Obj2XmlFile<T>(T obj, string filename)
        {
            var serializer = new XmlSerializer(typeof(T));

            // FileMode.CreateNew makes this throw IOException when the file already exists, so
            // callers need a fresh name or must delete the old file first.
            using (var fs = new FileStream(filename, FileMode.CreateNew))
            {
                serializer.Serialize(fs, obj);
            }
        }

        /// <summary>
        /// Use this overload when the type is only known at run time; the serializer is built from
        /// the passed Type.
        /// </summary>
        public static void Obj2XmlFile(object obj, Type type, string filename)
        {
            var serializer = new XmlSerializer(type);

            using (var fs = new FileStream(filename, FileMode.CreateNew))
            {
                serializer.Serialize(fs, obj);
            }
        }

        public static T XmlFile2Obj<T>(string filename)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var fs = new FileStream(filename, FileMode.Open))
            {
                return (T)serializer.Deserialize(fs);
            }
        }


        public static byte[] GetXmlContentHash<T>(T obj)
        {
            var serializer = new XmlSerializer(typeof(T));

            using (var fs = new MemoryStream())
            {
                serializer.Serialize(fs, obj);

                var hash = new SHA1CryptoServiceProvider();

                // Serializing leaves the stream position at the end, so it is rewound first;
                // otherwise ComputeHash would read nothing and return the hash of empty input.
                fs.Seek(0, SeekOrigin.Begin);

                return hash.ComputeHash(fs);
            }
        }

        public static string Obj2XmlStr<T>(T obj)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var fs = new StringWriter())
            {
                serializer.Serialize(fs, obj);
                return fs.ToString();
            }
        }
    }
}
