/*
 * Keeps one EventReader per node, built from that node's event log files, together with the time
 * filter to apply, and serves both through ILogProvider. AddLogs joins each file name to the
 * session directory and splits the files by type into an XML (OATXT) list and an adevt list. It
 * rejects a mix of the two and hands the list to one of two builders. Each builder stores the
 * filter, traces each file's length, looks up the server type by the node's server name and adds
 * the reader under the node. GetInput later wraps that reader in the stored filter.
 */
using System;
using System.Collections.Generic;
using System.IO;

using FSCRLib.EventLogManagement;
using FSCRLib.Impl;
using FSCRLib.ServerAnalysis;
using FSCRLib.ServerSessions;
using FSCRLib.Streams.Notify;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Filters;

using FSCRLib.EventAnalysis.Filters;

namespace FSCRLib.EventAnalysis
{
    public class LogProvider2 : ILogProvider
    {
        private INodeServerTypeProvider m_NodeServerTypeProvider;
        private IServerErrorListener    m_Listener;

        /// <summary>
        /// Reader per node, filled by the builders. NodeComparer1 decides which BaseNode objects
        /// count as the same key, and this key set is what Nodes returns.
        /// </summary>
        private Dictionary<BaseNode, EventReader>          m_LogDict   = new Dictionary<BaseNode, EventReader>(new NodeComparer1());
        /// <summary>
        /// Time filter per node, kept apart from the reader and only applied when GetInput builds
        /// the input provider.
        /// </summary>
        private Dictionary<BaseNode, EventTimeFilter> m_FilterDict = new Dictionary<BaseNode, EventTimeFilter>(new NodeComparer1());

        public LogProvider2(INodeServerTypeProvider instp, IServerErrorListener iel)
        {
            m_NodeServerTypeProvider = instp;
            m_Listener = iel;
        }

        private void InternalAddAdevtLogs(ICollection<string> adevtList, EventTimeFilter etf, BaseNode logNode)
        {
            string file ;
            long   prevSize = 0;

            m_FilterDict[logNode] = etf;

            foreach (string f in adevtList)
            {
                file = f;
                try
                {
                    // The length is only used for the trace. A missing or unreadable file is
                    // traced with its exception and still passed to the reader.
                    long currSize = new FileInfo(file).Length;
                    prevSize = currSize;
                    Tracer.TraceFormatInfo(v.mv( 912362840), new object[] { file, prevSize });
                }
                catch (Exception x)
                {
                    Tracer.TraceFormatInfo(v.mv( 912362851), new object[] { file, x });
                }
            }

            // Only the adevt reader is given the error listener; the XML reader below is built
            // from the file list alone.
            var    adevtReader     = new AdevtReader(adevtList, m_Listener);
            // The server type string is looked up by the node's server name and passed to the
            // EventReader together with that name.
            string serverVersion   = m_NodeServerTypeProvider.GetServerType(logNode.ServerData.ServerName);
            var    eventReaderCore = new EventReader(adevtReader, serverVersion, logNode.ServerData.ServerName);

            // Dictionary.Add throws ArgumentException when the node already has a reader, so each
            // node can be added only once.
            m_LogDict.Add(logNode, eventReaderCore);
        }
        /// <summary>
        /// Appends other events to log reader.
        /// </summary>
        /// <param name="etwEventsList">A list of ETW Event locations.</param>
        /// <param name="etf">Filter for events of other types.</param>
        private void InternalAddXmlLogs(ICollection<string> etwEventsList, EventTimeFilter etf, BaseNode logNode)
        {
            string file;
            long   prevSize = 0;

            m_FilterDict[logNode] = etf;

            foreach (string f in etwEventsList)
            {
                file = f;
                try
                {
                    long currSize = new FileInfo(file).Length;
                    prevSize = currSize;
                    Tracer.TraceFormatInfo(v.mv( 912362840), new object[] { file, prevSize });
                }
                catch (Exception x)
                {
                    Tracer.TraceFormatInfo(v.mv( 912362851), new object[] { file, x });
                }
            }

            var etwZipXmlReader = new EtwZipXmlReader(etwEventsList);
            string serverVersion = m_NodeServerTypeProvider.GetServerType(logNode.ServerData.ServerName);
            // Unlike the adevt path, this reader is given WinLog.NetAppCMode, which GetLogType
            // then reports for the node.
            var eventReaderCore = new EventReader(etwZipXmlReader, serverVersion, logNode.ServerData.ServerName,WinLog.NetAppCMode);

            m_LogDict.Add(logNode, eventReaderCore);
        }

        #region ILogProvider Members

        public void AddLogs(ICollection<EventLogFile> elfList, string sessionDir, EventTimeFilter etf, BaseNode logNode)
        {
            ICollection<string> adevtList = new List<string>();
            ICollection<string> etwList   = new List<string>();
            foreach (EventLogFile elf in elfList)
            {
                // OATXT files go to the XML list and every other file type goes to the adevt list.
                string eventFile = Funcs.Combine(sessionDir, elf.FileName);
                if (elf.FileType == EventLogFileType.OATXT)
                    etwList.Add(eventFile);
                else
                    adevtList.Add(eventFile);
            }
            // The product is non-zero only when both lists have entries. For example, 2 adevt
            // files and 1 OATXT file give 2 and throw. An empty elfList gives 0 and falls through
            // to the adevt builder with no files.
            if (adevtList.Count*etwList.Count != 0)
                throw new InvalidOperationException();
            if (etwList.Count > 0)
                InternalAddXmlLogs(etwList, etf, logNode);
            else
                InternalAddAdevtLogs(adevtList, etf, logNode);
        }
        /// <summary>
        /// Sequence of nodes event is associated with.
        /// </summary>
        public ICollection<BaseNode> Nodes
        {
            // Returns a copy of the keys, so a caller changing the list does not change the
            // provider.
            get { return new List<BaseNode>(m_LogDict.Keys);  }
        }
        /// <summary>
        /// Returns type of log  as a string enumeration value.
        /// </summary>        
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Thrown if <paramref name="node"/> is not on provider <see cref="Nodes">Nodes sequence</see>.
        /// </exception>
        public WinLog GetLogType(BaseNode node)
        {
            // Checked first so that an unknown node gives ArgumentOutOfRangeException rather than
            // the dictionary's KeyNotFoundException.
            if (!m_LogDict.ContainsKey(node))
                throw new ArgumentOutOfRangeException(v.mv( 912362800));
            
            return m_LogDict[node].WinLog;
        }
        /// <summary>
        /// Returns event reader for a node.
        /// </summary>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Thrown if <paramref name="node"/> is not on provider <see cref="Nodes">Nodes sequence</see>.
        /// </exception>
        public IInputProvider<IEvent> GetInput(BaseNode node)
        {
            if (!m_LogDict.ContainsKey(node))
                throw new ArgumentOutOfRangeException(v.mv( 912362789));

            EventTimeFilter eventTimeFilter;
            // Both builders store a filter for every node they add. A node without one gets an
            // unbounded MinValue to MaxValue range.
            if (!m_FilterDict.TryGetValue(node,out eventTimeFilter) )
                eventTimeFilter = new EventTimeFilter(DateTime.MinValue,DateTime.MaxValue);
            // The filter builds the input provider around the node's reader, so callers never read
            // the reader directly.
            return eventTimeFilter.CreateInputProvider(m_LogDict[node]);
        }
        #endregion
    }
}
