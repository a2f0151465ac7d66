/*
 * Writes configuration snapshots to a SQL Server database object by object, and queries or deletes
 * stored sessions. Reads and deletions go through a DatabaseOperator opened and closed per call,
 * under an impersonation context from an ImpersonationContextProvider built at construction.
 * Writes go through a BulkDataManager2 that CheckBulk creates on first use. CheckBulk hands it
 * BulkLimits and subscribes to its BulkInsertEvent, which this manager re-raises with itself as
 * sender. The write path is InitializeSession, SaveSnapshotToDatabase and Flush, then EndSession,
 * which ends the bulk and then builds nested sets.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;
using System.Security.Principal;
using FSCRLib.Properties;
using sessioninterfaces;
using sessioninterfaces.SRSConfigurationReporting;
using SQLite;

namespace FSCRLib.StaticReports.DataBase
{
	/// <summary>
	/// Used for retrieving snapshot stats table and save it
	/// </summary>
	public class SnapshotDatabaseManager2 : IDisposable
	{
		/// <summary>
		/// Id of the managed object, handed to BulkDataManager2 when it is created.
		/// </summary>
		Guid sessionGuid;

		private readonly bool bIfZeroSession;

		private readonly string shortMoName = string.Empty;

		private readonly string fullMO = string.Empty;

		private string typeName = v.mv(912314874);

		private int itemCode;

		private SqlConnectionStringBuilder scsb;

		BulkDataManager2 bulkDataManager;

		DatabaseOperator dbOperator;

		//clear sql connection polling
		private Type masterType;

		private object masterObj;

		private int operationTimeout = 1800; //30 min

		/// <summary>
		/// Wraps the constructor's logon credentials. It is passed to BulkDataManager2 and disposed
		/// with this manager.
		/// </summary>
		ImpersonationContextProvider credentials;

		/// <summary>
		/// Subscribers to this manager's BulkInsertEvent, kept apart from the bulk manager's own
		/// event.
		/// </summary>
		BulkDataManager2.BulkInsertEventHandler bulkInsertEventSubscribers;

		/// <summary>
		/// Handed to BulkDataManager2 only when CheckBulk creates it, so assigning a different
		/// object afterwards does not reach the bulk manager.
		/// </summary>
		SitImportOptions.BulkImportLimits bulkLimits;

		public SnapshotDatabaseManager2(string encodedMoName, Guid moId, int productCode, SqlConnectionStringBuilder scsb,
			bool bIfZeroSession, LogonCredentials cred, int operationTimeout)
		{
			this.bIfZeroSession = bIfZeroSession;
			fullMO = Funcs.Combine(Globals.ProductName, encodedMoName);
			shortMoName = Shared_Methods.ConvertEncodedManObjNameToNormal(encodedMoName);
			this.sessionGuid = moId;
			this.itemCode = productCode;
			this.scsb = scsb;
			this.operationTimeout = operationTimeout;
			this.credentials = new ImpersonationContextProvider(cred);
			dbOperator = new DatabaseOperator(SQLProvider.sProvider, scsb.ConnectionString, operationTimeout);

			masterType = System.Type.GetType(typeName);
			masterObj = Activator.CreateInstance(masterType, new object[]
			{
				scsb.DataSource,
				scsb.IntegratedSecurity,
				scsb.UserID,
				scsb.Password
			});
		}

		/// <summary>
		/// Creates the bulk manager once. InitializeSession, UpdateSecurityNames, the Save methods,
		/// Flush and EndSession each call this first, so they never see a null bulkDataManager.
		/// </summary>
		void CheckBulk()
		{
			if (null == bulkDataManager)
			{
				bulkDataManager = new BulkDataManager2(scsb.ConnectionString, shortMoName, sessionGuid, bIfZeroSession,
					credentials, operationTimeout);
				bulkDataManager.BulkLimits = bulkLimits;
				// Subscribes once, at creation, so every bulk insert notification passes through
				// bulkDataManager_BulkInsertEvent.
				bulkDataManager.BulkInsertEvent += new BulkDataManager2.BulkInsertEventHandler(bulkDataManager_BulkInsertEvent);
			}
		}

		/// <summary>
		/// Updates the delegate field with a compare-and-swap loop. Each pass combines with the
		/// value it read, and the pass retries if another thread replaced the field in between, so
		/// concurrent subscriptions are not lost.
		/// </summary>
		public event BulkDataManager2.BulkInsertEventHandler BulkInsertEvent
		{
			add
			{
				BulkDataManager2.BulkInsertEventHandler oldHandler;
				BulkDataManager2.BulkInsertEventHandler newHandler;
				BulkDataManager2.BulkInsertEventHandler curVal = bulkInsertEventSubscribers;
				do
				{
					oldHandler = curVal;
					newHandler = (BulkDataManager2.BulkInsertEventHandler) Delegate.Combine(oldHandler, value);
					curVal = System.Threading.Interlocked.CompareExchange(ref bulkInsertEventSubscribers,
						newHandler, oldHandler);
				} while (curVal != oldHandler);
			}
			// Same retry loop as add, using Delegate.Remove.
			remove
			{
				BulkDataManager2.BulkInsertEventHandler oldHandler;
				BulkDataManager2.BulkInsertEventHandler newHandler;
				BulkDataManager2.BulkInsertEventHandler curVal = bulkInsertEventSubscribers;
				do
				{
					oldHandler = curVal;
					newHandler = (BulkDataManager2.BulkInsertEventHandler) Delegate.Remove(oldHandler, value);
					curVal = System.Threading.Interlocked.CompareExchange(ref bulkInsertEventSubscribers,
						newHandler, oldHandler);
				} while (curVal != oldHandler);
			}
		}

		/// <summary>
		/// Forwards the row-count dictionary unchanged, with this manager as sender. Nothing is
		/// raised when there are no subscribers.
		/// </summary>
		void bulkDataManager_BulkInsertEvent(object receiver, IDictionary<string, long> n)
		{
			if (null != bulkInsertEventSubscribers)
				bulkInsertEventSubscribers(this, n);
		}

		void InvokeMaxPollingSql(int conns)
		{
			// Finds the method by name on every call. Any exception it throws is rethrown
			// unwrapped, as in SnapshotDatabaseManager.
			MethodInfo methodInfo = this.masterType.GetMethod(v.mv(912314793));
			try
			{
				methodInfo.Invoke(
					this.masterObj,
					new object[]
					{
						scsb.InitialCatalog,
						conns
					});
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}


		/// <summary>
		/// Check to possible operation with snapshot and database
		/// </summary>
		/// <param name="dbVersion"></param>
		/// <returns></returns>
		public DatabaseOperation CheckToPossibleOperation(int dbVersion)
		{
			using (this.credentials.GetImpersonationContext())
			{
				try
				{
					DatabaseOperation operation;
					// dbVersion is forwarded as the count argument before the connection opens.
					// The finally closes the connection even if this call throws.
					InvokeMaxPollingSql(dbVersion);

					dbOperator.OpenConnection();
					// DateTime.MaxValue means no zero session is recorded, so a first load is
					// required.
					if (dbOperator.GetZeroSessionDateTime(shortMoName, itemCode) == DateTime.MaxValue)
						operation = DatabaseOperation.FirstLoadIsNeeded;
					else
						operation = DatabaseOperation.CanUpdate;

					return operation;
				}
				finally
				{
					dbOperator.CloseConnection();
				}
			}
		}

		/// <summary>
		/// Initialize database session
		/// </summary>
		/// <param name="sessionTime"></param>
		public void InitializeSession(DateTime sessionTime)
		{
			// No impersonation context is opened here, unlike the query methods. The bulk manager
			// was given the credentials provider instead.
			this.CheckBulk();
			bulkDataManager.InitializeSession(sessionTime, this.itemCode);
		}

		/// <summary>
		/// Initialize database session
		/// </summary>
		/// <param name="sessionTime"></param>
		public void InitializeSession(IEnumerable<IConfRepSecurityName> names, DateTime sessionTime)
		{
			this.CheckBulk();
			bulkDataManager.InitializeSession(sessionTime, this.itemCode);
			bulkDataManager.UpdateSecurityNames(names);
		}

		internal void UpdateSecurityNames(IEnumerable<IConfRepSecurityName> icecSecurityNames)
		{
			CheckBulk();
			bulkDataManager.UpdateSecurityNames(icecSecurityNames);
		}


		/// <summary>
		/// Writes without a parent id and discards any result.
		/// </summary>
		void SaveSnapshotToDatabase(IConfRepObjectValue2 confObject)
		{
			CheckBulk();
			bulkDataManager.CheckToInit();
			bulkDataManager.Write(confObject);
		}

		/// <summary>
		/// CheckToInit runs before each write, and the value from Write for this object and
		/// parentId is returned to the caller.
		/// </summary>
		public int SaveSnapshotToDatabase(IConfRepObjectValue2 confObject, int parentId)
		{
			CheckBulk();
			bulkDataManager.CheckToInit();
			return bulkDataManager.Write(confObject, parentId);
		}

		public void Flush()
		{
			CheckBulk();
			bulkDataManager.CheckToInit();
			// Flushes the bulk manager's pending data without ending the session.
			bulkDataManager.Flush();
		}

		/// <summary>
		/// End database session
		/// </summary>
		public void EndSession()
		{
			// The bulk is ended before FinishInsertions, so nested sets are built only after the
			// last bulk write.
			this.CheckBulk();
			bulkDataManager.EndBulk();
			this.FinishInsertions();
		}

		void FinishInsertions()
		{
			this.bulkDataManager.BuildNestedSets();
		}

		/// <summary>
		/// Delete zero session
		/// </summary>
		public void DeleteZeroSession()
		{
			using (this.credentials.GetImpersonationContext())
				dbOperator.DeleteZeroSession(shortMoName, itemCode);
		}

		/// <summary>
		/// Delete specified session 
		/// </summary>
		/// <param name="session"></param>
		public void DeleteSession(IConfRepSession session)
		{
			using (this.credentials.GetImpersonationContext())
			{
				try
				{
					dbOperator.OpenConnection();
					dbOperator.DeleteSession(session, false, shortMoName, itemCode);
				}
				finally
				{
					dbOperator.CloseConnection();
				}
			}
		}

		/// <summary>
		/// Ceck zero session date and time
		/// </summary>
		public DateTime ZeroSessionDateTime
		{
			get
			{
				using (this.credentials.GetImpersonationContext())
				{
					try
					{
						dbOperator.OpenConnection();
						return dbOperator.GetZeroSessionDateTime(shortMoName, itemCode);
					}
					finally
					{
						dbOperator.CloseConnection();
					}
				}
			}
		}

		/// <summary>
		/// Registered sessions
		/// </summary>
		public ICollection<IConfRepSession> AvailableSessions
		{
			get
			{
				using (this.credentials.GetImpersonationContext())
				{
					try
					{
						dbOperator.OpenConnection();
						return dbOperator.GetAvailableSessions(shortMoName, itemCode);
					}
					finally
					{
						dbOperator.CloseConnection();
					}
				}
			}
		}

		public SitImportOptions.BulkImportLimits BulkLimits
		{
			get { return bulkLimits; }
			set { bulkLimits = value; }
		}

		/// <summary>
		/// Rows inserted
		/// </summary>
		public IDictionary<string, long> TableRows
		{
			// bulkDataManager exists only after a call to CheckBulk, so reading this earlier
			// throws a NullReferenceException.
			get { return bulkDataManager.TableRows; }
		}

		public static string CreateSqlConnectionString(string sqlServer, bool integratedSecurityEnabled,
			string user, string password, string database)
		{
			return
				SnapshotDatabaseManager2.CreateSqlConnectionBuilder(sqlServer, integratedSecurityEnabled, user, password,
					database).ConnectionString;
		}

		public static SqlConnectionStringBuilder CreateSqlConnectionBuilder(string sqlServer,
			bool integratedSecurityEnabled, string user,
			string password, string database)
		{
			SqlConnectionStringBuilder resultBuilder = new SqlConnectionStringBuilder();
			resultBuilder.DataSource = sqlServer;
			resultBuilder.IntegratedSecurity = integratedSecurityEnabled;
			resultBuilder.InitialCatalog = database;

			// Unlike SnapshotDatabaseManager.CreateSqlConnectionBuilder, no application name is
			// set. User and password are set only without integrated security.
			if (!integratedSecurityEnabled)
			{
				resultBuilder.UserID = user;
				resultBuilder.Password = password;
			}
			return resultBuilder;
		}

		#region IDisposable implementation

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes the bulk manager if it was ever created, and the credentials provider.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (null != bulkDataManager)
				{
					bulkDataManager.Dispose();
				}

				if (null != credentials)
				{
					credentials.Dispose();
				}
			}
		}

		#endregion
	}
}
