/*
 * Wraps XmlSerializer for saving and loading objects to files, writers, readers and strings, plus
 * helpers that load XML and XSLT text and run a transform into a string. Each call builds a new
 * XmlSerializer for typeof(T). The Load and Deserialize methods use an as cast, so a result that
 * is not a T comes back as null rather than throwing.
 */
#region Usings

using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Text;

#endregion

namespace Ellavan.Spa.Common
{
    public static class XmlUtils
    {
        #region Interface

        public static void SaveObject<T>(string fileName, T value)
        {
            // File.CreateText creates or overwrites the file and writes UTF-8 text.
            using (StreamWriter writer = File.CreateText(fileName))
            {
                SaveObject(writer, value);
            }
        }


        public static void SaveObject<T>(StreamWriter writer, T value)
        {
            var xs = new XmlSerializer(typeof(T));
            xs.Serialize(writer, value);
        }


        public static T LoadObject<T>(string fileName) where T : class
        {
            using (XmlReader reader = XmlReader.Create(fileName))
            {
                return LoadObject<T>(reader);
            }
        }


        public static T LoadObject<T>(XmlReader reader) where T : class
        {
            var xs = new XmlSerializer(typeof(T));
            return xs.Deserialize(reader) as T;
        }


        /// <summary>
        /// This overload requires knownTypes so the extra types are always passed to the
        /// serializer; callers without extra types use the two-argument overload, which passes null
        /// to SerializeCore.
        /// </summary>
        public static string Serialize<T>(T obj, IFormatProvider formatProvider, Type[] knownTypes)
        {
            if (knownTypes == null)
            {
                throw new ArgumentNullException("knownTypes");
            }

            return SerializeCore(obj, formatProvider, knownTypes);
        }


        public static string Serialize<T>(T obj, IFormatProvider formatProvider)
        {
            return SerializeCore(obj, formatProvider, null);
        }


        private static string SerializeCore<T>(T obj, IFormatProvider formatProvider, Type[] knownTypes)
        {
            XmlSerializer xs = knownTypes == null ? new XmlSerializer(typeof(T)) : new XmlSerializer(typeof(T), knownTypes);
            using (var sw = new StringWriter(formatProvider))
            {
                xs.Serialize(sw, obj);
                return sw.ToString();
            }
        }


        public static T Deserialize<T>(string obj) where T : class
        {
            using (TextReader sr = new StringReader(obj))
            {
                var xs = new XmlSerializer(typeof(T));
                return xs.Deserialize(sr) as T;
            }
        }


        public static IXPathNavigable CreateDocument(string str)
        {
            var xml = new XmlDocument();
            // With XmlResolver set to null the document does not resolve external resources such
            // as DTDs or external entities while loading str.
            xml.XmlResolver = null;
            xml.LoadXml(str);
            return xml;
        }


        public static string Transform(IXPathNavigable doc, XslCompiledTransform xslt, Encoding defaultEncoding)
        {
            if (xslt == null)
            {
                throw new ArgumentNullException("xslt");
            }

            using (var stream = new MemoryStream())
            {
                xslt.Transform(doc, null, stream);
                stream.Position = 0;
                // The output encoding comes from the stylesheet's OutputSettings when present,
                // else defaultEncoding, so the bytes are decoded with the encoding the transform
                // wrote them in.
                Encoding encoding = xslt.OutputSettings != null ? xslt.OutputSettings.Encoding : defaultEncoding;
                // GetBuffer can be longer than the data written, so only stream.Length bytes are
                // decoded.
                return encoding.GetString(stream.GetBuffer(), 0, (int)stream.Length);
            }
        }


        public static XslCompiledTransform LoadXslt(string str)
        {
            using (StringReader sr = new StringReader(str))
            {
                var xmlReader = XmlReader.Create(sr);
                var xslt = new XslCompiledTransform();
                xslt.Load(xmlReader);
                return xslt;
            }
        }
        #endregion
    }
}
