/*
 * Holds one session record: the server session files, start and end times that both default to the
 * UTC moment of creation, the related task info and a list of common errors. Sessions sort by
 * start time alone, and the file name is also built from the start time plus the session file
 * extension. The converter interface reports no source types and rejects every conversion with
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using SCMLib.ConfigVersion;
using SCMLib.ConfServer;
using SCMLib.ServerSessions;
using SCMLib.TaskInfo.Version3;

namespace SCMLib.NMC.NmcSessions.Version2
{
    [Serializable]
    public class NmcSession : IComparable<NmcSession>, IConverter
    {
        public NmcSession()
        {
        }

        private CTaskInfo taskInfo;

        /// <summary>
        /// Exposed through a getter only, so callers add to this collection rather than replace it.
        /// </summary>
        private Collection<ServerSessionFile> serverSessionFiles = new Collection<ServerSessionFile>();
        private DateTime startTime = DateTime.UtcNow;
        private DateTime endTime = DateTime.UtcNow;
        private List<Error> commonErrors = new List<Error>(); 

        public Collection<ServerSessionFile> ServerSessionFiles { get { return serverSessionFiles; } }
        public DateTime StartTime { get { return startTime; } set { startTime = value; } }
        public DateTime EndTime { get { return endTime; } set { endTime = value; } }
        /// <summary>
        /// Computed on each read, so any change to StartTime changes the file name too.
        /// </summary>
        public string FileName { get { return SCSnapFunctions.GetSnapshotFileNameWoExt(startTime) + Globals.SessionFileExtension; } }
        
        public int CompareTo(NmcSession other)
        {
            // Two sessions with the same start time compare as equal, whatever their other
            // contents.
            return this.startTime.CompareTo(other.startTime);
        }

        public CTaskInfo TaskInfo { get { return taskInfo; } set { taskInfo = value; } }

        public List<Error> CommonErrors { get { return commonErrors; } set { commonErrors = value; } }

        public ICollection<Type> CanConvertFrom()
        {
            return new List<Type>();
        }

        public object ConvertFrom(object config)
        {
            throw new NotSupportedException();
        }
    }
}
