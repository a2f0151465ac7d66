using System;
using System.IO;
using System.Xml;
using System.Text;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk
{
    /// <summary>
    /// A NetApp message.
    /// </summary>
    /// 
    public class NaMessage
    {
        #region Public Constants

        /// <summary>
        /// Name of the netapp element.
        /// </summary>
        public const String NaXmlElement = "netapp";

        /// <summary>
        /// Name of the results element.
        /// </summary>
        public const String NaResults = "results";

        #endregion //Public Constants

        private XmlDocument xmlDocument;

        #region Constructors

        /// <summary>
        /// Instantiates a new NetApp message.
        /// </summary>
        protected NaMessage()
        {
            xmlDocument = CreateXmlDocument();
        }

        /// <summary>
        /// Instantiates a new NetApp message from the specified NetApp message.
        /// </summary>
        /// 
        /// <param name="message">The NetApp message from which to create the new NetApp message.</param>
        /// 
        /// <exception cref="System.ArgumentNullException">
        /// The specified NetApp message was null.</exception>
        /// 
        protected NaMessage(NaMessage message)
        {
            if (message == null)
                throw new ArgumentNullException(yk.mv(912347024));

            // The new message shares the same XmlDocument with the source instead of copying it,
            // so a change made through either one shows up in both.
            xmlDocument = message.Xml;
        }

        /// <summary>
        /// Instantiates a new NetApp message with the specified XML document.
        /// </summary>
        /// 
        /// <param name="document">The XML document of the NetApp message.</param>
        /// 
        private NaMessage(XmlDocument document)
        {
            // Used only by ReadFromStream, to wrap a document that has already been parsed.
            xmlDocument = document;
        }

        #endregion //Constructors

        #region Public Properties

        /// <summary>
        /// Gets or sets the XML document of this NetApp message.
        /// </summary>
        /// 
        protected internal XmlDocument Xml
        {
            get { return xmlDocument; }
            set { xmlDocument = value; }
        }

        /// <summary>
        /// Gets the XML text of this NetApp message.
        /// </summary>
        /// 
        public String Text
        {
            get { return xmlDocument.OuterXml; }
        }

        /// <summary>
        /// Gets the length of this NetApp message.
        /// </summary>
        /// 
        public int Length
        {
            get
            {
                ASCIIEncoding encoding = new ASCIIEncoding();
                // A new encoder is created on each read, and the XML is serialized again each
                // time; any character outside ASCII is counted as one byte, just as Write outputs
                // it.
                return encoding.GetByteCount(Text);
            }
        }

        #endregion //Public Properties

        #region Public Methods

        /// <summary>
        /// Reads a NetApp message from the specified stream.
        /// </summary>
        /// 
        /// <param name="stream">The stream.</param>
        /// 
        /// <returns>The NetApp message read from the stream.</returns>
        /// 
        public static NaMessage ReadFromStream(Stream stream)
        {
            XmlDocument document = new XmlDocument();
            // With a null resolver, external entities and the DTD referenced in the response are
            // never fetched.
            document.XmlResolver = null;
            document.Load(stream);
            return new NaMessage(document);
        }

        /// <summary>
        /// Writes the NetApp message to the specified stream.
        /// </summary>
        /// 
        /// <param name="stream">The stream.</param>
        /// 
        public void Write(Stream stream)
        {
            // Disposing the XmlTextWriter also closes the underlying request stream, which
            // finishes the request body.
            using(XmlTextWriter xmlWriter = new XmlTextWriter(stream, Encoding.ASCII))
                xmlDocument.WriteContentTo(xmlWriter);
        }

        /// <summary>
        /// Creates an empty NetApp XML document.
        /// </summary>
        /// 
        /// <returns>An empty NetApp XML document.</returns>
        /// 
        private static XmlDocument CreateXmlDocument()
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;

            XmlDeclaration xmlDeclaration = xmlDocument.CreateXmlDeclaration(yk.mv(912344886), yk.mv(912344888), null);
            xmlDocument.AppendChild(xmlDeclaration);

            XmlDocumentType docType = xmlDocument.CreateDocumentType(yk.mv(912344935), null, yk.mv(912344876), null);
            xmlDocument.AppendChild(docType);

            // The root element name must match the document type name above, and ResultMessage and
            // EnableVFilerTunneling look it up by that same key.
            XmlElement netappElement = xmlDocument.CreateElement(yk.mv(912344935));
            netappElement.SetAttribute(yk.mv(912349271), yk.mv(912344886));
            netappElement.SetAttribute(yk.mv(912345036), yk.mv(912345072));
            xmlDocument.AppendChild(netappElement);
            return xmlDocument;
        }

        /// <summary>
        /// Enables v-filer tunneling
        /// </summary>
        public void EnableVFilerTunneling(string vfilerName)
        {
            // Both attributes are changed on the existing root element, so calling this twice just
            // overwrites them and adds no duplicates.
            this.Xml[yk.mv(912344935)].SetAttribute(yk.mv(912349271), yk.mv(912347013));
                this.Xml[yk.mv(912344935)].SetAttribute(yk.mv(912347023)
                    , vfilerName);
        }

        #endregion //Public Methods
    }
}
