/*
 * Base for parsers that turn one snapshot line into property values. It holds a domain fixed at
 * construction and a session date that callers may replace before parsing.
 */
using System;
using System.Collections.Generic;

namespace sessioninterfaces.SRSConfigurationReporting
{
    public abstract class SnapshotParser
    {
        protected DateTime sessionDt;
        protected string domainName;

        public abstract List<IConfRepPropertyValue> GetParsedObjectList(string s);

        public SnapshotParser(string domain, DateTime session)
        {
            domainName = domain;
            sessionDt = session;
        }

        public string Domain { get { return domainName; } }

        public DateTime SessionDate
        {
            get { return sessionDt; }
            set { sessionDt = value; }
        }
    }
}
