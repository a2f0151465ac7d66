using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace SCMLib.EventAnalysis.Events
{
    /// <summary>
    /// Represents XML event.
    /// </summary>
    /// <remarks>
    /// You can specify valid events list in the ValidEvents property.  Check it with IsValidEvent.
    /// </remarks>
    [Serializable()]
    public abstract partial class XmlEventBase : _ParsedEventBase
    {

        string eventXmlString;



        /// <summary>
        /// Returns whole event string, as returned by EventLogReader.  You use it when saving processed file to disk.
        /// </summary>
        protected string EventXmlString
        {
            get { return eventXmlString; }
        }

        XmlDocument eventXml;

        /// <summary>
        /// Represents XML of event.
        /// </summary>
        public XmlDocument EventXml
        {
            get
            {
                return eventXml;
            }
        }


        /// <summary>
        /// Initializes a new instance of XmlEventBase
        /// </summary>
        public XmlEventBase() { }
        /// <summary>
        /// Performs copy constructor action.
        /// </summary>
        /// <param name="xeb"></param>
        /// <remarks>
        /// <para>Copy all fields from <paramref name="xeb"/>.</para>
        /// <para>Clone XML document.</para>
        /// </remarks>
        public XmlEventBase(XmlEventBase xeb)
        {
            // The copy shares the source string but gets its own cloned document, so edits to one
            // event's XML never reach the other; the resolver is cleared again on the clone.
            eventXmlString = xeb.EventXmlString;
            eventXml = (XmlDocument)xeb.EventXml.Clone();
            eventXml.XmlResolver = null;
            this.EventId = xeb.EventId;
            this.Time = xeb.Time;
            this.EventSource = xeb.EventSource;
        }

        /// <summary>
        /// Parses XML portion received from custom event provider
        /// </summary>
        /// <param name="line"></param>
        public override void SetLine(string line)
        {
            // The previous string and document are replaced, not merged; a malformed line throws
            // from LoadXml after eventXmlString has already been overwritten.
            eventXmlString = line;
            eventXml = new XmlDocument();
            eventXml.XmlResolver = null;
            eventXml.LoadXml(eventXmlString);
            // The id, time and source are read only after the document is loaded, because each
            // helper reads eventXml.
            GetEventId();
            GetTime();
            this.GetEventSource();
        }

        /// <summary>
        /// Parses given string and returns new XmlEventBase with it.
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public static XmlEventBase Parse(string line)
        {
            XmlEventBase xeb = new XmlEventBase.he();
            xeb.SetLine(line);
            return xeb;
        }


        private void GetEventId()
        {
            this.EventId = XmlEventBase.GetEventId(this.eventXml);
        }
        private void GetTime()
        {
            this.Time = XmlEventBase.GetEventTw(this.eventXml);
        }
        private void GetEventSource()
        {
            this.EventSource = XmlEventBase.GetEventSource(this.eventXml);
        }

        /// <summary>
        /// Verifies event id against the valid events rule
        /// </summary>
        /// <returns></returns>
        public bool IsValidEvent()
        {
            // Matching goes by id and source together, so the same id from another provider is not
            // valid; with an empty ValidEvents this always returns false.
            return this.validEvents.Contains(new QualifiedEvent(this.EventId, this.EventSource));
        }

        Collection<QualifiedEvent> validEvents = new Collection<QualifiedEvent>();

        /// <summary>
        /// Represents valid events rule.
        /// </summary>
        /// <remarks>
        /// The collection is empty by default.  Use IsValidEvent subsequently.  You shall fill in this collection in your derived class.
        /// </remarks>
        protected Collection<QualifiedEvent> ValidEvents
        {
            get
            {
                return validEvents;
            }
        }


        
        /// <summary>
        /// Gets EventId of event by parsing the event xml.
        /// </summary>
        /// <param name="eventXml"></param>
        /// <returns></returns>
        internal static int GetEventId(string eventXml)
        {
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(eventXml);
            return GetEventId(xml);
        }



        private static int GetEventId(XmlDocument xml)
        {
            XmlDocument doc = xml;
            // The element lookups return null when an element is absent, so a record without
            // Event/System/EventID throws NullReferenceException, and a non-numeric value throws
            // FormatException.
            return int.Parse(doc["Event"]["Sys" + "tem"]["Event" + "ID"].InnerText);
        }

        /// <summary>
        /// Returns the event keywords
        /// </summary>
        /// <param name="eventXml"></param>
        /// <returns></returns>
        public static ulong GetKeywords(string eventXml)
        {
            var xml = new System.Xml.XmlDocument()
            {
                XmlResolver = null,
            };
            xml.LoadXml(eventXml);
            return GetKeywords(xml);
        }
        private static ulong GetKeywords(System.Xml.XmlDocument xml)
        {
            var doc = xml;
            // The "0x" prefix is stripped because AllowHexSpecifier does not accept it; for
            // example "0x8020000000000000" parses to 9232379236109516800.
            return ulong.Parse(doc["Event"]["Sys" + "tem"]["Key" + "words"].InnerText.Replace("0x", string.Empty), System.Globalization.NumberStyles.AllowHexSpecifier);
        }

        /// <summary>
        /// Parses the event time, TimeWritten.
        /// </summary>
        /// <param name="eventXml"></param>
        /// <returns></returns>
        internal static DateTime GetEventTw(string eventXml)
        {
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            xml.LoadXml(eventXml);
            return GetEventTw(xml);
        }



        private static DateTime GetEventTw(XmlDocument xml)
        {
            XmlDocument doc = xml;
            // The time is taken as UTC and kept in UTC: a value like 2020-01-01T10:00:00.000Z
            // yields a DateTime of Kind Utc at 10:00, not shifted to local time.
            return DateTime.Parse(doc["Event"]["Sys" + "tem"]["Tim" + "eCreated"].Attributes["Sys" + "temT" + "ime"].InnerText, null, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        private static string GetEventSource(XmlDocument xml)
        {
            XmlDocument doc = xml;
            return doc["Event"]["Sys" + "tem"]["Pro" + "vider"].Attributes["Na" + "me"].InnerText;
        }

        internal static bool TryGetEventRecordId(string eventXml, out ulong recordId)
        {
            // recordId is zero whenever false is returned; a missing EventRecordID gives false,
            // but a present and non-numeric one throws instead.
            recordId = 0;
            var xml = new System.Xml.XmlDocument()
            {
                XmlResolver = null,
            };
            xml.LoadXml(eventXml);
            var doc = xml;
            XmlElement e = doc["Event"]["Sys" + "tem"]["Event" + "Rec" + "ordID"];
            if (e == null)
                return false;
            recordId = ulong.Parse(e.InnerText);
            return true;
        }

        /// <summary>
        /// Returns data node with given name if event
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        protected XmlNode GetDataNodeByName(string name)
        {
            // This walks EventData children in order and returns the first Data node with a
            // matching name, compared ordinally and case-sensitively; null means no match. A child
            // without a Name attribute throws.
            foreach (XmlNode node in this.EventXml["Event"]["Eve" + "ntD" + "ata"])
            {
                if (node.Attributes["Na" + "me"].Value != name) continue;
                XmlNode n = node;
                return n;
            }
            return null;
        }

    }
}
