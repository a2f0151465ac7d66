using System;
using System.Xml.Serialization;

namespace Ellavan.ADA.Common.Exchange2010
{
    /// <summary>
    /// The results of an Exchange admin-audit-log search: one event record for each audited cmdlet run.
    /// </summary>
    [Serializable]
    [XmlRoot("SearchResults")]
    public class AALResult
    {
        [XmlElement("Event")]
        public _Event[] Events;

        /// <summary>
        /// One admin-audit-log entry: who ran which cmdlet on which object, when and with what outcome,
        /// and the parameters it was given.
        /// </summary>
        [Serializable]
        [XmlType(AnonymousType = true)]
        [XmlRoot("Event")]
        public class _Event
        {
            [XmlAttribute]
            public string Caller;

            [XmlAttribute]
            public string Cmdlet;

            [XmlAttribute]
            public string ObjectModified;

            [XmlAttribute]
            public string RunDate;

            [XmlAttribute]
            public string Succeeded;

            [XmlAttribute]
            public string Error;

            [XmlAttribute]
            public string OriginatingServer;

            [XmlArrayItem("Parameter", IsNullable = false)]
            public _Parameter[] CmdletParameters;
        }

        [Serializable]
        [XmlType(AnonymousType = true)]
        public class _Parameter
        {
            [XmlAttribute]
            public string Name;

            [XmlAttribute]
            public string Value;
        }
    }
}
