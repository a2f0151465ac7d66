/*
 * Base class for events parsed from one XML event record per line. SetLine loads the XML, then
 * takes EventId, success or failure, and time from the System element. Static helpers read the
 * same fields from raw XML strings without an instance. Derived classes fill ValidEvents so
 * IsValidEvent can check the parsed id.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml;
using FSCRLib.Service;
using FSCRLib.UFunctions;
using FSCRLib.DatabaseManagement.NG;

namespace FSCRLib.EventAnalysis
{
    [Serializable]
    public abstract class XmlEventBase : ParsedEventBase
    {
        private string eventXmlString;
        private XmlDocument eventXml;
        private Collection<int> validEvents = new Collection<int>();

        protected XmlEventBase()
        {
        }

        protected string EventXmlString
        {
            get { return eventXmlString; }
        }

        public XmlDocument EventXml
        {
            get { return eventXml; }
        }

        public override void SetLine(string line)
        {
            eventXmlString = line;
            eventXml = new XmlDocument();
            // A null XmlResolver stops loading from fetching external entities or DTDs.
            eventXml.XmlResolver = null;
            eventXml.LoadXml(eventXmlString);

            InitEventId();
            InitEventType();
            InitEventTime();
        }

        private void InitEventId()
        {
            EventId = GetEventId(eventXml);
        }

        private void InitEventType()
        {
            // Success depends on one bit of the hex Keywords value. For example,
            // "0x8020000000000000" has it and gives Success, while "0x8010000000000000" gives
            // Failure.
            if ((GetKeywords(EventXml) & 0x20000000000000UL) > 0)
            {
                ETValue = EventType.Success;
            }
            else
            {
                ETValue = EventType.Failure;
            }
        }

        private void InitEventTime()
        {
            Time = GetEventTw(eventXml);
        }

        public bool IsValidEvent()
        {
            // Returns false until a derived class adds ids to ValidEvents.
            return validEvents.Contains(EventId);
        }

        protected Collection<int> ValidEvents
        {
            get { return validEvents; }
        }

        internal static int GetEventId(string xml)
        {
            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            xdoc.LoadXml(xml);
            return GetEventId(xdoc);
        }

        private static int GetEventId(XmlDocument document)
        {
            // A missing element on this path ends in a NullReferenceException, and non-numeric
            // text makes int.Parse throw.
            return int.Parse(document["Event"]["System"]["EventID"].InnerText);
        }

        public static ulong GetKeywords(string eventXml)
        {
            var xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            xdoc.LoadXml(eventXml);
            return GetKeywords(xdoc);
        }

        private static ulong GetKeywords(XmlDocument document)
        {
            return ulong.Parse(document["Event"]["System"]["Keywords"].InnerText.Replace("0x", string.Empty), NumberStyles.AllowHexSpecifier);
        }

        internal static DateTime GetEventTw(string xml)
        {
            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            xdoc.LoadXml(xml);
            return GetEventTw(xdoc);
        }

        private static DateTime GetEventTw(XmlDocument document)
        {
            // A SystemTime without a zone is taken as UTC, and one with a zone is converted, so
            // Time is always UTC.
            return DateTime.Parse(
                document["Event"]["System"]["TimeCreated"].Attributes["SystemTime"].InnerText, null,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        internal static bool TryGetEventRecordId(string line, out ulong id)
        {
            id = 0;

            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            xdoc.LoadXml(line);
            // A missing EventRecordID returns false with id 0, but a missing Event or System
            // element still throws.
            XmlElement rid = xdoc["Event"]["System"]["EventRecordID"];

            if (rid == null)
            {
                return false;
            }

            id = ulong.Parse(rid.InnerText);
            return true;
        }

        protected XmlNode GetDataNodeByName(string name)
        {
            foreach (XmlNode node in EventXml["Event"]["EventData"])
            {
                // Matching is ordinal and case-sensitive, and the first match wins. Every
                // EventData child must carry a Name attribute.
                if (StringComparer.Ordinal.Equals(node.Attributes["Name"].Value, name))
                {
                    return node;
                }
            }
            return null;
        }
    }
}
