/*
 * Front end over one session database file, holding a lazily opened LogonSessionRepository that
 * processing contexts, retention and queries all share. Retention either deletes matching rows in
 * place inside a transaction, or copies the selected sessions into a new file beside the original
 * and swaps it in with File.Replace. After a copy the cached repository is dropped, so the next
 * call reopens the path now holding the new file.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LogonSessionManagement.Common;
using LogonSessionManagement.Events;
using LogonSessionManagement.Retention;
using LogonSessionManagement.Interfaces;
using LogonSessionManagement.Interfaces.LogonSession;

namespace LogonSessionManagement
{
	public class LogonSessionStorage : DisposableObject
	{
		private string _DatabasePath;
		private LogonSessionRepository _newDbConnector;
		private readonly IEventTypeResolver<EventLogRecord> _eventLogHandler;

		/// <summary>
		/// Creates the repository on first use and returns that same instance until it is cleared.
		/// </summary>
		private LogonSessionRepository GetNewDbConnector()
		{
			if (this._newDbConnector == null)
			{
				this._newDbConnector = new LogonSessionRepository(this._DatabasePath);
			}
			return this._newDbConnector;
		}

		/// <summary>
		/// Disposes any current repository before storing the new value; passing null only clears
		/// the cache.
		/// </summary>
		private void SetNewDbConnector(LogonSessionRepository value)
		{
			if (this._newDbConnector != null)
			{
				this._newDbConnector.Dispose();
			}
			
			this._newDbConnector = value;
		}

		public LogonSessionStorage(string dbFilePath)
			: base()
		{
			this._DatabasePath = dbFilePath;
			this._eventLogHandler = new EventClassifier();
		}

		public ILogonProcessingSession OpenProcessingContext(string agentName)
		{
			LogonEventFactory agent = new LogonEventFactory(agentName);
			// The writer uses the shared repository connection, so the repository
			// must stay open while the processing context is used.
			return new LogonProcessor(this._eventLogHandler, agent, new LogonEventWriter(this.GetNewDbConnector().Context.GetConnection()), new RemoteAddressFilter());
		}

		/// <summary>
		/// Clearing the field after Dispose means a second call finds nothing left to release.
		/// </summary>
		protected override void ReleaseUnManagedResources()
		{
			if (_newDbConnector != null)
			{
				_newDbConnector.Dispose();
				_newDbConnector = null;
			}
			base.ReleaseUnManagedResources();
		}

		/// <summary>
		/// SessionType.Undefined does nothing and returns without opening the database.
		/// </summary>
		public void DoRetention(DateTime retentionDate, SessionType type)
		{
			switch (type)
			{
				case LogonSessionManagement.Interfaces.LogonSession.SessionType.Undefined:
					return;
			}
			GetNewDbConnector().ApplyRetention(retentionDate, type);
		}

		/// <summary>
		/// Any other RetentionMethod does nothing. In Direct mode a failure rolls back and
		/// rethrows, and the commit runs only after ApplyRetention returns.
		/// </summary>
		public void DoRetention(IEnumerable<global::LogonSessionManagement.Retention.RetentionCondition> conditions, global::LogonSessionManagement.Retention.RetentionMethod method)
		{
			if (method == global::LogonSessionManagement.Retention.RetentionMethod.CopyToNewDb)
				this.CopyToNewDatabase(conditions);
			else if (method == global::LogonSessionManagement.Retention.RetentionMethod.Direct)
			{
				this.GetNewDbConnector().BeginTransaction2();
				try
				{
					this.GetNewDbConnector().ApplyRetention(conditions);
				}
				catch
				{
					this.GetNewDbConnector().EndTransaction(false);
					throw;
				}
				this.GetNewDbConnector().EndTransaction(true);
			}
		}

		private void CopyToNewDatabase(IEnumerable<RetentionCondition> conditions)
		{
			string tempDbPath = PathHelper.CreateTempFilePath(PathHelper.GetDirectoryName(_DatabasePath), string.Empty);
			try
			{
				using (var connector = new LogonSessionRepository(tempDbPath))
				{
					RetentionScheduler scheduler = new RetentionScheduler(connector.Context.Factory);
					// si holds the filter built from the conditions; its parameters are traced,
					// and it then selects which wide_logon_session rows are read from the current
					// database.
					var si = scheduler.Expire(conditions);
					String initLogMessage = "Retention process must copy {0} to temp file {1}.";
					Trace.TraceInformation(initLogMessage, Path.GetFileName(_DatabasePath), si.BuildLogText());

					StringBuilder sb = new StringBuilder(500);
					foreach (var p in si.GetParameters())
					{
						sb.AppendFormat(" {0}='{1}', ", p.ParameterName, p.Value.ToString());
					}
					Trace.TraceInformation("Retention settings must be applied for temp db: {0}", new object[] { sb.ToString() });

					var objs = this.GetNewDbConnector().GetWriter().YieldSessions(new string[] { "wide_logon_session" }, si);

					// All saved sessions and the session id go into the temp database in one
					// transaction, which is rolled back on failure.
					connector.BeginTransaction2();
					try
					{
						int cnt = 0;
						foreach (var o in objs)
						{
							cnt++;
							connector.GetWriter().SaveSession(o);
						}
						Trace.TraceInformation("Restore LogonSession, number of records: {0}", new object[] { cnt });

						// The stored session id is carried over before commit, so that the new
						// file goes on from the same id.
						connector.GetReader().GetStore().SetSessionId(this.GetNewDbConnector().GetReader().GetStore().GetSessionId());
						connector.EndTransaction(true);
						// The current repository is closed and the cache cleared before the swap,
						// so later calls open a new repository on the replaced path.
						this.GetNewDbConnector().Dispose();
						this.SetNewDbConnector(null);
					}
					catch
					{
						connector.EndTransaction(false);
						throw;
					}
				}
				// Moves the temp file over the database with no backup, ignoring metadata errors;
				// this is reached only after the commit.
				System.IO.File.Replace(tempDbPath, this._DatabasePath, null, true);
			}
			catch
			{
				// On any failure, including in File.Replace, the temp file is deleted if present
				// and the exception propagates.
				if (File.Exists(tempDbPath))
				{
					File.Delete(tempDbPath);
				}
				throw;
			}
		}

		public IEnumerable<IUserLogonSession> GetSessions(SessionQuery query)
		{
			return this.GetNewDbConnector().GetSessions(query);
		}
	}
}
