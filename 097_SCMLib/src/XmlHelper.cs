using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace SCMLib
{
    /// <summary>
    /// Reads and writes objects as XML with a given serializer; a read that fails gives the default
    /// value unless the caller asks for the exception.
    /// </summary>
    public static class XmlHelper
    {
        public static T LoadFromXml<T>(string fileName, XmlSerializer serializer, bool throwException = false)
        {
            return (T)LoadFromXml(fileName, serializer, throwException);
        }

        public static object LoadFromXml(string fileName, XmlSerializer serializer, bool throwException = false)
        {
            try
            {
                using (var stream = File.OpenRead(fileName))
                    return serializer.Deserialize(stream);
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("Cannot read {0}: {1}", fileName, ex.Message);
                if (throwException)
                    throw;
                return null;
            }
        }

        public static T LoadFromStream<T>(Stream stream, XmlSerializer serializer, bool throwException = false)
        {
            return (T)LoadXmlFromStream(stream, serializer, throwException);
        }

        public static object LoadXmlFromStream(Stream stream, XmlSerializer serializer, bool throwException = false)
        {
            try
            {
                return serializer.Deserialize(stream);
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("Cannot read XML: {0}", ex.Message);
                if (throwException)
                    throw;
                return null;
            }
        }

        public static void SaveToXml(object data, XmlSerializer serializer, string fileName)
        {
            using (var stream = File.Create(fileName))
                SaveToXml(data, serializer, stream);
        }

        public static void SaveToXml(object data, XmlSerializer serializer, Stream stream)
        {
            serializer.Serialize(stream, data);
        }

        public static T XmlDeserialize<T>(string xml, XmlSerializer serializer)
        {
            using (var reader = new StringReader(xml))
                return (T)serializer.Deserialize(reader);
        }

        public static object XmlStr2Obj(string xml, XmlSerializer serializer, bool throwException = false)
        {
            try
            {
                using (var reader = new StringReader(xml))
                    return serializer.Deserialize(reader);
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("Cannot read XML: {0}", ex.Message);
                if (throwException)
                    throw;
                return null;
            }
        }

        public static string XmlSerialize(object data, XmlSerializer serializer)
        {
            var sb = new StringBuilder();
            using (var writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
                serializer.Serialize(writer, data);
            return sb.ToString();
        }
    }
}
