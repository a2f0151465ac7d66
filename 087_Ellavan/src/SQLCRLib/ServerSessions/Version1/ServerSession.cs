/*
 * Holds one server session's settings and the names of its files, and upgrades sessions from the
 * Version0 schema. A ServerSession records edition, server name, start and end times, trace
 * settings, DML audit settings and per-session file names. Its XML file name derives from
 * StartTime, so StartTime must be final before FileName or Remove is used. Sessions sort by start
 * time. ConvertFrom copies each Version0 field into a new instance, with TraceInfo's implicit
 * operator converting the trace settings.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using Ellavan.SQLA.Library;
using Ellavan.SQLA.Library.ConfigVersion;


namespace SQLCRLib.ServerSessions.Version1
{
	[Serializable]	
	public class ServerSession : IComparable<ServerSession>, IConverter
	{
		
		EditionType m_edition;

		string m_serverName;
		/// <summary>
		/// These four file-name fields start empty and their setters turn null into empty.
		/// </summary>
		string m_snapshot = string.Empty;
		string m_history = string.Empty;
		string m_traceLog = string.Empty;
        string m_errorFile = string.Empty;
		/// <summary>
		/// Set to the UTC time at construction; FileName and sort order both derive from it.
		/// </summary>
		DateTime m_startTime = DateTime.UtcNow;
		/// <summary>
		/// Stays DateTime.MaxValue until an end time is assigned.
		/// </summary>
		DateTime m_endTime = DateTime.MaxValue;

        TraceInfo m_serverTrace = new TraceInfo();

        /// <summary>
        /// New sessions default to MSSQL2005 unless set.
        /// </summary>
        ServerType m_serverType = ServerType.MSSQL2005;


        /// <summary>
        /// Created eagerly so a new session's getters return usable objects; the setters store
        /// whatever is assigned, null included.
        /// </summary>
        List<NewTypesToFirstOmit> m_newTypesToFirstOmit = new List<NewTypesToFirstOmit>();

        DMLAuditInfo m_DMLAuditInfo = new DMLAuditInfo();

		public ServerSession()
		{
		}

        public EditionType Edition
		{
			get
			{
				return m_edition;
			}

			set
			{
				m_edition = value;
			}
		}

		/// <summary>
		/// No null guard here, unlike the file-name properties.
		/// </summary>
		public string ServerName
		{
			get
			{
				return m_serverName;
			}

			set
			{
				m_serverName = value;
			}
		}

		public string Snapshot
		{
			get
			{
				return m_snapshot;
			}

			set
			{
				m_snapshot = value ?? string.Empty;
			}
		}

		public string History
		{
			get
			{
				return m_history;
			}

			set
			{
				m_history = value ?? string.Empty;
			}
		}

		public string TraceLog
		{
			get
			{
				return m_traceLog;
			}

			set
			{
				m_traceLog = value ?? string.Empty;
			}
        }
		
		public string ErrorFile
        {

            get
            {
                return m_errorFile;
            }

            set
            {
                m_errorFile = value ?? string.Empty;
            }
        }

		public DateTime StartTime
		{
			get
			{
				return m_startTime;
			}

			set
			{
				m_startTime = value;
			}
		}

		public DateTime EndTime
		{
			get
			{
				return m_endTime;
			}

			set
			{
				m_endTime = value;
			}
		}

		/// <summary>
		/// Read-only and recomputed on each call from StartTime, so changing StartTime changes
		/// which XML file Remove deletes.
		/// </summary>
		public string FileName
		{
			get
			{
				return SqlSnapshotFunction.GetSnapshotFileNameWoExt(m_startTime) + ".xml";
			}
		}

        public TraceInfo ServerTrace
        {
            get
            {
                return m_serverTrace;
            }

            set
            {
                m_serverTrace = value;
            }
        }

        public ServerType ServerType
        {
            get
            {
                return m_serverType;
            }

            set
            {
                m_serverType = value;
            }
        }

        public List<NewTypesToFirstOmit> NewTypesToFirstOmit
        {
            get
            {
                return m_newTypesToFirstOmit;
            }

            set
            {
                m_newTypesToFirstOmit = value;
            }
        }

        public DMLAuditInfo DMLAuditInfo {
            get {
                return m_DMLAuditInfo;
            }

            set {
                m_DMLAuditInfo = value;
            }
        }

        /// <summary>
        /// Orders ascending by StartTime, so sorting a list puts the earliest session first; other
        /// must not be null, as its field is read directly.
        /// </summary>
        public int CompareTo(ServerSession other)
        {
            return m_startTime.CompareTo(other.m_startTime);
        }

        /// <summary>
        /// Deletes each of the session's files under sessionDir: snapshot, history, trace log,
        /// error file, the two DML audit files, and last the session XML named by FileName.
        /// </summary>
        public void Remove(string sessionDir)
        {
            SqlSnapshotFunction.DeleteFile(Path.Combine(sessionDir, Snapshot));
            SqlSnapshotFunction.DeleteFile(Path.Combine(sessionDir, History));
            SqlSnapshotFunction.DeleteFile(Path.Combine(sessionDir, TraceLog));
            SqlSnapshotFunction.DeleteFile(Path.Combine(sessionDir, ErrorFile));
            SqlSnapshotFunction.DeleteFile(Path.Combine(sessionDir, this.DMLAuditInfo.AuditFileName));
            SqlSnapshotFunction.DeleteFile(Path.Combine(sessionDir, this.DMLAuditInfo.TriggersFileName));
            SqlSnapshotFunction.DeleteFile(Path.Combine(sessionDir, FileName));
        }

        /// <summary>
        /// Lists only Version0.ServerSession, the one type ConvertFrom accepts.
        /// </summary>
        public List<Type> CanConvertFrom() {
            return new List<Type>(new Type[] { typeof(SQLCRLib.ServerSessions.Version0.ServerSession) });
        }

        public object ConvertFrom(object config) {
            // Any other input, null included, fails this test and returns null.
            if (config is SQLCRLib.ServerSessions.Version0.ServerSession) {
                SQLCRLib.ServerSessions.Version0.ServerSession oldServerSession = (SQLCRLib.ServerSessions.Version0.ServerSession)config;

                ServerSession newServerSession = new ServerSession();

                newServerSession.DMLAuditInfo = (DMLAuditInfo)oldServerSession.DMLAuditInfo;

                newServerSession.Edition = oldServerSession.Edition;

                newServerSession.EndTime = oldServerSession.EndTime;

                newServerSession.ErrorFile = oldServerSession.ErrorFile;

                newServerSession.History = oldServerSession.History;

                // Each old entry is converted and appended to the new instance's own list, created
                // at construction.
                foreach (SQLCRLib.ServerSessions.Version0.NewTypesToFirstOmit oldOmitElement in oldServerSession.NewTypesToFirstOmit) {
                    NewTypesToFirstOmit newOmitElement = (NewTypesToFirstOmit)oldOmitElement;
                    newServerSession.NewTypesToFirstOmit.Add(newOmitElement);
                }

                newServerSession.ServerName = oldServerSession.ServerName;

                // Uses the implicit operator defined in TraceInfo below.
                newServerSession.ServerTrace = (TraceInfo)oldServerSession.ServerTrace;

                newServerSession.ServerType = oldServerSession.ServerType;

                newServerSession.Snapshot = oldServerSession.Snapshot;

                // Overwrites the construction-time UtcNow, so the upgraded session keeps its
                // original start time and therefore its original file name.
                newServerSession.StartTime = oldServerSession.StartTime;

                newServerSession.TraceLog = oldServerSession.TraceLog;

                return newServerSession;
            }

            return null;
        }

    }

    [Serializable]
    public class TraceInfo
    {
        #region members
        int m_lcid;

        bool m_isTraceRemoved;

        string m_pathToLog = string.Empty;

        /// <summary>
        /// Defaults to 2 for new instances; the implicit conversion overwrites it with the old
        /// value.
        /// </summary>
        int m_version = 2;
        #endregion

        #region constructors
        public TraceInfo()
        {
        }
        #endregion

        #region properties
        /// <summary>
        /// No null guard, unlike ServerSession's file-name properties.
        /// </summary>
        public string PathToLog
        {
            get
            {
                return m_pathToLog;
            }
            set
            {
                m_pathToLog = value;
            }
        }
        public int Lcid
        {
            get
            {
                return m_lcid;
            }
            set
            {
                m_lcid = value;
            }
        }
        public bool IsTraceRemoved
        {
            get
            {
                return m_isTraceRemoved;
            }
            set
            {
                m_isTraceRemoved = value;
            }
        }
        public int Version
        {
            get
            {
                return m_version;
            }
            set
            {
                m_version = value;
            }
        }
        #endregion properties

        /// <summary>
        /// Lets a Version0.TraceInfo be used where this type is expected, copying its four values
        /// into a new instance; oldInfo must not be null, as its members are read directly.
        /// </summary>
        public static implicit operator TraceInfo(SQLCRLib.ServerSessions.Version0.TraceInfo oldInfo) {
            TraceInfo newInfo = new TraceInfo();

            newInfo.IsTraceRemoved = oldInfo.IsTraceRemoved;

            newInfo.Lcid = oldInfo.Lcid;

            newInfo.PathToLog = oldInfo.PathToLog;

            newInfo.Version = oldInfo.Version;

            return newInfo;
        }
    }

    [Serializable]
    public enum DMLAuditMaximumRows {
        Row10,
        Row100,
        Row1000,
        RowAll
    }

    [Serializable]
    public enum DMLRuleType {
        Include,
        Exclude
    }

    /// <summary>
    /// HTML is 0 and CSV is 1.
    /// </summary>
    public enum ReportResultType {
        HTML,
        CSV
    }
}
