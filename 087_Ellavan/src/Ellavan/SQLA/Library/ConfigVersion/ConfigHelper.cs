using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Ellavan.SQLA.Library.ConfigVersion
{
    /// <summary>
    /// Reads and writes a settings object in a versioned XML envelope (its format version, its type
    /// and its XML). An envelope of an older type named by the caller is read as that type and
    /// converted up through the types' IConverter chain.
    /// </summary>
    public static class ConfigHelper
    {
        [XmlRoot("Config")]
        public class Envelope
        {
            [XmlAttribute]
            public uint Version;

            [XmlAttribute]
            public string DataType;

            public string Data;
        }

        private static readonly XmlSerializer envelopeSerializer = new XmlSerializer(typeof(Envelope));

        /// <summary>
        /// isConverted tells whether the file held an older type. A missing or unreadable file
        /// gives default(T).
        /// </summary>
        public static T LoadFromFile<T>(string path, out bool isConverted, params Type[] olderTypes)
        {
            isConverted = false;
            if (!File.Exists(path))
                return default(T);

            Envelope envelope;
            using (var reader = XmlReader.Create(path))
            {
                if (!envelopeSerializer.CanDeserialize(reader))
                    return default(T);
                envelope = (Envelope)envelopeSerializer.Deserialize(reader);
            }

            Type dataType = new[] { typeof(T) }.Concat(olderTypes).FirstOrDefault(t => t.FullName == envelope.DataType);
            if (dataType == null)
                return default(T);

            object data;
            using (var reader = new StringReader(envelope.Data ?? string.Empty))
            {
                data = new XmlSerializer(dataType).Deserialize(reader);
            }
            isConverted = !(data is T);
            return (T)Convert(data, typeof(T));
        }

        public static bool SaveToFile<T>(T obj, uint version, string path)
        {
            var envelope = new Envelope { Version = version, DataType = obj.GetType().FullName };
            using (var writer = new StringWriter())
            {
                new XmlSerializer(obj.GetType()).Serialize(writer, obj);
                envelope.Data = writer.ToString();
            }
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                envelopeSerializer.Serialize(stream, envelope);
            }
            return true;
        }

        /// <summary>
        /// Converts data to the resulting type through the type's IConverter, going through the
        /// older types it accepts one by one; null gives null.
        /// </summary>
        public static object Convert(object data, Type resultingType)
        {
            if (data == null || resultingType.IsInstanceOfType(data))
                return data;
            var converter = Activator.CreateInstance(resultingType) as IConverter;
            if (converter == null)
                return null;
            if (converter.CanConvertFrom().Contains(data.GetType()))
                return converter.ConvertFrom(data);
            foreach (var type in converter.CanConvertFrom())
            {
                object step = Convert(data, type);
                if (step != null)
                    return converter.ConvertFrom(step);
            }
            return null;
        }
    }
}
