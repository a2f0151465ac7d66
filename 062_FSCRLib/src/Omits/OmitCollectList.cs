/*
 * Holds the omit-collect entries for one managed object and answers whether an event log server
 * and object path should be left out of collection. ReadLines or ReadFile parse the entries from
 * text, reporting and skipping lines that fail. The constructor then copies the entries into a
 * private list. IsMatch tries the entries in list order against the stored managed object name,
 * and GetLines turns the entries back into their text lines.
 */
using System;
using System.Collections.Generic;
using FSCRLib.ServerAnalysis;

namespace FSCRLib.Omits
{
    public class OmitCollectList
    {
        public const string OmitCollectListName = "omitcollectlist.txt";

        private string managedObjectName;
        private List<OmitCollectEntry> list = new List<OmitCollectEntry>();
        private bool doNotFollowDFSLinks;

        /// <summary>
        /// Copies the entries into the object's own list, so later additions or removals in the
        /// passed collection are not seen; the DFS flag is stored as given.
        /// </summary>
        public OmitCollectList(string moName, ICollection<OmitCollectEntry> list, bool doNotFollowDfsLinks)
        {
            this.managedObjectName = moName;
            this.doNotFollowDFSLinks = doNotFollowDfsLinks;
            this.list.AddRange(list);
        }

        public string MoName
        {
            get { return managedObjectName; }
        }

        public bool DoNotFollowDfsLinks
        {
            get { return doNotFollowDFSLinks; }
            set { doNotFollowDFSLinks = value; }
        }

        public bool IsMatch(string eventLogServer, string objectPath)
        {
            // Passes an empty property dictionary, so the entries are matched with no extra
            // properties.
            return IsMatch(eventLogServer, objectPath, new Dictionary<string, string>());
        }

        public bool IsMatch(string eventLogServer, string objectPath,
            IDictionary<string, string> props)
        {
            // Stops at the first entry that matches; an empty list matches nothing and returns
            // false.
            foreach (OmitCollectEntry entry in list)
            {
                if (entry.IsMatch(managedObjectName, eventLogServer, objectPath,
                    props))
                {
                    return true;
                }
            }
            return false;
        }

        public static ICollection<OmitCollectEntry> ReadLines(ICollection<string> lines,
            IExceptionListener errListener)
        {
            List<OmitCollectEntry> res = new List<OmitCollectEntry>();
            foreach (string line in lines)
            {
                try
                {
                    OmitCollectEntry entry = new OmitCollectEntry();
                    entry.Init(line);
                    res.Add(entry);
                }
                catch (Exception e)
                {
                    OmitLineException le = new OmitLineException(line, e);
                    errListener.OnError(le);
                }
            }
            return res;
        }

        public static ICollection<OmitCollectEntry> ReadFile(string omitFileName,
            ServerSessions.IErrorListener errListener)
        {
            ICollection<string> lines = OmitReader.ReadOmitFile(omitFileName);
            ParseExceptionListener exceptionListener = new ParseExceptionListener(omitFileName,
                errListener);
            return ReadLines(lines, exceptionListener);
        }

        public ICollection<string> GetLines()
        {
            List<string> ls = new List<string>();
            foreach (OmitCollectEntry entry in list)
            {
                ls.Add(entry.Line);
            }
            return ls;
        }
    }
}
