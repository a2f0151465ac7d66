/*
 * Wraps the XmlDocument that a response is parsed into and turns a response stream into that
 * document. ReadFromStream reads the whole stream as UTF-8 text and parses it through a reader
 * obtained by reflection. Parse failures are raised as ArgumentException with the raw text, so the
 * payload that failed is visible.
 */
namespace FSCRLib.Isilon.PlatformApi
{
    using System;
    using System.Reflection;
    using System.IO;
    using System.Text;
    using System.Xml;

    public class IsiMessage
    {
        private XmlDocument m_xd;

        /// <summary>
        /// The copy shares the same XmlDocument instance, so changes through either message are
        /// seen by both.
        /// </summary>
        protected IsiMessage(IsiMessage message)
        {

            if (message == null)
                throw new ArgumentNullException(v.mv(0x36615F74));

            m_xd = message.Xml;
        }

        private IsiMessage(XmlDocument xd)
        {
            m_xd = xd;
        }

        protected internal XmlDocument Xml
        {
            get
            {
                var b = this;

                return b.m_xd;
            }
            set
            {
                m_xd = value;
            }
        }

        public string Text
        {
            get
            {
                var y = this;

                return y.m_xd.OuterXml;
            }
        }

        public int Length
        {
            // Counts UTF-8 bytes of the serialized XML, so non-ASCII characters count more than
            // once.
            get
            {
                var t = Encoding.UTF8;

                var uti =
                    t.GetByteCount(Text);

                return uti;
            }
        }

        public static IsiMessage ReadFromXml(XmlDocument xd)
        {
            var message =
                new IsiMessage(xd);

            return message;
        }

        public static XmlDocument ReadFromStream(Stream stream)
        {

            var esc =
                new JSonHelper();

            var encoding =
                Encoding.UTF8;

            string xml = null;

            // The stream is read to the end first, so the raw text is still available for the
            // error message if parsing fails.
            using (var reader = new StreamReader(stream, encoding))
            {
                xml = reader.ReadToEnd();
            }

            XmlDocument temp = null;

            try
            {
                using (var ms = new MemoryStream(encoding.GetBytes(xml)))
                {
                    temp = ReadViaReader(ms, encoding);
                }
            }

            catch (Exception ex)
            {
                // The raw response text becomes the exception message and the parse failure its
                // inner exception.
                throw new ArgumentException(xml, ex);
            }

            return temp;
        }

        /// <summary>
        /// Loads a reader type by reflection and calls its static factory with the stream, the
        /// encoding, an options value read from a static property, and a null callback; the
        /// returned XmlReader is loaded into a document.
        /// </summary>
        private static XmlDocument ReadViaReader(Stream stream, Encoding encoding)
        {
            var jsonReaderWriterType =
                       Assembly.LoadWithPartialName(v.mv(0x36615F79)).GetType(v.mv(0x36615F1F), true);

            var xDoc4AsmName =
                       Assembly.LoadWithPartialName(v.mv(0x36615FDF));

            var optionsType =
                xDoc4AsmName.GetType(v.mv(0x36615FF8), true);

            var callbackType =
                xDoc4AsmName.GetType(v.mv(0x36615F8D), true);

            var parseOptions =
                optionsType.GetProperty(v.mv(0x36615E51)).GetValue(null, null);

            var objects =
                new object[] { stream, encoding, parseOptions, null };

            var typeses =
                new Type[] { typeof(Stream), typeof(Encoding), optionsType, callbackType };

            using (var xmlReader = (XmlReader)jsonReaderWriterType.GetMethod(v.mv(0x36615E5B), typeses).Invoke(null, objects))
            {
                // A null XmlResolver stops the document from fetching any external resources while
                // loading.
                var doc = new XmlDocument() { XmlResolver = null };
                doc.Load(xmlReader);
                return doc;
            }
        }

        private static XmlDocument ReadViaReader(byte[] buffer, Encoding encoding)
        {
            XmlDocument x = null;
            using (var ms = new MemoryStream(buffer))
            {
                var d = ReadViaReader(ms, encoding);
                x = d;
            }

            ;
            return x;
        }
    }
}
