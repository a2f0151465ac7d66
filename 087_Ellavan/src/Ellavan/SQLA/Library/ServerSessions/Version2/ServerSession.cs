/*
 * Records one audit session on a SQL server. It holds the start and end times, the names of the
 * snapshot, history, trace, error, DML-audit and event-trace files kept in a session directory,
 * and related trace and type data. Sessions are ordered by start time through CompareTo. Remove
 * deletes the session's files from a given directory under a per-instance lock. ConvertFrom builds
 * this version from a Version1 session object through IConverter.
 */
using System;
using System.Collections.Generic;
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Library.ConfigVersion;
using System.IO;

namespace Ellavan.SQLA.Library.ServerSessions.Version2
{
	[Serializable]
	public class ServerSession : IComparable<ServerSession>, IConverter
	{
		#region Class instance variables
		private string m_serverName;
		private readonly object deleteSessionLatch = new object();
		private string m_snapshot = string.Empty;
		private string m_history = string.Empty;
		private string m_traceLog = string.Empty;
		private string m_errorFile = string.Empty;
		/// <summary>
		/// Start time defaults to the moment of construction in UTC. It also drives the derived
		/// FileName and the fallback history name in Remove. End time defaults to
		/// DateTime.MaxValue.
		/// </summary>
		private DateTime m_startTime = System.DateTime.UtcNow;
		private DateTime m_endTime = DateTime.MaxValue;
		private TraceInfo m_serverTrace = new TraceInfo();
		private ServerType m_serverType = ServerType.MSSQL2005;
		private List<NewTypesToFirstOmit> m_newTypesToFirstOmit = new List<NewTypesToFirstOmit>();
		private DMLAuditInfo m_DMLAuditInfo = new DMLAuditInfo();
		private string m_eventTraceFile = string.Empty;
		#endregion
		#region Construction
		public ServerSession()
		{

		}
		#endregion

		#region Public interface
		public string ServerName
		{
			get { return m_serverName; }
			set { m_serverName = value; }
		}

		public string Snapshot
		{
			get { return m_snapshot; }
			// The four file-name setters turn null into an empty string, so these names are never
			// null; EventTracesFile has no such guard.
			set { m_snapshot = value == null ? string.Empty : value; }
		}

		public string History
		{
			get { return m_history; }
			set { m_history = value == null ? string.Empty : value; }
		}

		public string TraceLog
		{
			get { return m_traceLog; }
			set { m_traceLog = value == null ? string.Empty : value; }
		}

		public string ErrorFile
		{
			get { return m_errorFile; }
			set { m_errorFile = value == null ? string.Empty : value; }
		}

		public DateTime StartTime
		{
			get { return m_startTime; }
			set { m_startTime = value; }
		}

		public DateTime EndTime
		{
			get { return m_endTime; }
			set { m_endTime = value; }
		}

		public string FileName
		{
			// Not stored: it is derived from the start time on each read, so changing StartTime
			// changes which snapshot file Remove deletes.
			get { return SqlSnapshotFunction.GetSnapshotFileNameWoExt(m_startTime) + ServerConfiguration.SnapshotFileExtension; }
		}

		public TraceInfo ServerTrace
		{
			get { return m_serverTrace; }
			set { m_serverTrace = value; }
		}

		public ServerType ServerType
		{
			get { return m_serverType; }
			set { m_serverType = value; }
		}

		public List<NewTypesToFirstOmit> NewTypesToFirstOmit
		{
			get { return m_newTypesToFirstOmit; }
			set { m_newTypesToFirstOmit = value; }
		}

		public DMLAuditInfo DMLAuditInfo
		{
			get { return m_DMLAuditInfo; }
			set { m_DMLAuditInfo = value; }
		}

		public string EventTracesFile
		{
			get { return m_eventTraceFile; }
			set { m_eventTraceFile = value; }
		}
		#endregion
		#region IComparable

		/// <summary>
		/// Earlier start times sort first, and equal start times compare as 0.
		/// </summary>
		public int CompareTo(ServerSession other)
		{
			return m_startTime.CompareTo(other.m_startTime);
		}

		#endregion
		#region Public Interface

		public void Remove(string sessionDir)
		{
			// The lock serialises Remove calls only on the same instance; two separate objects
			// describing the same session do not block each other.
			lock (deleteSessionLatch)
			{
				//delete snapshot master file
				SqlSnapshotFunction.DeleteFile(System.IO.Path.Combine(sessionDir, Snapshot));
				//delete File/By Table...
				if (string.IsNullOrEmpty(m_history))
					m_history = SqlSnapshotFunction.DateUnification(m_startTime) + ServerConfiguration.HistoryFileType;
				// When no history name was set, one is derived from the start time and stored in
				// the field, so the History property returns that name from then on.
				SqlSnapshotFunction.DeleteFile(System.IO.Path.Combine(sessionDir, History));
				//delete Trace
				SqlSnapshotFunction.DeleteFile(System.IO.Path.Combine(sessionDir, TraceLog));
				//delete Error Info
				SqlSnapshotFunction.DeleteFile(System.IO.Path.Combine(sessionDir, ErrorFile));
				//delete DML audit
				SqlSnapshotFunction.DeleteFile(System.IO.Path.Combine(sessionDir, DMLAuditInfo.AuditFileName));
				// Trigger and snapshot files are deleted through FileHelper.Delete, while the rest
				// use SqlSnapshotFunction.DeleteFile; the trigger file name has its extension
				// appended here.
				FileHelper.Delete(Path.Combine(sessionDir, DMLAuditInfo.TriggersFileName + ServerConfiguration.TriggerFileExtension));
				//delete snapshot
				FileHelper.Delete(Path.Combine(sessionDir, FileName));
				//delete Event traces
				SqlSnapshotFunction.DeleteFile(System.IO.Path.Combine(sessionDir, EventTracesFile));
			}
		}
		#endregion
		#region IConverter Members

		public List<Type> CanConvertFrom()
		{
			return new List<Type> { typeof(SQLCRLib.ServerSessions.Version1.ServerSession) };
		}

		public object ConvertFrom(object config)
		{
			// Any other type, including null, yields null rather than an exception.
			if (!(config is SQLCRLib.ServerSessions.Version1.ServerSession))
				return null;

			SQLCRLib.ServerSessions.Version1.ServerSession ver1 = (SQLCRLib.ServerSessions.Version1.ServerSession)config;
			ServerSession cfg = new ServerSession();
			// Nested objects are rebuilt as new instances, so the result shares no DMLAuditInfo,
			// TraceInfo or NewTypesToFirstOmit entries with the source; string values are assigned
			// directly.
			cfg.DMLAuditInfo = new DMLAuditInfo
			{
				AuditFileName = ver1.DMLAuditInfo.AuditFileName,
				IsAuditRemoved = ver1.DMLAuditInfo.IsAuditRemoved,
				TriggersFileName = ver1.DMLAuditInfo.TriggersFileName
			};
			cfg.EndTime = ver1.EndTime;
			cfg.ErrorFile = ver1.ErrorFile;
			cfg.History = ver1.History;
			foreach (var newType in ver1.NewTypesToFirstOmit)
				cfg.NewTypesToFirstOmit.Add(new NewTypesToFirstOmit { Property = newType.Property, Type = newType.Type });
			cfg.ServerName = ver1.ServerName;
			cfg.ServerTrace = new TraceInfo
			{
				IsTraceRemoved = ver1.ServerTrace.IsTraceRemoved,
				Lcid = ver1.ServerTrace.Lcid,
				PathToLog = ver1.ServerTrace.PathToLog,
				Version = ver1.ServerTrace.Version
			};
			cfg.ServerType = ver1.ServerType;
			cfg.Snapshot = ver1.Snapshot;
			cfg.StartTime = ver1.StartTime;
			cfg.TraceLog = ver1.TraceLog;
			return cfg;
		}

		#endregion
	}
}
