/*
 * Stores configuration snapshots and their changes in a SQL Server database for one managed object
 * and product code, and queries or deletes the sessions stored there. SnapshotDatabaseManager
 * sends reads and deletions through a DatabaseOperator, opening and closing it around each query.
 * It sends writes through a BulkDataManager, buffering objects in two lists that InitializeSession
 * creates, the Save methods fill and EndSession drains and discards. Public database calls run
 * inside an impersonation context when Credentials are set. PathChain maps nested paths to the
 * object id of their nearest recorded ancestor.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using FSCRLib.Properties;
using FSCRLib.ShareAnalysis;
using FSCRLib.UFunctions;
using sessioninterfaces;
using sessioninterfaces.SRSConfigurationReporting;
using SQLite;

#pragma warning disable 0168
#pragma warning disable 0219
#pragma warning disable 1591

namespace FSCRLib.StaticReports.DataBase
{
	/// <summary>
	/// Keeps a chain of path components from a root down to the last added object, each paired with
	/// an object id, where -1 marks a component whose id is unknown. GetParentObjectIdByPath trims
	/// the chain back to the branch holding the given path before reading an id from it.
	/// </summary>
	internal class PathChain
	{
		sealed class PathItem
		{
			string name;

			int objectId;

			internal PathItem(string name, int objectId)
			{
				this.name = name;
				this.objectId = objectId;
			}

			internal string PartName
			{
				get { return name; }
			}

			internal int ObjectId
			{
				get { return objectId; }
			}
		}

		/// <summary>
		/// Index 0 holds the full root path without its trailing slash, and each later item holds a
		/// single name, so joining them with backslashes rebuilds a full path.
		/// </summary>
		List<PathItem> pathItems = new List<PathItem>();

		public PathChain()
		{
		}

		/// <summary>
		/// The first call fixes the root and keeps the whole path. Later calls store only the last
		/// component, so FullPath rebuilds correctly only if the path lies directly under the
		/// current end of the chain.
		/// </summary>
		internal void AddObject(string path, int objectId)
		{
			if (pathItems.Count == 0)
			{
				pathItems.Add(new PathItem(Funcs.RemoveTrailingSlash(path), objectId));
				return;
			}

			pathItems.Add(new PathItem(FileInfoU.GetFileName(path), objectId));
		}

		/// <summary>
		/// Returns the id of the closest known ancestor of path, or -1 when the chain is empty or
		/// nothing in it contains the path's parent. The chain is cut back to that branch and may
		/// gain placeholder items, so later calls see the trimmed chain.
		/// </summary>
		internal int GetParentObjectIdByPath(string path)
		{
			if (pathItems.Count == 0)
				return -1;

			int last = pathItems.Count - 1;
			string parent = FileInfoU.GetParent(path);

			// Walks from the deepest item toward the root and stops at the first prefix that
			// ShareHelper.CheckDereferencedPathNesting accepts for the parent directory. If none
			// is accepted, last ends at -1.
			for (; last >= 0; last--)
			{
				if (ShareHelper.CheckDereferencedPathNesting(FullPath(pathItems, last), parent, false))
					break;
			}

			// With last at -1 this empties the chain, so the next check returns -1 and the next
			// AddObject starts a new root.
			pathItems = pathItems.GetRange(0, last + 1);
			//check that the path root in the chain
			if (pathItems.Count == 0)
				return -1;
			// Strips the root text: root C:\share and path C:\share\a\b\c give \a\b\c, which
			// CountParts counts as 3 parts.
			string partTail = path.Remove(0, pathItems[0].PartName.Length);
			int partsCount = CountParts(partTail);
			//need to expand the chain 
			if (partsCount > pathItems.Count)
			{
				// Index starts above the chain length, and index and chain length grow by one
				// together, so every tail component is appended with id -1. With chain [root 1, a
				// 2] and tail \a\b\c, three placeholders are added, giving five items.
				int index = partsCount;
				foreach (var item in partTail.Split(new[] {'\\'}, StringSplitOptions.RemoveEmptyEntries))
				{
					if (index > pathItems.Count)
						pathItems.Add(new PathItem(item, -1));
					index++;
				}
			}


			// CountParts returns at least 1, so f starts at 0 or above. In the example f is 2,
			// which holds a placeholder, so the loop steps back to index 1 and returns 2.
			int f = partsCount - 1;
			while (true)
			{
				int id = pathItems[f].ObjectId;
				// Returns the first real id found walking upward, or whatever index 0 holds, which
				// can itself be -1.
				if (id != -1 || f == 0)
					return id;
				f--;
			}
		}

		/// <summary>
		/// Root C:\share followed by item a gives C:\share\a\ because each name is followed by a
		/// backslash.
		/// </summary>
		string FullPath(IList<PathItem> items, int maxIndex)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i <= maxIndex; i++)
			{
				sb.Append(items[i].PartName);
				sb.Append('\\');
			}
			return sb.ToString();
		}

		/// <summary>
		/// Counts backslashes strictly between the first and last character and adds one, so a
		/// leading or trailing separator is ignored: \a\b\c gives 3, \a\ gives 1, and an empty
		/// string gives 1.
		/// </summary>
		int CountParts(string path)
		{
			int cnt = 0;
			for (int i = 1; i < path.Length - 1; i++)
			{
				if (path[i] == '\\')
					cnt++;
			}
			return cnt + 1;
		}

	}




	/// <summary>
	/// Represents options for import data to database
	/// </summary>
	public class SitImportOptions
	{
		EffectiveDacl effectiveDacl = new EffectiveDacl();

		BulkImportLimits bulkLimits = new BulkImportLimits();

		/// <summary>
		/// Effective permissions options
		/// </summary>
		public EffectiveDacl DaclOptions
		{
			get { return effectiveDacl; }
			set { effectiveDacl = value; }
		}

		/// <summary>
		/// Import per bulk insert limits
		/// </summary>
		public BulkImportLimits BulkLimits
		{
			get { return bulkLimits; }
			set { bulkLimits = value; }
		}

		[Serializable]
		public class BulkImportLimits
		{
			/// <summary>
			/// Defaults are 100 MB and 5000 items per batch for the ACL and object limits, and
			/// 50000 for ConfSecurityBulkCount. The setters accept any value.
			/// </summary>
			int confSecurityAclMaxBulkSize = 100*1024*1024; //100Mb

			int confSecurityAclBulkCount = 5000;

			int confObjectsMaxBulkSize = 100*1024*1024; //100Mb

			int confObjectsBulkCount = 5000;

			int confSecurityBulkCount = 50000;

			public int ConfSecurityAclMaxBulkSize
			{
				get { return confSecurityAclMaxBulkSize; }
				set { confSecurityAclMaxBulkSize = value; }
			}

			public int ConfSecurityAclBulkCount
			{
				get { return confSecurityAclBulkCount; }
				set { confSecurityAclBulkCount = value; }
			}


			public int ConfObjectsMaxBulkSize
			{
				get { return confObjectsMaxBulkSize; }
				set { confObjectsMaxBulkSize = value; }
			}

			public int ConfObjectsBulkCount
			{
				get { return confObjectsBulkCount; }
				set { confObjectsBulkCount = value; }
			}

			public int ConfSecurityBulkCount
			{
				get { return confSecurityBulkCount; }
				set { confSecurityBulkCount = value; }
			}
		}

		public class EffectiveDacl
		{
			/// <summary>
			/// All flags start false and OmitTokenGroups starts null until a caller sets them.
			/// </summary>
			bool enableS4uDebugMode;

			bool storeNullMask;

			bool includeOwnership;

			ICollection<SecurityIdentifier> omitTokenGroups;

			public bool EnableS4uDebugMode
			{
				get { return enableS4uDebugMode; }
				set { enableS4uDebugMode = value; }
			}

			public bool StoreNullMask
			{
				get { return storeNullMask; }
				set { storeNullMask = value; }
			}

			public bool IncludeOwnership
			{
				get { return includeOwnership; }
				set { includeOwnership = value; }
			}

			public ICollection<SecurityIdentifier> OmitTokenGroups
			{
				get { return omitTokenGroups; }
				set { omitTokenGroups = value; }
			}
		}
	}
	/// <summary>
	/// Used for retrieving snapshot stats table and save it
	/// </summary>
	public class SnapshotDatabaseManager : IDisposable
	{
		private readonly bool bIfZeroSession;

		private readonly string shortMoName = string.Empty;
		private readonly string fullMO = string.Empty;
		private string typeName = v.mv(912314874);
		private uint maxCacheCount = 1000;


		private int itemCode;
		private SqlConnectionStringBuilder scsb;
		/// <summary>
		/// Null until InitializeSession creates them and null again after EndSession, so the Save
		/// methods need an initialized session.
		/// </summary>
		private List<sessioninterfaces.SRSConfigurationReporting.IConfRepObjectValue> confObjectValues;
		private List<sessioninterfaces.SRSConfigurationReporting.IConfRepObjectChanges> confObjectChanges;
		private BulkDataManager bulkDataManager;
		private DatabaseOperator dbOperator;

		//clear sql connection polling
		private Type masterType;
		/// <summary>
		/// Created in the constructor from the server and login in scsb and used only by
		/// InvokeMaxPollingSql.
		/// </summary>
		private object masterObj;
		private int operationTimeout = 1800; //30 min

		private LogonCredentials credentials;

		private ImpersonationToken token;

		public SnapshotDatabaseManager(string encodedMoName, int productCode, SqlConnectionStringBuilder scsb,
			bool bIfZeroSession, int operationTimeout)
		{
			this.bIfZeroSession = bIfZeroSession;
			fullMO = Funcs.Combine(Globals.ProductName, encodedMoName);
			shortMoName = Shared_Methods.ConvertEncodedManObjNameToNormal(encodedMoName);
			this.itemCode = productCode;
			this.scsb = scsb;
			this.operationTimeout = operationTimeout;
			dbOperator = new DatabaseOperator(SQLProvider.sProvider, scsb.ConnectionString, operationTimeout);


			bulkDataManager = new BulkDataManager(scsb.ConnectionString, shortMoName, bIfZeroSession, operationTimeout);

			// Type.GetType returns null for a name it cannot resolve, and Activator.CreateInstance
			// then throws, so construction fails in that case.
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
		/// Represent user credentials to get database access
		/// </summary>
		public LogonCredentials Credentials
		{
			get { return credentials; }
			set { credentials = value; }
		}

		/// <summary>
		/// The token is built once and cached, so setting Credentials after the first impersonated
		/// call does not change the identity used.
		/// </summary>
		void GetImpersonationTokenInternal()
		{
			if (null == token && null != credentials)
			{
				token = new TokenProvider(credentials.UserName, credentials.Password).CreateToken();
			}
		}

		/// <summary>
		/// Returns null without credentials. A using block accepts null, so callers then run under
		/// the current identity.
		/// </summary>
		ImpersonationContext GetImpersonationContext()
		{
			GetImpersonationTokenInternal();
			if (null != token)
				return new ImpersonationContext(token);
			return null;
		}


		void InvokeMaxPollingSql(int conns)
		{
			MethodInfo methodInfo = masterType.GetMethod(v.mv(912314793));
			try
			{
				methodInfo.Invoke(
					masterObj,
					new object[]
					{
						scsb.InitialCatalog,
						conns
					});
			}
			catch (TargetInvocationException e)
			{
				// Rethrows the exception raised inside the invoked method instead of the
				// reflection wrapper.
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
			using (this.GetImpersonationContext())
			{
				try
				{
					DatabaseOperation operation;
					// dbVersion is forwarded as the count argument, before any connection is
					// opened.
					InvokeMaxPollingSql(dbVersion);

					dbOperator.OpenConnection();
					// A zero-session time of DateTime.MaxValue is treated as no baseline, so a
					// first load is requested. Any other value allows updates.
					if (dbOperator.GetZeroSessionDateTime(shortMoName, itemCode) == DateTime.MaxValue)
						operation = DatabaseOperation.FirstLoadIsNeeded;
					else
						operation = DatabaseOperation.CanUpdate;

					return operation;
				}
				finally
				{
					// Runs on success and on failure, including when InvokeMaxPollingSql throws
					// before OpenConnection.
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
			using (this.GetImpersonationContext())
				InitializeSession(null, sessionTime);
		}

		/// <summary>
		/// Initialize database session
		/// </summary>
		/// <param name="sessionTime"></param>
		public void InitializeSession(ICollection<IConfRepSecurityName> names, DateTime sessionTime)
		{
			using (this.GetImpersonationContext())
			{
				// The bulk session starts before the names are written. The overload without names
				// passes null here.
				bulkDataManager.InitializeSession(sessionTime, itemCode);
				bulkDataManager.UpdateSecurityNames(names);
			}

			// Replaces both buffers, so items left from a session that never reached EndSession
			// are dropped.
			confObjectValues = new List<IConfRepObjectValue>();
			confObjectChanges = new List<IConfRepObjectChanges>();
		}

		/// <summary>
		/// Save changes to database
		/// </summary>
		/// <param name="confObjectChanges"></param>
		public void SaveChangesToDatabase(IConfRepObjectChanges confObjectChanges)
		{
			SaveChangesToDatabase(confObjectChanges, false);
		}

		/// <summary>
		/// Save changes to database
		/// </summary>
		/// <param name="confObjectChanges"></param>
		public void SaveChangesToDatabase(IConfRepObjectChanges confObjectChanges, bool flush)
		{
			using (GetImpersonationContext())
			{
				bulkDataManager.CheckToInit();
				this.confObjectChanges.Add(confObjectChanges);

				// With MaxCacheCount 1000, calls 1 to 999 only buffer, and the 1000th writes all
				// 1000 and clears the list. flush writes at once, and a MaxCacheCount of 0 writes
				// on every call.
				if (this.confObjectChanges.Count >= MaxCacheCount || flush)
				{
					this.bulkDataManager.SaveChangesToDatabase(this.confObjectChanges);
					this.confObjectChanges.Clear();
				}
			}
		}

		/// <summary>
		/// Save snapshot to database
		/// </summary>
		/// <param name="confObject"></param>
		public void SaveSnapshotToDatabase(IConfRepObjectValue confObject)
		{
			SaveSnapshotToDatabase(confObject, false);
		}

		/// <summary>
		/// Save snapshot to database
		/// </summary>
		/// <param name="confObject"></param>
		public void SaveSnapshotToDatabase(IConfRepObjectValue confObject, bool flush)
		{
			using (this.GetImpersonationContext())
			{
				bulkDataManager.CheckToInit();
				this.confObjectValues.Add(confObject);

				// Same threshold rule as SaveChangesToDatabase, applied to the separate snapshot
				// buffer.
				if (this.confObjectValues.Count >= MaxCacheCount || flush)
				{
					this.bulkDataManager.SaveSnapshotToDatabase(this.confObjectValues);
					this.confObjectValues.Clear();
				}
			}
		}

		/// <summary>
		/// End database session
		/// </summary>
		public void EndSession()
		{
			using (GetImpersonationContext())
			{
				//save caching
				if (this.confObjectValues != null && this.confObjectValues.Count > 0)
					this.bulkDataManager.SaveSnapshotToDatabase(this.confObjectValues);
				if (this.confObjectChanges != null && this.confObjectChanges.Count > 0)
					this.bulkDataManager.SaveChangesToDatabase(this.confObjectChanges);
				// After this a new InitializeSession is needed before further Save calls.
				this.confObjectValues = null;
				this.confObjectChanges = null;
				// Runs only after both leftover buffers have been handed to the bulk manager.
				bulkDataManager.EndBulk();
			}
		}

		/// <summary>
		/// Delete zero session
		/// </summary>
		public void DeleteZeroSession()
		{
			using (GetImpersonationContext())
				dbOperator.DeleteZeroSession(shortMoName, itemCode);
		}

		/// <summary>
		/// Delete specified session 
		/// </summary>
		/// <param name="session"></param>
		public void DeleteSession(IConfRepSession session)
		{
			using (GetImpersonationContext())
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
			// Each read opens its own connection and closes it in finally.
			get
			{
				using (GetImpersonationContext())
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
				using (GetImpersonationContext())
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

		public uint MaxCacheCount
		{
			get { return maxCacheCount; }
			set { maxCacheCount = value; }
		}

		public static string CreateSqlConnectionString(string sqlServer, bool integratedSecurityEnabled,
			string user, string password, string database)
		{
			return
				SnapshotDatabaseManager.CreateSqlConnectionBuilder(sqlServer, integratedSecurityEnabled, user, password,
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

			resultBuilder.ApplicationName = TechnicalResources.SqlConnectionAppName;

			// User and password apply only to SQL authentication. With integrated security they
			// are ignored even if given.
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
		/// Releases the bulk manager and the cached token. The disposing false path does nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (null != bulkDataManager)
				{
					bulkDataManager.Dispose();
				}

				if (null != token)
				{
					token.Dispose();
				}
			}
		}

		#endregion
	}
}
