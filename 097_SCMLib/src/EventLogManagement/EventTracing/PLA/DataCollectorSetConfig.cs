/*
 * Holds a data collector set's XML in a DOM together with the qualified name it was saved under.
 * Its properties read single values from children of the root element. It also splits out the
 * trace collector sections as separate configs.
 */
using System.Xml;
using SCMLib.EventLogManagement.EventTracing.PLA.Interop;

namespace SCMLib.EventLogManagement.EventTracing.PLA
{
    internal class DataCollectorSetConfig
    {
        private XmlDocument _doc;
        private string _name;

        public DataCollectorSetConfig(string xml, string name)
        {
            _name = name;
            _doc = new XmlDocument();
            // With no resolver, the parser fetches no external DTDs or entities while loading.
            _doc.XmlResolver = null;
            // LoadXml throws on malformed XML, so a bad string fails in the constructor.
            _doc.LoadXml(xml);
        }

        public string RawXml
        {
            get { return _doc.OuterXml; }
        }

        public string QualifiedName
        {
            get { return _name; }
        }

        public string Name
        {
            // Each lookup takes a named child of the root element; if either element is missing,
            // the indexer returns null and this line throws.
            get { return _doc[af.xh(-1183040008)][af.xh(-1183010206)].InnerText; }
        }

        public string RootPath
        {
            get { return _doc[af.xh(-1183040008)][af.xh(-1183040125)].InnerText; }
        }

        public string OutputLocation
        {
            get { return _doc[af.xh(-1183040008)][af.xh(-1183040110)].InnerText; }
        }

        public DataCollectorSetStatus Status
        {
            get
            {
                // int.Parse throws on non-numeric text; any number is cast to the enum even when
                // no member has that value.
                int stNum = int.Parse(_doc[af.xh(-1183040008)][af.xh(-1183002456)].InnerText);
                return (DataCollectorSetStatus)stNum;
            }
        }

        public System.Collections.Generic.ICollection<TraceDataCollectorConfig> TraceDataCollectorCollection
        {
            get //loaded TraceDataCollectorCollection (<DataCollector><TraceDataCollector>...)
            {
                System.Collections.Generic.List<TraceDataCollectorConfig> list = new System.Collections.Generic.List<TraceDataCollectorConfig>();
                // Builds a new list on every read, one config per node the XPath query selects,
                // each made from that node's own XML.
                XmlNodeList xmlNodes = _doc.SelectNodes(af.xh(-1183040089));
                if (xmlNodes != null)
                {
                    foreach (XmlNode node in xmlNodes)
                    {
                        list.Add(new TraceDataCollectorConfig(node.OuterXml));
                    }
                }
                return list;
            }
        }
    }
}
