/*
 * Sends errors to a system health event log and keeps a per-severity count of the ones written.
 * HealthLogEvent instances are written as raw events with their own id, entry type and insertion
 * strings. Other errors are written with the managed object name and, on the targeted path, the
 * start time. Write failures are traced and swallowed, so callers never see them and the counts
 * skip them. ComputeFinishStatus turns the counts into the overall finish status.
 */
using System;
using System.Collections.Generic;
using FSCRLib.ServerAgents;
using FSCRLib.SCOM;
using FSCRLib.ServerSessions;
using FSCRLib.Streams.Util;

namespace FSCRLib.ServerSessions
{
    /// <summary>
    /// Performs write errors to System Management Server</summary>
    public class ErrorToScom : IErrorListener
    {
		private readonly Dictionary<SeverityLevel, int> errorsCountDictionary = new Dictionary<SeverityLevel, int>();
		private SystemHealthEventLog systemHealthEventLog = new SystemHealthEventLog();
		private string mObjectName;
		private DateTime startTime;
		private bool checkFlag;


	    /// <summary>
		/// Initialization
		/// </summary>
		/// <param name="managedObjectName">Name of Monitored Object</param>
	    public ErrorToScom(string managedObjectName, DateTime startTime)
		{
			this.mObjectName = managedObjectName;
			this.startTime = startTime;
			// Every severity starts at zero, so GetErrorsCount and the increments below never hit
			// a missing key.
			foreach (SeverityLevel level in Enum.GetValues(typeof(SeverityLevel)))
			{
				this.errorsCountDictionary[level] = 0;
			}
		}

		internal ErrorToScom(IEllaVanEventLog eventLog, string managedObjectName, DateTime startTime)
			: this(managedObjectName, startTime)
		{
			this.systemHealthEventLog = new SystemHealthEventLog(eventLog);
		}

	    public int GetErrorsCount(SeverityLevel sl)
		{
			return this.errorsCountDictionary[sl];
		}

	    public HealthEventType ComputeFinishStatus()
		{
			// Error outranks Warning. For example, one error and five warnings give FinishError,
			// and all zero counts give Finish.
			if (this.errorsCountDictionary[SeverityLevel.Error] > 0)
				return HealthEventType.FinishError;
			else if (this.errorsCountDictionary[SeverityLevel.Warning] > 0)
				return HealthEventType.FinishWarning;
			
			return HealthEventType.Finish;
		}

	    private void CheckSource()
		{
			// The source check runs once per instance. The flag is set only after CheckSource
			// returns, so a check that throws is retried on the next write.
			if (this.checkFlag == true) return;
			this.systemHealthEventLog.CheckSource();
			this.checkFlag = true;
		}

		public void Add(Error err)
		{
			this.WriteError(err);
		}

		internal void WriteError(IEnumerable<Error> errors)
		{
			foreach (Error error in errors)
			{
				this.WriteError(error);
			}
		}

		internal void WriteErrorWoTarget(IEnumerable<Error> errors)
		{
			foreach (Error error in errors)
			{
				this.WriteErrorWoTarget(error);
			}
		}

		private void WriteError(Error error)
		{
			try
			{
				this.CheckSource();
				// Events that carry their own id and insertion strings bypass the generic error
				// formatting.
				HealthLogEvent log = error as HealthLogEvent;
				if (log != null)
				{
					this.systemHealthEventLog.WriteEvent(log.EventId, log.EntryType, log.InsertionStrings);
				}
				else
				{
					this.systemHealthEventLog.WriteError(this.mObjectName, error, this.startTime);
				}
				
				// The count is raised only after the write succeeds. An exception skips it, so
				// failed writes are not counted. Only the increment is locked, not the write.
				lock (this.errorsCountDictionary)
					this.errorsCountDictionary[error.Severity]++;

			}
			catch (Exception ex)
			{
				Tracer.TraceFormatInfo("System error writing event to eventlog:{0}", ex);
			}
		}

		private void WriteErrorWoTarget(Error error)
		{
			try
			{
				this.CheckSource();
				this.systemHealthEventLog.WriteErrorWoTarget(this.mObjectName, error);
				lock (this.errorsCountDictionary)
				{
					this.errorsCountDictionary[error.Severity]++;
				}
			}
			catch (Exception ex)
			{
				Tracer.TraceFormatInfo("System error writing event to eventlog:{0}", ex);
			}
		}

		internal IOutputConveyer<Error> GetOutputForErrorWoTarget()
		{
			return new LocalConveyer(this);
		}

		/// <summary>
		/// Adapts the untargeted write path to the conveyer interface. Flush is empty because each
		/// Write goes straight to the log.
		/// </summary>
		private sealed class LocalConveyer : IOutputConveyer<Error>
		{
			readonly private ErrorToScom _parent;

			public LocalConveyer(ErrorToScom parent)
			{
				_parent = parent;
			}

			#region IOutputConveyer<Error> Members

			public void Write(Error data)
			{
				_parent.WriteErrorWoTarget(data);
			}

			public void Flush()
			{
				
			}

			#endregion
		}
    }
}
