/*
 * Reads a version 3.2 snapshot XML file and builds a Version2 FscrSession from it. The root
 * element's start-time attribute gives the session time. Each child node names a per-computer
 * snapshot file. The server sessions in that file's directory are loaded once per directory and
 * cached, and the one whose date matches the date parsed from the snapshot file name is kept. The
 * kept sessions go to SessionHelper.CreateFscrSession.
 */
using System;
using System.Collections.Generic;
using FSCRLib.ServerSessions;
using System.IO;
using System.Xml;
using FSCRLib.ServerSessions.Version2;
using System.Globalization;

namespace FSCRLib.Sessions
{
    /// <summary>
    /// Version 3.2 session converter.
    /// </summary>
    class Fscr32SessionConverter
    {
        private IErrorListener il;
        /// <summary>
        /// Cache of server sessions per snapshot directory, compared case-insensitively, so paths
        /// differing only in letter case share one lookup; it lives as long as the converter, so
        /// later calls on the same instance reuse entries loaded earlier.
        /// </summary>
        Dictionary<string, List<ServerSession>> dic = new Dictionary<string, List<ServerSession>>(StringComparer.OrdinalIgnoreCase);
        private bool quiet = true;
        private ServerSessionHelper ssHelper;

        internal Fscr32SessionConverter(bool quiet, IErrorListener il)
        {
            this.quiet = quiet;
            this.il = il;
            this.ssHelper = new ServerSessionHelper(quiet, il);
        }
        public FSCRLib.Sessions.FSCRSessions.Version2.FscrSession ConvertFscr32Session(string fileName)
        {
            DateTime ft = new DateTime();
            string sessionDir;
            List<ServerSession> sessions;
            string cmpSnapFile;
            ServerSession foundSession;
            string fscr32SnapshotExtension = Globals.SnapshotFileExtensionFscr32(EditionType.FullEdition);
            sessions = new List<ServerSession>();
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            // Uses the first element with the root tag name; further elements of that name are
            // ignored.
            XmlNode rootNode = doc.GetElementsByTagName(Globals.SnapshotRootElement)[0];
            // The attribute holds a Windows file time, a count of 100-nanosecond ticks since
            // 1601-01-01 UTC, e.g. 0 gives 1601-01-01 00:00 UTC; invariant culture keeps the parse
            // independent of the current locale.
            DateTime dt = DateTime.FromFileTimeUtc(
                long.Parse(rootNode.Attributes[Globals.SessionStartTimeAttribute].Value, CultureInfo.InvariantCulture)
                );
            ft = dt;
            foreach (XmlNode node in rootNode.ChildNodes)
            {
                cmpSnapFile = node.Attributes[Globals.SessionAbsoluteFilePathAttribute].Value;
                sessionDir = Directory.GetParent(cmpSnapFile).FullName;
                if (!dic.ContainsKey(sessionDir))
                {
                    dic[sessionDir] = new List<ServerSession>(ssHelper.GetServerSessions(sessionDir));
                }
                List<ServerSession> lst = dic[sessionDir];
                DateTime cmpCreationTime = FSSnapFunctions.ParseDateTime((new FileInfo(cmpSnapFile)).Name, fscr32SnapshotExtension);
                foundSession = ServerSessionHelper.SearchSessionByDate(lst, cmpCreationTime);
                // Snapshot entries with no session of matching date are skipped, so the result can
                // hold fewer server sessions than there are child nodes.
                if (foundSession != null)
                {
                    sessions.Add(foundSession);
                }
            }
            FSCRLib.Sessions.FSCRSessions.Version2.FscrSession fscrSession = SessionHelper.CreateFscrSession(sessions, null, null);
            // Start and end are both set to the root start time, so the converted session has no
            // duration.
            fscrSession.StartTime = ft;
            fscrSession.EndTime = ft;
            return fscrSession;
        }

    }
}
