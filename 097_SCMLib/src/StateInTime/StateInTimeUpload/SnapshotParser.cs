/*
 * Abstract base for parsers that turn a snapshot string into a list of IConfRepPropertyValue for
 * one domain and session time. Subclasses implement GetParsedObjectList and read domainName and
 * sessionDt. The domain is fixed at construction, while SessionDate can be changed later.
 */
using System;
using System.Collections.Generic;

namespace SCMLib.StateInTime.StateInTimeUpload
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

        public string Domain
        {
            get { return domainName; }
        }
        public DateTime SessionDate
        {
            get
            {
                return sessionDt;
            }
            set
            {
                sessionDt = value;
            }
        }
    }
}
