/*
 * Serializes a value of type T to a StreamWriter and reads one back from an XmlReader or a file,
 * building a new XmlSerializer for typeof(T) on each call.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Ellavan.Vma.Common
{
    public static class XmlUtils
    {
        public static void SaveObject<T>(StreamWriter writer, T value)
        {
            var serializer = new XmlSerializer(typeof(T));
            serializer.Serialize(writer, value);
        }

        public static T LoadObject<T>(XmlReader reader) where T: class
        {
            var serializer = new XmlSerializer(typeof (T));
            // The as cast yields null when the result is not a T.
            return serializer.Deserialize(reader) as T;
        }

        public static T LoadObject<T>(string fileName) where T: class
        {
            using (var reader = XmlReader.Create(fileName))
            {
                return XmlUtils.LoadObject<T>(reader);
            }
        }
    }
}
