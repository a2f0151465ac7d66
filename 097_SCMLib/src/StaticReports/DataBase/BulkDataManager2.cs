/*
 * Buffers configuration objects, their property values and their access-control lists in memory,
 * then bulk-saves them into one database session through IDatabaseOperator, running every database
 * call inside a context from the impersonation provider. One of the Initialize methods must set up
 * the session first. It stores the session id and resets or loads the counters that Write uses to
 * number objects and property values. Write and WriteProperty queue items and call Flush once the
 * count or byte limits in BulkLimits are reached. Flush resolves each distinct base ACL to a Guid,
 * saves the ACL texts not already known, then fills and saves four DataTables. Ids for object
 * types, property names, security names, computers and item names are fetched from the database
 * once and cached for the life of the instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Security.Principal;
using System.Threading;
using SCMLib.Impersonation;
using SCMLib.Properties;
using SCMLib.StateInTime.Library.EllavanLogging;
using SCMLib.StateInTime.StateInTimeUpload;
using SCMLib.Streams.Util;

namespace SCMLib.StaticReports.DataBase
{
	/// <summary>
	/// Only an explicit Flush saves items queued below the limits, and Dispose does not flush them.
	/// Every flush needs a session set first by InitializeSession,
	/// InitializeZeroSessionIncrementalUpdate or InitializeZeroSessionIncrementalReupload.
	/// </summary>
	internal class BulkDataManager2 : IBulkDataManager, IDisposable
	{
		/// <summary>
		/// Passed with the product code and the session Guid to every session-level database call,
		/// so these three values select the sessions this instance creates, reads and deletes.
		/// </summary>
		private readonly string _computerName;

		/// <summary>
		/// Besides identifying sessions, its "N" form starts every temporary table name built by
		/// GetTempTableName.
		/// </summary>
		private readonly Guid _sessionGuid;

		private readonly string _connectionString;

		/// <summary>
		/// Comes from Settings.OperationTimeout. It is used for the four-table bulk saves and for
		/// the ConfObjectsNested_Build procedure, but not for the temporary ACL table save, which
		/// reads its own timeout.
		/// </summary>
		private readonly int _commandTimeout;

		/// <summary>
		/// Every database call is wrapped in a context from this provider, and Dispose disposes the
		/// provider itself.
		/// </summary>
		private readonly IImpersonationContextProvider _impersonationContextProvider;

		private readonly int _databaseProductCode;

		/// <summary>
		/// InitBulkOperation is called before each package is processed, including packages with no
		/// items.
		/// </summary>
		private readonly IBulkInitiator _bulkInit;

		/// <summary>
		/// Comes from Settings.MaxDatabaseIdValue. When it is zero or above, an incremental zero
		/// session whose stored maximum ObjectId or ObjectValueId already reaches it is refused. A
		/// negative value turns the check off.
		/// </summary>
		private readonly int _databaseIdLowerThreshold;

		/// <summary>
		/// Count and size thresholds for queued objects, ACL batches and security-entry saves.
		/// Nothing in this class sets it, so it keeps its default until BulkLimits is assigned.
		/// </summary>
		private SitImportOptions.BulkImportLimits _bulkLimits;

		/// <summary>
		/// Running sum of IConfRepObjectValue2.Size for items queued by Write. WriteProperty adds
		/// nothing to it, and Flush resets it to zero.
		/// </summary>
		private int _objectsBulkSize;

		private readonly IDatabaseOperator _db;

		/// <summary>
		/// Cumulative rows saved per DataTable name, updated only after BulkSave returns, and read
		/// through TableRows.
		/// </summary>
		private Dictionary<string, long> _tableRows = new Dictionary<string, long>();

		/// <summary>
		/// Pending items in the order they were written; Flush builds rows from them in that same
		/// order.
		/// </summary>
		private List<ItemInfo> _objectsBulk = new List<ItemInfo>();

		/// <summary>
		/// Holds the session id and the last object and property-value ids issued. All three are -1
		/// until a session is initialized.
		/// </summary>
		private readonly BulkDataManager2.BulkIdTracker _objectsBulkIdTracker = new BulkDataManager2.BulkIdTracker();

		/// <summary>
		/// Object type name to id, using the default case-sensitive comparer, unlike the
		/// security-name, computer and item caches below.
		/// </summary>
		private Dictionary<string, int> _objectTypes = new Dictionary<string, int>();

		/// <summary>
		/// Keyed by ObjectOriginalPropertyName with the default case-sensitive comparer.
		/// </summary>
		private Dictionary<string, ConfObjectPopertyRow> _objectproperties = new Dictionary<string, ConfObjectPopertyRow>();

		/// <summary>
		/// Maps SID text to a security name id, case-insensitive. It is filled by
		/// UpdateSecurityNames and by the fallback in WriteSecurityName.
		/// </summary>
		private Dictionary<string, int> _securityNames = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Computer name to id, case-insensitive. Entries are only ever added, so an id cached
		/// under one session is reused by later sessions of this instance.
		/// </summary>
		private Dictionary<string, int> _objectsComputerIds = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Item name to id, case-insensitive. Like the other caches it is not cleared when a new
		/// session is initialized.
		/// </summary>
		private Dictionary<string, int> _itemIds = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Only stores its arguments and does no database work. BulkLimits and a session must still
		/// be set before anything is written.
		/// </summary>
		public BulkDataManager2(string connectionString, string computerName, Guid sessionGuid, IDatabaseOperator dbOperator, IImpersonationContextProvider impersonationContextProvider, IBulkInitiator bulkInit, ITraceLogger logger, Settings settings)
		{
			this._computerName = computerName;
			this._sessionGuid = sessionGuid;
			this._connectionString = connectionString;
			this._impersonationContextProvider = impersonationContextProvider;
			this._databaseProductCode = settings.DatabaseProductCode;
			this._commandTimeout = settings.OperationTimeout;
			this._bulkInit = bulkInit;
			this._db = dbOperator;
			this._databaseIdLowerThreshold = settings.MaxDatabaseIdValue;
		}

		#region Properties

		/// <summary>
		/// The setter only assigns, so new limits take effect at the next write and do not flush
		/// items already queued.
		/// </summary>
		public SitImportOptions.BulkImportLimits BulkLimits
		{
			get
			{
				return _bulkLimits;
			}
			set
			{
				_bulkLimits = value;
			}
		}

		/// <summary>
		/// Returns a copy, so callers cannot alter the running totals, and later saves do not
		/// change a copy already taken.
		/// </summary>
		public IDictionary<string, long> TableRows
		{
			get
			{
				return new Dictionary<string, long>(_tableRows);
			}
		}

		#endregion

		/// <summary>
		/// With -1, the object row gets DBNull in its ItemParentId column.
		/// </summary>
		public int Write(IConfRepObjectValue2 value)
		{
			return Write(value, -1);
		}

		/// <summary>
		/// Ids are issued when an item is queued, not when it is saved. After InitializeSession the
		/// tracker holds -1, so the first Write returns 0 and the next returns 1. After an
		/// incremental update, numbering continues from the largest stored ObjectId plus one.
		/// </summary>
		public int Write(IConfRepObjectValue2 value, int computerId)
		{
			ItemInfo item = new ItemInfo();
			item.itemValue = value;
			var info = item;

			int objectId = _objectsBulkIdTracker.ObjectId + 1;
			_objectsBulkIdTracker.ObjectId = objectId;

			info.id = objectId;

			// computerId travels to WriteObject as parentId, where it fills ItemParentId rather
			// than ObjectComputerId.
			item.computer = computerId;
			_objectsBulk.Add(item);
			// Only Write adds to the byte total, so only objects queued here move the size limit.
			_objectsBulkSize += value.Size;

			// This may save the whole buffer, including this item, before returning; the returned
			// id is the same either way.
			FlushObjectsBulkIfNeeded();

			return info.id;
		}

		/// <summary>
		/// Queues one property value against an existing object id. The wrapped value has no
		/// ConfRepObject and no ACLs, so Flush writes only a ConfPropertyValuesTemp row whose
		/// ObjectId is computerId. No new object id is issued and the byte total is unchanged.
		/// </summary>
		internal int WriteProperty(IConfRepObjectPropertyValue value, int computerId)
		{
			List<IConfRepObjectPropertyValue> properties = new List<IConfRepObjectPropertyValue>() { value, };

			ItemInfo item = new ItemInfo();
			item.itemValue = new ConfRepObjectValue2(null, properties, null, null, null);
			item.id = computerId;

			item.computer = -1;
			_objectsBulk.Add(item);
			FlushObjectsBulkIfNeeded();
			return computerId;
		}

		/// <summary>
		/// Either limit triggers a flush. For example, with ConfObjectsBulkCount 1000, the
		/// thousandth queued item flushes even if the byte total is small.
		/// </summary>
		private void FlushObjectsBulkIfNeeded()
		{
			if (_objectsBulk.Count >= _bulkLimits.ConfObjectsBulkCount || _objectsBulkSize >= _bulkLimits.ConfObjectsMaxBulkSize)
			{
				Flush();
			}
		}

		/// <exception cref="InsufficientMemoryException">Not enough free memory for operation.</exception>
		/// <exception cref="TimeoutException">Temporary database container initialize timeout.</exception>
		/// <exception cref="UnauthorizedAccessException">Unauthorized database access.</exception>
		/// <exception cref="DbException">Database error.</exception>
		public void Flush()
		{
			// Processing comes first and the buffer is cleared only after it returns, so if it
			// throws, the queued items and byte total stay in place. With an empty buffer, this
			// still checks state, runs InitBulkOperation and saves four empty tables.
			ProcessBulkPackage(_objectsBulk, _objectsBulkIdTracker, _bulkLimits.ConfSecurityBulkCount);
			_objectsBulk.Clear();
			_objectsBulkSize = 0;
		}

		/// <exception cref="InsufficientMemoryException">Not enough free memory for operation.</exception>
		/// <exception cref="TimeoutException">Temporary database container initialize timeout.</exception>
		/// <exception cref="UnauthorizedAccessException">Unauthorized database access.</exception>
		/// <exception cref="DbException">Database error.</exception>
		private void ProcessBulkPackage(IList<ItemInfo> items, BulkIdTracker baseAclIdTracker, int securityEntryBulkCount)
		{
			// Throws InvalidOperationException before any database work when no session is set.
			CheckState();
			PrepareBulk();
			// First pass: gathers each distinct base ACL of the DACL, SACL and share-level DACL,
			// compared by ACL type and exact string, so an ACL shared by many objects is resolved
			// only once.
			HashSet20<IBaseAclInfo> distinctElements = new HashSet20<IBaseAclInfo>(new BaseAclInfoEqualityComparer());
			foreach (ItemInfo item in items)
			{
				IConfRepObjectValue2 confRepObjectValue2 = null;
				try
				{
					IConfRepObjectValue2 itemValue = item.itemValue;
					confRepObjectValue2 = itemValue;
					if (confRepObjectValue2.DACLValue != null && confRepObjectValue2.DACLValue.BaseACL != null)
					{
						distinctElements.Put(confRepObjectValue2.DACLValue.BaseACL);
					}
					if (confRepObjectValue2.SACLValue != null && confRepObjectValue2.SACLValue.BaseACL != null)
					{
						distinctElements.Put(confRepObjectValue2.SACLValue.BaseACL);
					}
					if (confRepObjectValue2.DaclWithShareLevelValue != null && confRepObjectValue2.DaclWithShareLevelValue.BaseACL != null)
					{
						distinctElements.Put(confRepObjectValue2.DaclWithShareLevelValue.BaseACL);
					}
				}
				catch (Exception e)
				{
					// A failing item is only logged here, and it still goes through the second
					// pass.
					Tracer.TraceFormatInfo(Tracer.Level.Level100, "Failed to import item:" + e);
				}
			}
			// ProcessBaseAcl fills this set with the Guids it has just generated. Each Guid is
			// removed once its security entries are written, so the entries go out once per
			// package even when many objects share that ACL.
			HashSet20<Guid> hashSet20 = new HashSet20<Guid>();
			// Runs before any object row is built, and already saves the new ACL texts to
			// ConfSecurityACLTemp.
			IDictionary<IBaseAclInfo, Guid> objAclToId = ProcessBaseAcl(distinctElements, baseAclIdTracker.SessionId, hashSet20);
			DataTable dataTable = null;
			DataTable dataTable2 = null;
			DataTable dataTable3 = null;
			DataTable dataTable4 = null;
			// The finally block disposes the tables whether or not the save succeeds.
			try
			{
				dataTable = CreateTable(TableNumber.ConfObjects);
				dataTable2 = CreateTable(TableNumber.ConfPropertyValues);
				dataTable3 = CreateTable(TableNumber.ConfSecurityObjects);
				dataTable4 = CreateTable(TableNumber.ConfSecurity);
				foreach (ItemInfo item2 in items)
				{
					try
					{
						IConfRepObjectValue2 itemValue2 = item2.itemValue;
						// Items from WriteProperty have no ConfRepObject, so they contribute
						// property rows only.
						if (itemValue2.ConfRepObject != null)
						{
							WriteObject(dataTable, itemValue2.ConfRepObject, item2.id, item2.computer, baseAclIdTracker.SessionId);
						}
						// Each property value takes the next ObjectValueId. With the counter at -1
						// after InitializeSession, an item with two values gets ids 0 and 1.
						foreach (IConfRepObjectPropertyValue objectPropertyValue in itemValue2.PropertyValues)
						{
							BulkIdTracker objectPropertyValueIdTracker = baseAclIdTracker;
							int objectPropertyValueId;
							// Increments the shared counter; the call below reads the incremented
							// value back from the tracker.
							objectPropertyValueIdTracker.ObjectValueId = (objectPropertyValueId = objectPropertyValueIdTracker.ObjectValueId) + 1;
							WriteObjectProperty(dataTable2, objectPropertyValue, baseAclIdTracker.ObjectValueId, item2.id, baseAclIdTracker.SessionId);
						}
						if (itemValue2.DACLValue != null)
						{
							// The indexer needs the ACL to have been collected in the first pass;
							// a missing or null key throws, and the catch below handles it.
							Guid guid = objAclToId[itemValue2.DACLValue.BaseACL];
							WriteObjectSecurity(dataTable3, item2.id, guid, baseAclIdTracker.SessionId, itemValue2.DACLValue.Inherited);
							// Only Guids generated during this package are in the set. A Guid
							// returned by the database lookup is never in it, so no entries are
							// written for it here.
							if (hashSet20.Contains(guid))
							{
								WriteBaseAcl(dataTable4, guid, baseAclIdTracker.SessionId, itemValue2.DACLValue.SecurityEntries, securityEntryBulkCount);
								hashSet20.Remove(guid);
							}
						}
						if (itemValue2.SACLValue != null)
						{
							Guid guid3 = objAclToId[itemValue2.SACLValue.BaseACL];
							WriteObjectSecurity(dataTable3, item2.id, guid3, baseAclIdTracker.SessionId, itemValue2.SACLValue.Inherited);
							if (hashSet20.Contains(guid3))
							{
								WriteBaseAcl(dataTable4, guid3, baseAclIdTracker.SessionId, itemValue2.SACLValue.SecurityEntries, securityEntryBulkCount);
								hashSet20.Remove(guid3);
							}
						}
						if (itemValue2.DaclWithShareLevelValue != null)
						{
							Guid guid2 = objAclToId[itemValue2.DaclWithShareLevelValue.BaseACL];
							WriteObjectSecurity(dataTable3, item2.id, guid2, baseAclIdTracker.SessionId, itemValue2.DaclWithShareLevelValue.Inherited);
							if (hashSet20.Contains(guid2))
							{
								WriteBaseAcl(dataTable4, guid2, baseAclIdTracker.SessionId, itemValue2.DaclWithShareLevelValue.SecurityEntries, securityEntryBulkCount);
								hashSet20.Remove(guid2);
							}
						}
					}
#pragma warning disable CA1031 // Do not catch general exception types
					catch (Exception e2)
#pragma warning restore CA1031 // Do not catch general exception types
					{
						// A failure ends work on that item only. Rows already added for it stay in
						// the tables, and the loop moves on to the next item.
						Trace.TraceError(e2.ToString());
					}
				}
				// All four tables go to a single BulkSave call. ConfSecurityTemp may already have
				// been saved in part by WriteBaseAcl whenever it reached its row limit.
				SaveTables(new DataTable[]
				{
					dataTable,
					dataTable2,
					dataTable3,
					dataTable4
				}, new string[]
				{
					dataTable.TableName,
					dataTable2.TableName,
					dataTable3.TableName,
					dataTable4.TableName
				});
			}
			finally
			{
				if (dataTable != null)
				{
					dataTable.Dispose();
				}
				if (dataTable2 != null)
				{
					dataTable2.Dispose();
				}
				if (dataTable3 != null)
				{
					dataTable3.Dispose();
				}
				if (dataTable4 != null)
				{
					dataTable4.Dispose();
				}
			}
		}

		/// <exception cref="DbException">Database error.</exception>
#pragma warning disable CA1822 // Mark members as static
		private IDictionary<IBaseAclInfo, Guid> ProcessBaseAcl(HashSet20<IBaseAclInfo> inBaseAcls, int sessionId, HashSet20<Guid> unprocessedBaseAcls)
#pragma warning restore CA1822 // Mark members as static
		{
			// Combined result for all batches, using the same type-and-string comparer as the
			// input set.
			IDictionary<IBaseAclInfo, Guid> dictionary = new Dictionary<IBaseAclInfo, Guid>(new BaseAclInfoEqualityComparer());
			List<IBaseAclInfo> list = new List<IBaseAclInfo>();
			int num = 0;
			IBaseAclInfo value;
			foreach (IBaseAclInfo current in inBaseAcls.Keys)
			{
				value = current;
				string baseAclString = value.BaseAclString;
				list.Add(value);
				// Size is estimated at two bytes per UTF-16 character, so a 60-character ACL
				// string adds 120.
				num += 2 * baseAclString.Length;
				// A batch closes at ConfSecurityAclBulkCount entries or at
				// ConfSecurityAclMaxBulkSize bytes. For example, 250 distinct ACLs with a count
				// limit of 100 give batches of 100 and 100 here, and the final 50 are handled
				// after the loop.
				if (list.Count >= _bulkLimits.ConfSecurityAclBulkCount || num >= _bulkLimits.ConfSecurityAclMaxBulkSize)
				{
					// The lookup returns Guids only for ACLs the database already has. Every other
					// ACL in the batch gets a fresh Guid below and is marked unprocessed.
					IDictionary<IBaseAclInfo, Guid> objectIds = this.DB_WriteDistinctBaseAcls(list, sessionId);
					foreach (IBaseAclInfo current2 in list)
					{
						if (!objectIds.ContainsKey(current2))
						{
							Guid guid = Guid.NewGuid();
							objectIds.Add(current2, guid);
							unprocessedBaseAcls.Put(guid);
						}
					}
					foreach (KeyValuePair<IBaseAclInfo, Guid> current3 in objectIds)
					{
						dictionary.Add(current3.Key, current3.Value);
					}
					// Saves only this batch's new ACL texts. Guids from earlier batches remain in
					// the unprocessed set, but only this batch's map is iterated.
					BulkWriteConfSecurityACLs(objectIds, unprocessedBaseAcls, sessionId);
					list.Clear();
					num = 0;
				}
			}
			// Handles the last, partial batch. With an empty input nothing is sent to the database
			// and an empty map is returned.
			if (list.Count > 0)
			{
				IDictionary<IBaseAclInfo, Guid> objectIds2 = this.DB_WriteDistinctBaseAcls(list, sessionId);
				foreach (IBaseAclInfo current4 in list)
				{
					if (!objectIds2.ContainsKey(current4))
					{
						Guid guid2 = Guid.NewGuid();
						objectIds2.Add(current4, guid2);
						unprocessedBaseAcls.Put(guid2);
					}
				}
				foreach (KeyValuePair<IBaseAclInfo, Guid> current5 in objectIds2)
				{
					dictionary.Add(current5.Key, current5.Value);
				}
				BulkWriteConfSecurityACLs(objectIds2, unprocessedBaseAcls, sessionId);
				list.Clear();
			}
			return dictionary;
		}

		/// <exception cref="InsufficientMemoryException">Not enough free memory for operation.</exception>
		/// <exception cref="TimeoutException">Temporary database container initialize timeout.</exception>
		/// <exception cref="UnauthorizedAccessException">Unauthorized database access.</exception>
		/// <exception cref="DbException">Database error.</exception>
		private void BulkWriteConfSecurityACLs(IDictionary<IBaseAclInfo, Guid> objAclToId, HashSet20<Guid> unprocessedBaseAcls, int sessionId)
		{
			using (DataTable dataTable = CreateTable(TableNumber.ConfSecurityACL))
			{
				foreach (KeyValuePair<IBaseAclInfo, Guid> dictionaryEnumerator in objAclToId)
				{
					var val = dictionaryEnumerator.Value;
					// Guids that came from the database are skipped, so only new ACL texts are
					// inserted.
					if (!unprocessedBaseAcls.Contains(val))
					{
						continue;
					}
					var key = dictionaryEnumerator.Key;
					WriteBaseAclInfo(dataTable, val, sessionId, key.AclType, key.BaseAclString);
				}
				// Skips the save when every ACL in the batch was already known.
				if (dataTable.Rows.Count > 0)
				{
					SaveTable(dataTable, dataTable.TableName);
				}
			}
		}

		/// <exception cref="InsufficientMemoryException">Not enough free memory for operation.</exception>
		/// <exception cref="TimeoutException">Temporary database container initialize timeout.</exception>
		/// <exception cref="UnauthorizedAccessException">Unauthorized database access.</exception>
		/// <exception cref="DbException">Database error.</exception>
		private void WriteBaseAcl(DataTable confSecurityTable, Guid aclId, int sessionId, IEnumerable<IConfRepSecurityEntry> securityEntries, int securityEntryBulkCount)
		{
			foreach (IConfRepSecurityEntry securityEntry in securityEntries)
			{
				WriteBaseAclEntry(confSecurityTable, aclId, sessionId, securityEntry);
				// When the table reaches securityEntryBulkCount rows it is saved and emptied,
				// which keeps memory bounded. The remainder is saved with the other three tables
				// at the end of the package. Clearing after each save also stops the row tally
				// from counting the same rows twice.
				if (confSecurityTable.Rows.Count >= securityEntryBulkCount)
				{
					SaveTable(confSecurityTable, confSecurityTable.TableName);
					confSecurityTable.Clear();
				}
			}
		}

		/// <exception cref="InsufficientMemoryException">Not enough free memory for operation.</exception>
		/// <exception cref="TimeoutException">Temporary database container initialize timeout.</exception>
		/// <exception cref="UnauthorizedAccessException">Unauthorized database access.</exception>
		/// <exception cref="DbException">Database error.</exception>
		private void SaveTable(DataTable dataTable, string tableName)
		{
			SaveTables(new DataTable[]
			{
				dataTable
			}, new string[]
			{
				tableName
			});
		}

		/// <exception cref="InsufficientMemoryException">Not enough free memory for operation.</exception>
		/// <exception cref="TimeoutException">Temporary database container initialize timeout.</exception>
		/// <exception cref="UnauthorizedAccessException">Unauthorized database access.</exception>
		/// <exception cref="DbException">Database error.</exception>
		private void SaveTables(DataTable[] tables, string[] tableNames)
		{
			// The impersonation context covers only the bulk save; the row tally below runs after
			// the context is disposed.
			using (this._impersonationContextProvider.GetImpersonationContext())
			{
				this._db.BulkSave(tables, tableNames, this._commandTimeout);
			}
			// Reached only when BulkSave returns, so a failed save is not counted. For example,
			// two saves of ConfObjectsTemp with 400 and 600 rows leave a total of 1000.
			for (int i = 0; i < tableNames.Length; i++)
			{
				string key = tableNames[i];
				long value;
				if (!_tableRows.ContainsKey(key))
				{
					Dictionary<string, long> tableRows = this._tableRows;
					string key2 = key;
					value = (long)tables[i].Rows.Count;
					tableRows[key2] = value;
				}
				else
				{
					Dictionary<string, long> tableRows2 = this._tableRows;
					string key3 = key;
					value = (long)tables[i].Rows.Count;
					tableRows2[key3] = tableRows2[key3] + value;
				}
			}
		}

		/// <exception cref="InvalidOperationException">This object does not initialized</exception>
		private void CheckState()
		{
			// -1 is the tracker's initial value and it also stays after a failed initialization,
			// so both cases are refused.
			if (this._objectsBulkIdTracker.SessionId == -1)
			{
				throw new InvalidOperationException("This object does not initialized");
			}
		}

		private void PrepareBulk()
		{
			_bulkInit.InitBulkOperation();
		}

		public void EndBulk()
		{
		}

		/// <summary>
		/// Runs the ConfObjectsNested_Build stored procedure for the current session on its own
		/// SqlConnection, not through the database operator. Items still queued are not in the
		/// database yet, so the procedure sees only flushed objects.
		/// </summary>
		public void BuildNestedSets()
		{
			CheckState();
			using (_impersonationContextProvider.GetImpersonationContext())
			{
				using (SqlConnection sqlConnection = new SqlConnection(_connectionString))
				{
					((IOpenConnectionOperation)new TimeoutOpenSqlConnection(sqlConnection)).Open();
					// The command and its parameter come from the provider factory, while the
					// connection is a SqlConnection opened through TimeoutOpenSqlConnection.
					DbProviderFactory factory = DbProviderFactories.GetFactory(SCMLib.StateInTime.StateInTimeUpload.SQLProvider.sProvider);
					using (DbCommand command = factory.CreateCommand())
					{
						command.Connection = sqlConnection;
						command.CommandText = "ConfObjectsNested_Build";
						command.CommandType = CommandType.StoredProcedure;
						command.CommandTimeout = _commandTimeout;
						DbParameter dbParameter = factory.CreateParameter();
						dbParameter.ParameterName = "@SessionId";
						dbParameter.DbType = DbType.Int32;
						dbParameter.Direction = ParameterDirection.Input;
						dbParameter.Value = _objectsBulkIdTracker.SessionId;
						command.Parameters.Add(dbParameter);
						command.ExecuteNonQuery();
					}
				}
			}
		}

		/// <exception cref="InsufficientMemoryException">Not enough free memory for operation.</exception>
		/// <exception cref="TimeoutException">Temporary database container initialize timeout.</exception>
		/// <exception cref="UnauthorizedAccessException">Unauthorized database access.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Database session initialization failed.</exception>
		/// <exception cref="DbException">Database error.</exception>
		public IConfRepSession InitializeSession(DateTime sessionDate, bool zeroSession)
		{
			// Resetting to -1 makes the first Write return 0 and the first property value get id 0
			// in the new session.
			_objectsBulkIdTracker.ObjectId = -1;
			_objectsBulkIdTracker.ObjectValueId = -1;
			using (this._impersonationContextProvider.GetImpersonationContext())
			{
				this._objectsBulkIdTracker.SessionId = this._db.AddSessionReturnId(new ConfRepSession
				{
					SessionDate = sessionDate,
					ZeroSession = zeroSession,
				}, this._computerName, this._databaseProductCode, this._sessionGuid);
			}
			// When the operator returns -1, SessionId is left at -1, so later flushes also fail in
			// CheckState.
			if (this._objectsBulkIdTracker.SessionId == -1)
			{
				throw new ArgumentOutOfRangeException("sessionInfo", Resources.TheDatabaseSessionInitializationFailed);
			}
			return new ConfRepSession
			{
				SessionDate = sessionDate,
				SessionId = this._objectsBulkIdTracker.SessionId,
				ZeroSession = zeroSession,
			};
		}

		/// <exception cref="InsufficientMemoryException">Not enough free memory for operation.</exception>
		/// <exception cref="TimeoutException">Temporary database container initialize timeout.</exception>
		/// <exception cref="UnauthorizedAccessException">Unauthorized database access.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Database session initialization failed.</exception>
		/// <exception cref="DatabaseIdExceededException">Zero session too big.</exception>
		/// <exception cref="OverflowException"/>
		/// <exception cref="DbException">Database error.</exception>
		public IConfRepSession InitializeZeroSessionIncrementalUpdate(DateTime sessionDate)
		{
			// Loads the existing zero session and the highest ObjectId and ObjectValueId already
			// stored, so new ids continue after them.
			using (this._impersonationContextProvider.GetImpersonationContext())
			{
				this._objectsBulkIdTracker.SessionId = this._db.GetZeroSessionId(this._computerName, this._databaseProductCode, this._sessionGuid);
				this._objectsBulkIdTracker.ObjectId = this._db.GetObjectsMaxIds(this._objectsBulkIdTracker.SessionId);
				this._objectsBulkIdTracker.ObjectValueId = this._db.GetPropertyValuesMaxIds(this._objectsBulkIdTracker.SessionId);
			}
			// With no zero session, a new one is created instead. That resets both counters to -1
			// and skips the id limit check.
			if (this._objectsBulkIdTracker.SessionId == -1)
			{
				return InitializeSession(sessionDate, true);
			}
			// The limit is checked only here; Write does not compare new ids against it.
			CheckZeroSessionObjectIdsLimits();
			return new ConfRepSession
			{
				SessionDate = sessionDate,
				SessionId = this._objectsBulkIdTracker.SessionId,
				ZeroSession = true,
			};
		}
		/// <exception cref="InsufficientMemoryException">Not enough free memory for operation.</exception>
		/// <exception cref="TimeoutException">Temporary database container initialize timeout.</exception>
		/// <exception cref="UnauthorizedAccessException">Unauthorized database access.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Database session initialization failed.</exception>
		/// <exception cref="DbException">Database error.</exception>
		public IConfRepSession InitializeZeroSessionIncrementalReupload()
		{
			// Unlike the incremental update, both counters restart at -1 inside the existing zero
			// session, and the returned session carries no SessionDate.
			this._objectsBulkIdTracker.ObjectId = -1;
			this._objectsBulkIdTracker.ObjectValueId = -1;
			using (this._impersonationContextProvider.GetImpersonationContext())
			{
				this._objectsBulkIdTracker.SessionId = this._db.GetZeroSessionId(this._computerName, this._databaseProductCode, this._sessionGuid);
			}
			if (this._objectsBulkIdTracker.SessionId == -1)
			{
				throw new ArgumentOutOfRangeException("sessionInfo", Resources.TheDatabaseSessionInitializationFailed);
			}
			return new ConfRepSession
			{
				SessionId = this._objectsBulkIdTracker.SessionId,
				ZeroSession = true,
			};
		}

		/// <exception cref="InvalidOperationException">This object does not initialized</exception>
		/// <exception cref="InsufficientMemoryException">Not enough free memory for operation.</exception>
		/// <exception cref="TimeoutException">Temporary database container initialize timeout.</exception>
		/// <exception cref="UnauthorizedAccessException">Unauthorized database access.</exception>
		/// <exception cref="DbException">Database error.</exception>
		public void UpdateSessionDateTime(DateTime sessionDate)
		{
			CheckState();
			using (this._impersonationContextProvider.GetImpersonationContext())
			{
				this._db.UpdateSessionDateTime(this._objectsBulkIdTracker.SessionId, sessionDate);
			}
		}

		/// <exception cref="ArgumentNullException"><paramref name="securityNames"/> is null.</exception>
		public void UpdateSecurityNames(IEnumerable<IConfRepSecurityName> securityNames)
		{
			if (securityNames == null)
			{
				throw new ArgumentNullException("securityNames");
			}
			using (this._impersonationContextProvider.GetImpersonationContext())
			{
				try
				{
					// Opens the operator's connection for the whole loop and closes it in finally,
					// even when a SID fails.
					this._db.OpenConnection();
					foreach (IConfRepSecurityName securityName in securityNames)
					{
						// Uppercases the SID on the caller's own object. The case-insensitive
						// cache would match either way, but the uppercased text is what gets
						// stored and sent.
						securityName.SID = securityName.SID.ToUpper(CultureInfo.InvariantCulture);
						// A SID already cached is skipped, so each SID is inserted at most once
						// per instance.
						if (this._securityNames.ContainsKey(securityName.SID))
						{
							continue;
						}
						// SecurityIdentifier's constructor throws ArgumentException for text that
						// is not a valid SID string. That ends the loop, with earlier SIDs already
						// added.
						int num = this._db.AddSecurityNameReturnId(new SecurityIdentifier(securityName.SID), securityName.Name, (int)securityName.Type);
						this._securityNames.Add(securityName.SID, num);
					}
				}
				finally
				{
					this._db.CloseConnection();
				}
			}
		}

		/// <exception cref="ArgumentOutOfRangeException">The value of '<paramref name="type"/>' is invalid.</exception>
		/// <exception cref="InsufficientMemoryException">Not enough free memory for operation.</exception>
		private static DataTable CreateTable(TableNumber type)
		{
			// Builds an empty table whose name and columns are what BulkSave receives. Every
			// schema is case-sensitive and uses the invariant culture, and an unknown value throws
			// ArgumentOutOfRangeException.
			if (type == TableNumber.ConfObjects)
			{
				DataTable dataTable = new DataTable("ConfObjectsTemp")
				{
					CaseSensitive = true,
					Locale = CultureInfo.InvariantCulture,
				};
				dataTable.Columns.Add("ObjectId", typeof(int));
				dataTable.Columns.Add("SessionId", typeof(int));
				dataTable.Columns.Add("ObjectTypeId", typeof(int));
				dataTable.Columns.Add("ObjectGUID", typeof(string));
				dataTable.Columns.Add("ObjectName", typeof(string));
				dataTable.Columns.Add("ObjectPath", typeof(string));
				dataTable.Columns.Add("ObjectSid", typeof(string));
				dataTable.Columns.Add("ObjectComputerId", typeof(int));
				dataTable.Columns.Add("ItemParentId", typeof(int));
				dataTable.Columns.Add("InheritedFrom", typeof(int));
				dataTable.Columns.Add("ItemLastSessionId", typeof(int));
				dataTable.Columns.Add("ItemNameId", typeof(int));
				dataTable.Columns.Add("Hidden", typeof(int));
				return dataTable;
			}
			if (type == TableNumber.ConfPropertyValues)
			{
				DataTable dataTable2 = new DataTable("ConfPropertyValuesTemp")
				{
					CaseSensitive = true,
					Locale = CultureInfo.InvariantCulture,
					Columns = 
					{
						{
							"PropertyValueId",
							typeof(int)
						},
						{
							"ObjectPropertyId",
							typeof(int)
						},
						{
							"ObjectId",
							typeof(int)
						},
						{
							"SessionId",
							typeof(int)
						},
						{
							"Value",
							typeof(string)
						},
						{
							"UnicodeValue",
							typeof(int)
						}
					}
				};
				return dataTable2;
			}
			if (type == TableNumber.ConfSecurityACL)
			{
				DataTable dataTable3 = new DataTable("ConfSecurityACLTemp")
				{
					CaseSensitive = true,
					Locale = CultureInfo.InvariantCulture,
					Columns = 
					{
						{
							"BaseAclObjectId",
							typeof(Guid)
						},
						{
							"SessionId",
							typeof(int)
						},
						{
							"ACLTypeId",
							typeof(int)
						},
						{
							"BaseAcl",
							typeof(string)
						}
					}
				};
				return dataTable3;
			}
			if (type == TableNumber.ConfSecurityObjects)
			{
				DataTable dataTable4 = new DataTable("ConfSecurityObjectsTemp")
				{
					CaseSensitive = true,
					Locale = CultureInfo.InvariantCulture,
					Columns = 
					{
						{
							"ObjectId",
							typeof(int)
						},
						{
							"BaseAclObjectId",
							typeof(Guid)
						},
						{
							"SessionId",
							typeof(int)
						},
						{
							"Inherit",
							typeof(bool)
						}
					}
				};
				return dataTable4;
			}
			if (type == TableNumber.ConfSecurity)
			{
				DataTable dataTable5 = new DataTable("ConfSecurityTemp")
				{
					CaseSensitive = true,
					Locale = CultureInfo.InvariantCulture,
					Columns = 
					{
						{
							"SecurityNameId",
							typeof(int)
						},
						{
							"BaseAclObjectId",
							typeof(Guid)
						},
						{
							"SessionId",
							typeof(int)
						},
						{
							"PropertyFlagValue",
							typeof(int)
						},
						{
							"ObjectId",
							typeof(Guid)
						},
						{
							"Calculated",
							typeof(bool)
						},
						{
							"EntryType",
							typeof(int)
						}
					}
				};
				return dataTable5;
			}
			// Used only by DB_WriteDistinctBaseAcls, which renames it to the generated temporary
			// table name before saving.
			if (type == TableNumber.ConfSecurityTempBaseACL)
			{
				DataTable dataTable6 = new DataTable("ConfSecurityTempBaseACL")
				{
					CaseSensitive = true,
					Locale = CultureInfo.InvariantCulture,
					Columns = 
					{
						{
							"BaseAcl",
							typeof(string)
						},
						{
							"ACLTypeId",
							typeof(int)
						}
					}
				};
				return dataTable6;
			}
			throw new ArgumentOutOfRangeException("type", type, null);
		}

		/// <summary>
		/// ItemParentId comes from the Write argument carried in ItemInfo.computer, with -1 giving
		/// DBNull. ObjectComputerId is set only for IConfRepComputerObject values. InheritedFrom
		/// and ItemLastSessionId are never set, so they stay DBNull.
		/// </summary>
		private void WriteObject(DataTable confObjectsTable, IConfRepObject2 value, int objectId, int parentId, int sessionId)
		{
			DataRow row = confObjectsTable.NewRow();
			row["ObjectId"] = objectId;
			row["ItemParentId"] = ((parentId == -1) ? DBNull.Value : ((object)parentId));
			row["SessionId"] = sessionId;
			row["ObjectGUID"] = value.ObjectGUID;
			row["ObjectName"] = value.ObjectName;
			row["ObjectPath"] = value.ObjectPath;
			// The type, computer and item-name lookups may each insert a database row on first
			// use, well before this table is bulk-saved.
			row["ObjectTypeId"] = WriteObjectType(value.ObjectType);
			row["ObjectSid"] = value.ObjectSid;
			IConfRepComputerObject confRepComputerObject = value as IConfRepComputerObject;
			if (confRepComputerObject != null)
			{
				row["ObjectComputerId"] = WriteComputer(confRepComputerObject.ComputerName, sessionId);
			}
			row["ItemNameId"] = WriteObjectCollectionItemName(value.Item.Name);
			row["Hidden"] = value.Hidden;
			confObjectsTable.Rows.Add(row);
		}

		/// <summary>
		/// PropertyValueId is the counter value chosen in ProcessBulkPackage. ObjectPropertyId is
		/// looked up, or inserted, before the row is created.
		/// </summary>
		private void WriteObjectProperty(DataTable confPropertyValuesTable, IConfRepObjectPropertyValue value, int propertyValueId, int objectId, int sessionId)
		{
			int propertyId = WriteObjectPropertyName(value.ObjectProperty);
			DataRow row = confPropertyValuesTable.NewRow();
			row["ObjectId"] = objectId;
			row["ObjectPropertyId"] = propertyId;
			row["SessionId"] = sessionId;
			row["PropertyValueId"] = propertyValueId;
			row["Value"] = value.Value;
			row["UnicodeValue"] = (value.ObjectProperty.IsSingleValued ? 0 : 1);
			confPropertyValuesTable.Rows.Add(row);
		}

		/// <summary>
		/// The sacl parameter receives the base ACL string of any ACL type, not only SACLs.
		/// </summary>
		private static void WriteBaseAclInfo(DataTable confSecurityAclTable, Guid aclId, int sessionId, ConfRepACLType type, string sacl)
		{
			DataRow row = confSecurityAclTable.NewRow();
			row["BaseAclObjectId"] = aclId;
			row["SessionId"] = sessionId;
			row["ACLTypeId"] = (int)type;
			row["BaseAcl"] = sacl;
			confSecurityAclTable.Rows.Add(row);
		}

		private void WriteBaseAclEntry(DataTable confSecurityTable, Guid aclId, int sessionId, IConfRepSecurityEntry securityEntry)
		{
			DataRow row = confSecurityTable.NewRow();
			// An unknown SID is registered on the spot through WriteSecurityName, which opens and
			// closes the operator's connection while the package is being built.
			row["SecurityNameId"] = WriteSecurityName(securityEntry.SecurityPrincipal.SID.Value, true);
			row["BaseAclObjectId"] = aclId;
			row["SessionId"] = sessionId;
			row["PropertyFlagValue"] = securityEntry.PropertyFlagValue;
			// The Guid ObjectId column is always left as DBNull here.
			row["ObjectId"] = DBNull.Value;
			row["Calculated"] = securityEntry.Calculated;
			row["EntryType"] = securityEntry.Type;
			confSecurityTable.Rows.Add(row);
		}

		/// <summary>
		/// Writes one link row per object and ACL kind, so an object with a DACL, a SACL and a
		/// share-level DACL gets up to three rows.
		/// </summary>
		private static void WriteObjectSecurity(DataTable objectsTable, int objectId, Guid aclId, int sessionId, bool inherit)
		{
			DataRow row = objectsTable.NewRow();
			row["ObjectId"] = objectId;
			row["BaseAclObjectId"] = aclId;
			row["SessionId"] = sessionId;
			row["Inherit"] = inherit;
			objectsTable.Rows.Add(row);
		}

		/// <exception cref="OverflowException"></exception>
		/// <exception cref="DbException">Database error.</exception>
		private int WriteObjectType(string value)
		{
			// On a cache miss, the type is inserted under impersonation and the returned id is
			// cached. The same name with different case becomes a separate entry.
			if (!this._objectTypes.ContainsKey(value))
			{
				int typeId;
				using (this._impersonationContextProvider.GetImpersonationContext())
				{
					typeId = this._db.AddObjectTypeReturnId(value);
				}
				this._objectTypes.Add(value, typeId);
			}
			return this._objectTypes[value];
		}

		/// <exception cref="DbException">Database error.</exception>
		private int WriteObjectPropertyName(IConfRepObjectProperty value)
		{
			// Inserts both the original and the display name the first time an original name is
			// seen. Later calls with that original name return the cached id even if
			// ObjectPropertyName differs.
			if (!_objectproperties.ContainsKey(value.ObjectOriginalPropertyName))
			{
				int num;
				using (_impersonationContextProvider.GetImpersonationContext())
				{
					num = _db.AddObjectPropertyReturnId(value.ObjectOriginalPropertyName, value.ObjectPropertyName);
				}
				_objectproperties.Add(value.ObjectOriginalPropertyName, new ConfObjectPopertyRow(num, value.ObjectOriginalPropertyName, value.ObjectPropertyName));
			}
			return _objectproperties[value.ObjectOriginalPropertyName].propertyValueId;
		}

		/// <exception cref="OverflowException"></exception>
		/// <exception cref="DbException">Database error.</exception>
		/// <exception cref="InvalidOperationException"><paramref name="retry"/> is <see langword="false"/> while <paramref name="sid"/> is not found.</exception>
		private int WriteSecurityName(string sid, bool retry)
		{
			if (this._securityNames.ContainsKey(sid))
			{
				return this._securityNames[sid];
			}
			// On a miss with retry set, the SID is registered as a User whose name is the SID
			// text, then looked up once more with retry cleared, so recursion stops after one
			// level. If the SID is still absent, an InvalidOperationException is thrown.
			if (retry)
			{
				UpdateSecurityNames(new IConfRepSecurityName[]
				{
					new ConfRepSecurtyName
					{
						Name = sid,
						SID = sid,
						Type = ConfRepSecurityNameType.User
					}
				});
				return WriteSecurityName(sid, false);
			}
			throw new InvalidOperationException(Funcs.CurrentCultureFormatter("Unable to find security name by SID = {0}", new object[]
			{
				sid
			}));
		}

		/// <exception cref="OverflowException"></exception>
		/// <exception cref="DbException">Database error.</exception>
		private int WriteComputer(string value, int sessionId)
		{
			// The session id is sent only when a computer name is first seen; after that the
			// cached id is reused.
			if (!this._objectsComputerIds.ContainsKey(value))
			{
				int value2;
				using (this._impersonationContextProvider.GetImpersonationContext())
				{
					value2 = this._db.AddObjectComputerReturnId(value, sessionId);
				}
				this._objectsComputerIds.Add(value, value2);
			}
			return this._objectsComputerIds[value];
		}

		/// <exception cref="OverflowException"></exception>
		/// <exception cref="DbException">Database error.</exception>
		private int WriteObjectCollectionItemName(string value)
		{
			// New item names are stored against the current tracker SessionId.
			// SwitchObjectsHiddenState also goes through here, so an unknown item name passed
			// there gets inserted.
			if (!this._itemIds.ContainsKey(value))
			{
				int value2;
				using (this._impersonationContextProvider.GetImpersonationContext())
				{
					value2 = this._db.AddItem(value, this._objectsBulkIdTracker.SessionId);
				}
				this._itemIds.Add(value, value2);
			}
			return this._itemIds[value];
		}

		/// <exception cref="DbException">Database error.</exception>
		private IDictionary<IBaseAclInfo, Guid> DB_WriteDistinctBaseAcls(ICollection<IBaseAclInfo> baseAcls, int sessionId)
		{
			Dictionary<IBaseAclInfo, Guid> resultingDictionary = new Dictionary<IBaseAclInfo, Guid>();
			// Deduplicates the batch with the type-and-string comparer before it is sent.
			HashSet20<IBaseAclInfo> hashSet20 = new HashSet20<IBaseAclInfo>(new BaseAclInfoEqualityComparer());
			hashSet20.Put(baseAcls);
			string text = null;
			ImpersonationContext impersonationContext = null;
			try
			{
				DataTable resultingTable;
				using (DataTable dataTable = CreateTable(TableNumber.ConfSecurityTempBaseACL))
				{
					FillConfSecurityTempBaseACLTable(dataTable, hashSet20.Keys);
					// The impersonation context is taken once and kept until the temporary table
					// has been dropped, so create, save, read and drop all run under the same
					// identity.
					impersonationContext = this._impersonationContextProvider.GetImpersonationContext();
					// The name is set before the table is created, so finally attempts the drop
					// whenever a name exists, even if creation or the save failed.
					text = this.GetTempTableName();
					this._db.CreateTableBaseACL(text);
					// Renaming the DataTable makes it match the temporary table it is saved into.
					dataTable.TableName = text;
					// This save uses the timeout read from TimeoutRegistryReader, not
					// _commandTimeout.
					int commandTimeout = new TimeoutRegistryReader().OperationTimeout;
					this._db.BulkSave(new DataTable[] {
						dataTable
					}, new string[] {
						text
					}, commandTimeout);
				}
				// Reads the ACL rows back from the database; the session id is passed as
				// invariant-culture text.
				resultingTable = this._db.ReadConfSecurityTempBaseACL(text, sessionId.ToString(CultureInfo.InvariantCulture));
				if (resultingTable != null)
				{
					foreach (DataRow dataRow in resultingTable.Rows)
					{
						// Columns 0, 1 and 2 are read as the Guid, the ACL string and the ACL
						// type. The rebuilt key goes through Get on the batch set, and a later row
						// for the same key overwrites an earlier one.
						resultingDictionary[hashSet20.Get(new BaseAclInfo((ConfRepACLType)dataRow[2], dataRow[1].ToString()))] = (Guid)dataRow[0];
					}
				}
			}
			finally
			{
				if (!string.IsNullOrEmpty(text))
				{
					this._db.DropTempTable(text);
				}
				if (impersonationContext != null)
				{
					impersonationContext.Dispose();
				}
			}
			// ACLs without a returned row are absent from the result, and ProcessBaseAcl gives
			// them new Guids.
			return resultingDictionary;
		}

		/// <exception cref="InsufficientMemoryException">Not enough free memory for operation.</exception>
		private static void FillConfSecurityTempBaseACLTable(DataTable tempDataTable, IEnumerable<IBaseAclInfo> baseAclDistinctCollection)
		{
			foreach (IBaseAclInfo current in baseAclDistinctCollection)
			{
				DataRow row = tempDataTable.NewRow();
				row["BaseAcl"] = current.BaseAclString;
				row["ACLTypeId"] = current.AclType;
				tempDataTable.Rows.Add(row);
			}
		}

		private string GetTempTableName()
		{
			// The leading # makes this a SQL Server local temporary table. The session Guid, the
			// UTC ticks written as at least eight hex digits, and the managed thread id make names
			// differ between sessions, moments and threads.
			return Funcs.Formatter("#T_{0}_{1:x8}_{2}", new object[]
			{
				this._sessionGuid.ToString("N"),
				DateTime.UtcNow.Ticks,
				Thread.CurrentThread.ManagedThreadId
			});
		}

		/// <exception cref="InsufficientMemoryException">Not enough free memory for operation.</exception>
		/// <exception cref="TimeoutException">Temporary database container initialize timeout.</exception>
		/// <exception cref="UnauthorizedAccessException">Unauthorized database access.</exception>
		/// <exception cref="DbException">Database error.</exception>
		public void DeleteZeroSession()
		{
			using (this._impersonationContextProvider.GetImpersonationContext())
			{
				this._db.DeleteZeroSession(this._computerName, this._databaseProductCode, this._sessionGuid);
			}
		}

		/// <exception cref="InsufficientMemoryException">Not enough free memory for operation.</exception>
		/// <exception cref="TimeoutException">Temporary database container initialize timeout.</exception>
		/// <exception cref="UnauthorizedAccessException">Unauthorized database access.</exception>
		/// <exception cref="DbException">Database error.</exception>
		public void DeleteSession(IConfRepSession sessionInfo)
		{
			using (this._impersonationContextProvider.GetImpersonationContext())
			{
				this._db.DeleteSession(sessionInfo, false, this._computerName, this._databaseProductCode, this._sessionGuid);
			}
		}

		/// <exception cref="InsufficientMemoryException">Not enough free memory for operation.</exception>
		/// <exception cref="TimeoutException">Temporary database container initialize timeout.</exception>
		/// <exception cref="UnauthorizedAccessException">Unauthorized database access.</exception>
		/// <exception cref="DbException">Database error.</exception>
		public void UpdateSessionNames()
		{
			using (this._impersonationContextProvider.GetImpersonationContext())
			{
				this._db.UpdateSessionsNames(this._computerName, this._sessionGuid);
			}
		}

		/// <exception cref="InvalidOperationException">This object does not initialized</exception>
		/// <exception cref="InsufficientMemoryException">Not enough free memory for operation.</exception>
		/// <exception cref="TimeoutException">Temporary database container initialize timeout.</exception>
		/// <exception cref="UnauthorizedAccessException">Unauthorized database access.</exception>
		/// <exception cref="DbException">Database error.</exception>
		public IEnumerable<string> DeleteOldItems(string[] itemUsedList)
		{
			CheckState();

			List<string> list = new List<string>();
			using (this._impersonationContextProvider.GetImpersonationContext())
			{
				// Deletes every item name of the current session that is not in itemUsedList,
				// comparing case-insensitively, and returns the deleted names. For example, items
				// {1:"Users", 2:"Groups"} with the list ["users"] delete only item 2 and return
				// ["Groups"].
				foreach (KeyValuePair<int, string> item in this._db.GetSessionItems(this._objectsBulkIdTracker.SessionId).Where<KeyValuePair<int, string>>(
					k => !itemUsedList.Contains(k.Value, StringComparer.OrdinalIgnoreCase)
				))
				{
					this._db.DeleteItemName(item.Key);
					list.Add(item.Value);
				}
			}
			return list;
		}
		/// <exception cref="InsufficientMemoryException">Not enough free memory for operation.</exception>
		/// <exception cref="TimeoutException">Temporary database container initialize timeout.</exception>
		/// <exception cref="UnauthorizedAccessException">Unauthorized database access.</exception>
		/// <exception cref="DbException">Database error.</exception>
		public DateTime GetZeroSessionDateTime()
		{
			DateTime result;
			using (this._impersonationContextProvider.GetImpersonationContext())
			{
				DateTime zeroSessionDateTime = this._db.GetZeroSessionDateTime(this._computerName, this._databaseProductCode, this._sessionGuid);
				result = zeroSessionDateTime;
			}
			return result;
		}
		/// <exception cref="InsufficientMemoryException">Not enough free memory for operation.</exception>
		/// <exception cref="TimeoutException">Temporary database container initialize timeout.</exception>
		/// <exception cref="UnauthorizedAccessException">Unauthorized database access.</exception>
		/// <exception cref="DbException">Database error.</exception>
		public IEnumerable<IConfRepSession> GetAvailableSessionCollection()
		{
			IEnumerable<IConfRepSession> result;
			using (this._impersonationContextProvider.GetImpersonationContext())
			{
				List<IConfRepSession> availableSessions = this._db.GetAvailableSessions(this._computerName, this._databaseProductCode, this._sessionGuid);
				result = availableSessions;
			}
			return result;
		}

		/// <exception cref="InvalidOperationException">This object does not initialized</exception>
		/// <exception cref="InsufficientMemoryException">Not enough free memory for operation.</exception>
		/// <exception cref="TimeoutException">Temporary database container initialize timeout.</exception>
		/// <exception cref="UnauthorizedAccessException">Unauthorized database access.</exception>
		/// <exception cref="DbException">Database error.</exception>
		public void SwitchObjectsHiddenState(string objectName, string state)
		{
			CheckState();

			using (this._impersonationContextProvider.GetImpersonationContext())
			{
				// The item id is resolved inside the outer impersonation context.
				// WriteObjectCollectionItemName opens a nested context when it has to insert.
				this._db.SwitchConfObjects(this._objectsBulkIdTracker.SessionId, WriteObjectCollectionItemName(objectName), state);
			}
		}

		/// <exception cref="InvalidOperationException">This object does not initialized</exception>
		/// <exception cref="InsufficientMemoryException">Not enough free memory for operation.</exception>
		/// <exception cref="TimeoutException">Temporary database container initialize timeout.</exception>
		/// <exception cref="UnauthorizedAccessException">Unauthorized database access.</exception>
		/// <exception cref="DbException">Database error.</exception>
		public void DeleteHiddenObjects()
		{
			CheckState();

			using (this._impersonationContextProvider.GetImpersonationContext())
			{
				this._db.DeleteHiddenConfObjects(this._objectsBulkIdTracker.SessionId);
			}
		}

		public int GetDbVersion()
		{
			int result;
			using (this._impersonationContextProvider.GetImpersonationContext())
			{
				int dbVersion = this._db.GetDbVersion();
				result = dbVersion;
			}
			return result;
		}

		public void OptimizeDatabase()
		{
			using (this._impersonationContextProvider.GetImpersonationContext())
			{
				this._db.OptimizeDatabase();
			}
		}

		/// <exception cref="DatabaseIdExceededException">Zero session too big.</exception>
		/// <exception cref="OverflowException"/>
		private void CheckZeroSessionObjectIdsLimits()
		{
			// A negative limit disables the check; otherwise, reaching the limit is enough. With a
			// limit of 1000000, a stored maximum of 1000000 throws and 999999 passes. ObjectId is
			// checked before ObjectValueId, so only the first counter over the limit is reported.
			if (this._databaseIdLowerThreshold >= 0)
			{
				BulkIdTracker objectsBulkIdTracker = this._objectsBulkIdTracker;
				int objectId = 
				objectsBulkIdTracker.ObjectId;

				if (objectId >= this._databaseIdLowerThreshold)
				{
					throw new DatabaseIdExceededException(this._objectsBulkIdTracker.ObjectId, this._databaseIdLowerThreshold, "ObjectId");
				}
				BulkIdTracker objectsBulkIdTracker2 = this._objectsBulkIdTracker;
				int objectId2 = 
				objectsBulkIdTracker2.ObjectValueId;

				if (objectId2 >= this._databaseIdLowerThreshold)
				{
					throw new DatabaseIdExceededException(this._objectsBulkIdTracker.ObjectValueId, this._databaseIdLowerThreshold, "ObjectValueId");
				}
			}
		}

		public void Dispose()
		{
#pragma warning disable CA1816 // Dispose methods should call SuppressFinalize
			this.Dispose(true);
#pragma warning restore CA1816 // Dispose methods should call SuppressFinalize
			GC.SuppressFinalize(this);
			
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		/// <param name="disposing">
		/// <b>true</b> for the both managed and unmanaged resources; <b>false</b> only for the unmanaged
		/// </param>
		protected virtual void Dispose(bool disposing)
		{
			// Closes the operator's connection and disposes the impersonation provider passed to
			// the constructor, so that provider is treated as owned by this instance. Queued items
			// are not flushed.
			if (!disposing)
				return;
			if (this._db != null)
			{
				this._db.CloseConnection();
			}
			if (this._impersonationContextProvider != null)
			{
				this._impersonationContextProvider.Dispose();
			}
		}

		/// <summary>
		/// Compares <see cref="IBaseAclInfo"/> objects.
		/// </summary>
		private sealed class BaseAclInfoEqualityComparer : IEqualityComparer<IBaseAclInfo>
		{
			public bool Equals(IBaseAclInfo x, IBaseAclInfo y)
			{
				// Requires an exact ordinal string match and an equal ACL type. The hash XORs the
				// type value with AclStringHash, which agrees with Equals only if AclStringHash
				// follows ordinal string equality, as BaseAclInfo's does.
				return x.AclType == y.AclType && StringComparer.Ordinal.Equals(x.BaseAclString, y.BaseAclString);
			}

			public int GetHashCode(IBaseAclInfo obj)
			{
				return (int)obj.AclType ^ obj.AclStringHash;
			}
		}

		/// <summary>
		/// Holds information about <see cref="IBaseAclInfo"/> object.
		/// </summary>
		private sealed class BaseAclInfo : IBaseAclInfo
		{
			private readonly ConfRepACLType _type;

			private readonly string _sddl;

			private readonly int _hashCode;

			public BaseAclInfo(ConfRepACLType type, string sddl)
			{
				this._type = type;
				this._sddl = sddl;
				// The hash is computed once, since the stored string cannot change.
				this._hashCode = StringComparer.Ordinal.GetHashCode(sddl);
			}

			public string BaseAclString
			{
				get
				{
					return this._sddl;
				}
			}

			public ConfRepACLType AclType
			{
				get
				{
					return this._type;
				}
			}

			public int AclStringHash
			{
				get
				{
					return this._hashCode;
				}
			}

			public int Size
			{
				get
				{
					// Uses the same two-bytes-per-character estimate that ProcessBaseAcl applies
					// to its batch limit.
					return 2 * this._sddl.Length;
				}
			}
		}

		/// <summary>
		/// Tracks session, object and property value ids.
		/// </summary>
		private sealed class BulkIdTracker
		{
			/// <summary>
			/// For the session, -1 means uninitialized, which CheckState rejects. For the counters,
			/// -1 means no id has been issued yet, so the next one is 0.
			/// </summary>
			private int _sessionId = -1;

			private int _objectId = -1;

			private int _objectValueId = -1;

			public int SessionId
			{
				get
				{
					return this._sessionId;
				}
				set
				{
					this._sessionId = value;
				}
			}

			public int ObjectId
			{
				get
				{
					return this._objectId;
				}
				set
				{
					this._objectId = value;
				}
			}

			public int ObjectValueId
			{
				get
				{
					return this._objectValueId;
				}
				set
				{
					this._objectValueId = value;
				}
			}
		}

		private sealed class ItemInfo
		{
			internal IConfRepObjectValue2 itemValue;

			/// <summary>
			/// Object id issued by Write, or the caller's object id for WriteProperty items.
			/// </summary>
			internal int id;

			/// <summary>
			/// Second argument of Write; it goes to ItemParentId, with -1 becoming DBNull.
			/// </summary>
			internal int computer;
		}

		/// <summary>
		/// Selects a schema in CreateTable; ConfSecurityTempBaseACL is the shape of the temporary
		/// ACL lookup table.
		/// </summary>
		private enum TableNumber
		{
			ConfObjects,

			ConfPropertyValues,

			ConfSecurityACL,

			ConfSecurityObjects,

			ConfSecurity,

			ConfSecurityTempBaseACL
		}

		/// <summary>
		/// The constructor copies these values. The product code helps identify sessions,
		/// OperationTimeout becomes the command timeout, and MaxDatabaseIdValue becomes the id
		/// limit, where a negative value means no limit.
		/// </summary>
		internal struct Settings
		{
			public int DatabaseProductCode;

			public int OperationTimeout;

			public int MaxDatabaseIdValue;	
		}
	}
}
