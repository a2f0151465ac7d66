/*
 * Loads scanned configuration objects, their property values and their access control lists into
 * SQL Server in batches for one scan session. InitializeSession registers the session and resets
 * the id counters. Write buffers each object under a sequential id, and when a count or size limit
 * is reached, Flush turns the buffer into four DataTables that are bulk-copied in one call.
 * Distinct base ACLs are first matched against stored rows through a uniquely named global temp
 * table, and only ACLs not found there get a new Guid and have their text and security entries
 * written. Object types, property names, computer names and security names are cached, so each
 * name reaches the database once per instance, and every bulk copy updates per-table row counters
 * and raises BulkInsertEvent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Globalization;
using System.Threading;
using FSCRLib.Streams.Util;
using FSCRLib.Properties;
using sessioninterfaces.SRSConfigurationReporting;
using sessioninterfaces.SRSConfigurationReporting.DatabaseTables;
namespace FSCRLib.StaticReports.DataBase
{
    /// <summary>
    /// BulkDataManager implementation.
    /// </summary>
    public class BulkDataManager2 : IDisposable
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connectionString">Connection string to database</param>
        /// <param name="bIfZeroSession">Skip StartMoScanSessionStamp call if 
        /// data are loaded into the InitalizeSession method</param>
        /// <param name="operationTimeout">SQL query timeout</param>
        public BulkDataManager2(string connectionString, string normalMoName, Guid moId, bool bIfZeroSession, IImpersonationContextProvider iicp, int operationTimeout)
        {
            // _bIfZeroSession is only passed on to AddSessionReturnId in InitializeSession.
            _bIfZeroSession = bIfZeroSession;
            _NormalizedMOName = normalMoName;
            _moId = moId;
            _connectionString = connectionString;
            _impContextProvider = iicp;
            _operationTimeout = operationTimeout;

            // operator1 handles the session, lookup and temp-table calls; bulk copies in
            // WriteToDatabase open their own SqlConnection from the same connection string. No
            // connection is opened here, so BulkLimits and InitializeSession still have to run
            // before objects are written.
            operator1 = new DatabaseOperator(SQLProvider.sProvider, connectionString, operationTimeout);
        }

        private bool _bIfZeroSession = false;
        private string _NormalizedMOName;
        private Guid _moId;
        private string _connectionString;
        private int _operationTimeout;
        private IImpersonationContextProvider _impContextProvider;

        /// <summary>
        /// Batch limits read by Write, Flush and SaveBaseACLsToTableCache; they are assigned
        /// through BulkLimits and must be in place before the first Write.
        /// </summary>
        private SitImportOptions.BulkImportLimits settings;
        /// <summary>
        /// Running sum of Size over the buffered objects; Flush resets it to zero.
        /// </summary>
        private int size;

        internal SitImportOptions.BulkImportLimits BulkLimits
        {
            get
            {
                return this.settings;
            }
            set
            {
                this.settings = value;
            }
        }

        /// <summary>
        /// Rows bulk-copied so far, keyed by destination table name; WriteToDatabase adds to it
        /// after each copy.
        /// </summary>
        private Dictionary<string, long> dCounters = new Dictionary<string, long>();

        public IDictionary<string, long> TableRows
        {
            get
            {
                // Returns a copy, so callers can't change the counters, and later bulk copies
                // don't alter a snapshot already taken.
                return new Dictionary<string, long>(dCounters);
            }
        }

        public void Write(IConfRepObjectValue2 icrov2)
        {
            // -1 marks a root object: AddConfObjectRow stores it as a null ParentId.
            this.Write(icrov2, -1);
        }

        /// <summary>
        /// Objects waiting for the next Flush, each paired with the id Write gave it.
        /// </summary>
        private List<CovAndIds> buffer = new List<CovAndIds>();

        public int Write(IConfRepObjectValue2 icrov2, int parentId)
        {
            var cov = new CovAndIds()
            {
                cov = icrov2,
            };

            // Ids continue from msr.ConfObjectId, which InitializeSession sets to -1: the first
            // object gets 0 and the next gets 1, and numbering carries on across batches. An id
            // returned here can therefore be passed as parentId for a child written later, even
            // after the parent has been flushed.
            int confObjectId = msr.ConfObjectId + 1;
            msr.ConfObjectId = confObjectId;

            cov.confRepObjectId = msr.ConfObjectId;

            cov.parentId = parentId;
            buffer.Add(cov);

            size += icrov2.Size;

            // Either limit triggers a flush. For example, with ConfObjectsBulkCount 500, the 500th
            // buffered object flushes at once even if size is still small. Objects below both
            // limits stay buffered until Flush is called directly.
            if (buffer.Count >= settings.ConfObjectsBulkCount ||
                size >= settings.ConfObjectsMaxBulkSize)
                Flush();

            // The id was assigned before any flush, so it is valid whether or not this call wrote
            // the batch.
            return cov.confRepObjectId;

        }

        /// <summary>
        /// Write objects from buffer to the database.
        /// </summary>
        public void Flush() 
        {
            // ConfSecurityBulkCount caps how many security entry rows are held before they are
            // written mid-batch. An empty buffer still makes a full pass and bulk-copies four
            // empty tables.
            FillTables(buffer, msr, settings.ConfSecurityBulkCount);
            // The buffer and size are reset only after FillTables returns, so a
            // ResourceManagerException or a database error leaves the batch in the buffer.
            buffer.Clear();
            size = 0;
            return;
        }

        /// <summary>
        /// Writes one batch in two passes. The first gathers the distinct base ACLs and resolves
        /// each to a Guid, writing new ones. The second builds object, property, security-object
        /// and security rows and bulk-copies the four tables together.
        /// </summary>
        private void FillTables(IList<CovAndIds> buffer2, MoScanSessionRow msr, int limitSecurity)
        {
            IConfRepObjectValue2 covTmp = null;
            //construct objects and save them into database
            //in case filling objects somehow fails, don't save this object, display warning
            //and continue with other objects
            InitOperation();

            // hset keeps one entry per pair of ACL type and ordinally compared ACL text, so an ACL
            // shared by many objects is looked up and stored only once.
            HashSet20<IBaseAclInfo> hset = new HashSet20<IBaseAclInfo>(new MyIBaseAclInfoComparer());
            foreach (CovAndIds covAI in buffer2)
            {
                CovAndIds covAndIds = covAI;

                // A ResourceManagerException aborts the whole batch; any other error on one object
                // is traced and the pass goes on with the next object.
                try
                {
                    IConfRepObjectValue2 covTmp2 = covAndIds.cov;
                    covTmp = covTmp2;
                    if (covTmp.DACLValue != null && covTmp.DACLValue.BaseACL != null) hset.Put(covTmp.DACLValue.BaseACL);
                    if (covTmp.SACLValue != null && covTmp.SACLValue.BaseACL != null) hset.Put(covTmp.SACLValue.BaseACL);
                    if (covTmp.DaclWithShareLevelValue != null && covTmp.DaclWithShareLevelValue.BaseACL != null) hset.Put(covTmp.DaclWithShareLevelValue.BaseACL);
                }
                catch (ResourceManagerException)
                {
                    throw;
                }
                catch (Exception exc1)
                {
                    Tracer.TraceInfo(TraceLevel.Level100, exc1);
                }
            }//foreach IConfRepObjectValue2 objVal
            {
                {
                    // Each Guid in this set was created by SaveBaseACLsToTableCache for an ACL not
                    // found in the database; that ACL's security entries still have to be written.
                    HashSet20<Guid> htSkipCheckBaseAcl = new HashSet20<Guid>();
                    {
                        {
                            {
                                Guid guid;
                                // Maps every ACL in hset to a Guid, existing or new; the session
                                // row id goes into the parameter named confRepObjectId.
                                var dictionary1 = SaveBaseACLsToTableCache(hset, msr.MoScanSessionRowid, htSkipCheckBaseAcl);
                                DataTable confSecurityObjects = null;
                                DataTable confPropertyValue = null;
                                DataTable confObjects = null;
                                DataTable confSecurity = null;

                                // The finally block disposes whichever tables were created, even
                                // if building or writing fails.
                                try
                                {

                                    confObjects = GetTable(TableType.ConfObjects);
                                    confPropertyValue = GetTable(TableType.ConfPropertyValues);
                                    confSecurityObjects = GetTable(TableType.ConfSecurityObjects);
                                    confSecurity = GetTable(TableType.ConfSecurity);

                                    foreach (CovAndIds covAndIds in buffer2)
                                    {
                                        try
                                        {
                                            covTmp = covAndIds.cov;
                                            // Object type and computer name ids come from caches,
                                            // and a cache miss calls the database.
                                            AddConfObjectRow(confObjects, covTmp.ConfRepObject, covAndIds.confRepObjectId, covAndIds.parentId, msr.MoScanSessionRowid);
                                            foreach (IConfRepObjectPropertyValue property in covTmp.PropertyValues)
                                            {
                                                // msr2 is the same MoScanSessionRow instance, so the
                                                // next line sees the increment. After
                                                // InitializeSession the first property value gets id
                                                // 0, and ids keep rising across objects and batches.
                                                var msr2 = msr;
                                                int confObjectValueId1 = msr2.ConfObjectValueId;
                                                msr2.ConfObjectValueId = confObjectValueId1 + 1;
                                                AddConfPropertyValueRow(confPropertyValue, property, msr.ConfObjectValueId, covAndIds.confRepObjectId, msr.MoScanSessionRowid);
                                            }
                                            if (covTmp.DACLValue != null)
                                            {
                                                // This dictionary uses the same comparer as hset, so
                                                // an object whose DACL went into hset finds its Guid
                                                // here.
                                                guid = dictionary1[covTmp.DACLValue.BaseACL];
                                                AddConfSecurityObjectRow(confSecurityObjects, covAndIds.confRepObjectId, guid, msr.MoScanSessionRowid, covTmp.DACLValue.Inherited);

                                                // Every object gets its own link row, but a new
                                                // ACL's entries are written only once: removing the
                                                // Guid after the first object means later objects
                                                // sharing that ACL only link to it. ACLs that were
                                                // already in the database never get entries here.
                                                if (htSkipCheckBaseAcl.Contains(guid))
                                                {
                                                    AddConfSecurityRow(confSecurity, guid, msr.MoScanSessionRowid, covTmp.DACLValue.SecurityEntries, limitSecurity);
                                                    htSkipCheckBaseAcl.Remove(guid);
                                                }
                                            }

                                            if (covTmp.SACLValue != null)
                                            {
                                                // Same link-and-write-once rule as for the DACL,
                                                // applied to the SACL.
                                                guid = dictionary1[covTmp.SACLValue.BaseACL];
                                                AddConfSecurityObjectRow(confSecurityObjects, covAndIds.confRepObjectId, guid, msr.MoScanSessionRowid, covTmp.SACLValue.Inherited);

                                                if (htSkipCheckBaseAcl.Contains(guid))
                                                {
                                                    AddConfSecurityRow(confSecurity, guid, msr.MoScanSessionRowid, covTmp.SACLValue.SecurityEntries, limitSecurity);
                                                    htSkipCheckBaseAcl.Remove(guid);
                                                }
                                            }
                                            if (covTmp.DaclWithShareLevelValue != null)
                                            {
                                                // Same rule again, for the DACL that carries
                                                // share-level entries.
                                                guid = dictionary1[covTmp.DaclWithShareLevelValue.BaseACL];

                                                AddConfSecurityObjectRow(confSecurityObjects, covAndIds.confRepObjectId, guid, msr.MoScanSessionRowid, covTmp.DaclWithShareLevelValue.Inherited);

                                                if (htSkipCheckBaseAcl.Contains(guid))
                                                {
                                                    AddConfSecurityRow(confSecurity, guid, msr.MoScanSessionRowid, covTmp.DaclWithShareLevelValue.SecurityEntries, limitSecurity);
                                                    htSkipCheckBaseAcl.Remove(guid);
                                                }
                                            }
                                        }
                                        catch (ResourceManagerException)
                                        {
                                            throw;
                                        }
                                        catch (Exception exc2)
                                        {
                                            Tracer.TraceInfo(TraceLevel.Level100, exc2);
                                        }
                                    }//foreach datarowarrat
                                    // All four tables go into one WriteToDatabase call, so they
                                    // share one connection, one counter update and one event.
                                    // confSecurity may already have been partly written and
                                    // cleared by AddConfSecurityRow.
                                    WriteToDatabase(new DataTable[] { 
						confObjects, 
						confPropertyValue, 
						confSecurityObjects, 
						confSecurity
					}, new string[] { 
						confObjects.TableName, 
						confPropertyValue.TableName, 
						confSecurityObjects.TableName, 
						confSecurity.TableName
					});
                                }
                                finally
                                {
                                    if (confObjects != null)
                                        confObjects.Dispose();
                                    if (confPropertyValue != null)
                                        confPropertyValue.Dispose();
                                    if (confSecurityObjects != null)
                                        confSecurityObjects.Dispose();
                                    if (confSecurity != null)
                                        confSecurity.Dispose();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves each distinct ACL to a Guid in groups, so each temp-table round trip stays
        /// within ConfSecurityAclBulkCount entries and ConfSecurityAclMaxBulkSize bytes. For each
        /// group it reads the known Guids from the database, creates Guids for the rest and records
        /// them in htSkipCheckBaseAcl. It then writes those new ACLs and merges the group into the
        /// returned map.
        /// </summary>
        private IDictionary<IBaseAclInfo, Guid> SaveBaseACLsToTableCache(FSCRLib.Streams.Util.HashSet20<IBaseAclInfo> confSecurityEntries, int confRepObjectId, FSCRLib.Streams.Util.HashSet20<Guid> htSkipCheckBaseAcl)
        {
            IDictionary<IBaseAclInfo, Guid> confRepBaseAclDictionary = new Dictionary<IBaseAclInfo, Guid>(new MyIBaseAclInfoComparer());
            List<IBaseAclInfo> confRepSecurityEntriesGroup = new List<IBaseAclInfo>();
            int aclLength = 0;
            foreach (var item in confSecurityEntries.Keys)
            {
                IBaseAclInfo confRepSecurityEntries = item;
                confRepSecurityEntriesGroup.Add(confRepSecurityEntries);

                var str = confRepSecurityEntries.BaseAclString;
                // Length times two counts UTF-16 bytes, matching MyIBaseAclInfo.Size; for example,
                // a 150-character ACL adds 300.
                aclLength += str.Length * 2;
                // A group closes as soon as it reaches the count limit or the byte limit. For
                // example, with a count limit of 2, the second entry closes the group. The entry
                // that crosses the byte limit belongs to the group it closes.
                if (confRepSecurityEntriesGroup.Count < settings.ConfSecurityAclBulkCount
                    && aclLength < settings.ConfSecurityAclMaxBulkSize)
                    continue;

                IDictionary<IBaseAclInfo, Guid> dictionary1 = FillBaseACLDictionaryFromDataBase(confRepSecurityEntriesGroup, confRepObjectId);

                foreach (IBaseAclInfo item2 in confRepSecurityEntriesGroup)
                {
                    if (!dictionary1.ContainsKey(item2))
                    {
                        // No database match: the ACL gets a fresh Guid, marked so that
                        // SaveBaseAclToDatabase and FillTables write its text and entries.
                        Guid guid = Guid.NewGuid();
                        dictionary1.Add(item2, guid);
                        htSkipCheckBaseAcl.Put(guid);
                    }
                }//foreach confRepSecurityEntriesGroup

                foreach (KeyValuePair<IBaseAclInfo, Guid> confRepBaseAclDictionary1 in dictionary1)
                {
                    // Add can't collide across groups, because hset holds each ACL only once.
                    confRepBaseAclDictionary.Add(confRepBaseAclDictionary1.Key, confRepBaseAclDictionary1.Value);
                }

                //saves this big group of baseAcl to database
                SaveBaseAclToDatabase(dictionary1, htSkipCheckBaseAcl, confRepObjectId);
                // Starts the next group with an empty list and a zero byte count.
                confRepSecurityEntriesGroup.Clear();
                aclLength = 0;
            } //foreach item
            // Handles the leftover group that stayed below both limits, using the same steps. An
            // empty hset skips this and returns an empty map.
            if (confRepSecurityEntriesGroup.Count > 0)
            {
                IDictionary<IBaseAclInfo, Guid> dictionary1 = FillBaseACLDictionaryFromDataBase(confRepSecurityEntriesGroup, confRepObjectId);
                foreach (IBaseAclInfo item2 in confRepSecurityEntriesGroup)
                {
                    if (!dictionary1.ContainsKey(item2))
                    {
                        Guid guid = Guid.NewGuid();
                        dictionary1.Add(item2, guid);
                        htSkipCheckBaseAcl.Put(guid);
                    }
                }//foreach confRepSecurityEntriesGroup

                foreach (KeyValuePair<IBaseAclInfo, Guid> dict in dictionary1)
                {
                    confRepBaseAclDictionary.Add(dict.Key, dict.Value);
                }

                //saves this big group of baseAcl to database
                SaveBaseAclToDatabase(dictionary1, htSkipCheckBaseAcl, confRepObjectId);
                confRepSecurityEntriesGroup.Clear();
            }
            return confRepBaseAclDictionary;
        }

        /// <summary>
        /// Writes ACL text only for Guids in htSkipCheckBaseAcl, so ACLs that already had a Guid in
        /// the database aren't inserted again, and nothing is sent when the group has no new ACL.
        /// This method leaves the set unchanged; FillTables removes each Guid once its entries are
        /// written.
        /// </summary>
        private void SaveBaseAclToDatabase(IDictionary<IBaseAclInfo, Guid> baseAclDictionary, FSCRLib.Streams.Util.HashSet20<Guid> htSkipCheckBaseAcl, int confRepObjectId)
        {
            using (DataTable dataTable = GetTable(TableType.ConfSecurityACL))
            {
                foreach (KeyValuePair<IBaseAclInfo, Guid> keyValuePair in baseAclDictionary)
                {
                    if (!htSkipCheckBaseAcl.Contains(keyValuePair.Value)) continue;

                    AddConfSecurityACL(dataTable, keyValuePair.Value, confRepObjectId, keyValuePair.Key.AclType, keyValuePair.Key.BaseAclString);
                }

                if (dataTable.Rows.Count > 0)
                    WriteToDatabase(dataTable, dataTable.TableName);
            }
        }

        /// <summary>
        /// Adds one row per entry and writes the table out, then clears it, whenever it reaches
        /// limitSecurityEntries rows. For example, with a limit of 1000 and 2500 entries, two
        /// writes of 1000 happen here and 500 rows wait for the final write in FillTables. A limit
        /// of zero or less writes after every row.
        /// </summary>
        private void AddConfSecurityRow(DataTable dataTable, Guid baseAcl, int confRepObjectId, IEnumerable<IConfRepSecurityEntry> securityEntries, int limitSecurityEntries)
        {
            foreach (IConfRepSecurityEntry confRepSecurityEntry in securityEntries)
            {
                AddConfSecurityRow(dataTable, baseAcl, confRepObjectId, confRepSecurityEntry);
                if (dataTable.Rows.Count < limitSecurityEntries)
                    continue;

                WriteToDatabase(dataTable, dataTable.TableName);
                dataTable.Clear();
            }
        }

        private void WriteToDatabase(DataTable table, string tableName)
        {
            WriteToDatabase(new DataTable[] { table }, new string[] { tableName });
        }

        /// <summary>
        /// Opens a fresh connection under impersonation for each call and hands every table, paired
        /// by index with tableNames, to SQLBulkCopyManager. Counters are updated only after the
        /// copy returns, so a failed copy adds nothing.
        /// </summary>
        private void WriteToDatabase(DataTable[] tables, string[] tableNames)
        {
            using (_impContextProvider.GetImpersonationContext())
            {
                using (SqlConnection connection = new SqlConnection(_connectionString))
                {
                    ((IOpenConnectionOperation)new TimeoutOpenSqlConnection(connection)).Open();
                    new SQLBulkCopyManager(connection, _operationTimeout).WriteToDatabase(tables, tableNames);
                }
            }
            // The first time a table name appears its count is stored; later calls add to it.
            for (int i = 0; i < tables.Length; ++i)
            {
                string tableName = tableNames[i];
                long count = tables[i].Rows.Count;
                if (!dCounters.ContainsKey(tableName))
                {
                    dCounters[tableName] = count;
                    continue;
                }
                dCounters[tableName] += count;
            }

            // Raised after every bulk write, including mid-batch security writes and new-ACL
            // writes.
            RaiseBulkInsertEvent();
        }

        /// <summary>
        /// This method should be called after all constructions
        /// and before a cal to Write method.
        /// </summary>
        internal void CheckToInit() 
        {
            // A row id of -1 is the initial value, which stays until InitializeSession succeeds.
            if (msr.MoScanSessionRowid == -1) throw new InvalidOperationException("Incorrect initial sequance of calls. Init all parameters before a call to this method.");
        }

        private void InitOperation()
        {
            using (_impContextProvider.GetImpersonationContext())
            {
                // Runs at the start of every FillTables; the matching EndBulk is left to the
                // caller.
                operator1.InitBulkOperation();
            }
        }

        internal void EndBulk()
        {
            using (_impContextProvider.GetImpersonationContext())
            {
                operator1.EndBulkOperation();
            }
        }

        /// <summary>
        /// Runs stored procedure FS_NESTEDSETS_CONFREP for the current session on a separate
        /// connection. It reads msr.MoScanSessionRowid, so InitializeSession must run first, and
        /// objects still held in the Write buffer are not in the database yet.
        /// </summary>
        internal void BuildNestedSets()
        {
            using (_impContextProvider.GetImpersonationContext())
            {
                using (SqlConnection connection = new SqlConnection(_connectionString))
                {
                    ((IOpenConnectionOperation)new TimeoutOpenSqlConnection(connection)).Open();
                    //construct and fill the command
                    var factory = DbProviderFactories.GetFactory(SQLProvider.sProvider);
                    using (DbCommand command = factory.CreateCommand())
                    {
                        command.Connection = connection;
                        command.CommandText = "FS_NESTEDSETS_CONFREP";
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandTimeout = _operationTimeout;
                        var param = factory.CreateParameter();
                        param.ParameterName = "@MoScanSessionRowID";
                        param.DbType = DbType.Int32;
                        param.Direction = ParameterDirection.Input;
                        param.Value = msr.MoScanSessionRowid;
                        command.Parameters.Add(param);

                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Initialize session data in the database.
        /// This method should be called before any other methods can be performed.
        /// </summary>
        /// <param name="sessionTime">Session's date and time. Should be UTC time.</param>
        /// <param name="productCode">The product code (MOProductCode table, ProductCode column)</param>
        public void InitializeSession(DateTime sessionTime, int productCode)
        {
            // Both counters restart at -1, so the first object and the first property value of the
            // session get id 0.
            msr.ConfObjectId = -1;
            msr.ConfObjectValueId = -1;
            using (_impContextProvider.GetImpersonationContext())
            {
                // The operator returns the new session row id, or -1 on failure.
                msr.MoScanSessionRowid = operator1.AddSessionReturnId(new ConfRepSession(sessionTime), _bIfZeroSession, _NormalizedMOName, productCode);
            }

            // On failure this throws, msr keeps -1, and CheckToInit goes on rejecting the
            // instance.
            if (msr.MoScanSessionRowid == -1)
            {
                throw new ArgumentOutOfRangeException("masterSessionReturn.id", Resources.TheDatabaseSessionInitializationFailed);
            }

        }

        /// <summary>
        /// Holds the session row id and the last object and property-value ids used; Write,
        /// FillTables and BuildNestedSets share it.
        /// </summary>
        private MoScanSessionRow msr = new MoScanSessionRow();

        private readonly DatabaseOperator operator1;

        /// <summary>
        /// Name-to-id caches filled from operator1 on first use. Object types and property names
        /// compare case-sensitively, while SIDs and computer names ignore case.
        /// </summary>
        private Dictionary<string, int> dObjectTypes = new Dictionary<string, int>();
        private Dictionary<string, ConfObjectPopertyRow> dObjectPropertyTypes = new Dictionary<string, ConfObjectPopertyRow>();
        private Dictionary<string, int> dshashUserNames = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, int> dshashObjectComputerNames = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Registers security principals before any object that refers to them is flushed, because
        /// AddConfSecurityRow throws for a SID not cached here. Each passed object's SID is
        /// upper-cased in place, and a SID already seen, in this call or an earlier one, is skipped
        /// without a database call.
        /// </summary>
        public void UpdateSecurityNames(IEnumerable<IConfRepSecurityName> names)
        {
            if (names == null)
                throw new ArgumentNullException("names");
            using (_impContextProvider.GetImpersonationContext())
            {
                // One connection spans all the AddSecurityNameReturnId calls in the loop.
                operator1.OpenConnection();
                foreach (IConfRepSecurityName shash in names)
                {
                    IConfRepSecurityName shash2 = shash;
                    shash2.SID = shash2.SID.ToUpper(CultureInfo.InvariantCulture);
                    if (dshashUserNames.ContainsKey(shash2.SID))
                    {
                        continue;
                    }

                    int value = operator1.AddSecurityNameReturnId(shash2.Name, shash2.SID, (int)shash2.Type);
                    dshashUserNames.Add(shash2.SID, value);
                }

                operator1.CloseConnection();
            }
        }

        /// <summary>
        /// Builds an empty DataTable schema for each kind of temp table. Each uses case-sensitive
        /// comparison, the invariant culture and a name starting with ##, the SQL Server prefix for
        /// global temporary tables.
        /// </summary>
        private static DataTable GetTable(TableType type)
        {
            switch (type)
            {
                case TableType.ConfObjects:
                    var dataTable = new DataTable("##MoScanSessionTemp");
                    dataTable.CaseSensitive = true;
                    dataTable.Locale = CultureInfo.InvariantCulture;
                    var columns = dataTable.Columns;

                    var columnObjectId = columns.Add("ObjectID", System.Type.GetType("System.Int32"));
                    var columnMoScanSessionRowId = columns.Add("MoScanSessionRowID", System.Type.GetType("System.Int32"));
                    var columnConfObjectType = columns.Add("ObjectType", System.Type.GetType("System.Int32"));
                    var columnObjectGUID = columns.Add("ObjectGUID", System.Type.GetType("System.String"));
                    var columnObjectName = columns.Add("ObjectName", System.Type.GetType("System.String"));
                    var columnObjectPath = columns.Add("ObjectPath", System.Type.GetType("System.String"));
                    var columnObjectSID = columns.Add("COSID", System.Type.GetType("System.String"));
                    var columnObjectComputerID = columns.Add("RCID", System.Type.GetType("System.Int32"));
                    // ParentId and RCID can remain null: AddConfObjectRow sets RCID only for
                    // computer objects.
                    var columnParendId = columns.Add("ParentId", System.Type.GetType("System.Int32"));
                    
                    return dataTable;
                
                case TableType.ConfPropertyValues:
                    DataTable table = new DataTable("##ConfPropertyValueTemp");
                    DataColumnCollection propertyColumns = table.Columns;
                    table.CaseSensitive = true;
                    table.Locale = CultureInfo.InvariantCulture;
                    propertyColumns.Add("ConfPropertyValueRowID", typeof(int));
                    propertyColumns.Add("ConfPropertyRowId", typeof(int));
                    propertyColumns.Add("ObjectID", typeof(int));
                    propertyColumns.Add("MoScanSessionRowID", typeof(int));
                    propertyColumns.Add("Value", typeof(string));
                    propertyColumns.Add("MaxMachineNameWidth", typeof(int));
                    return table;

                case TableType.ConfSecurityACL:
                    var dataTable5 = new DataTable("##ConfSecurityACLTemp");
                    dataTable5.CaseSensitive = true;
                    dataTable5.Locale = CultureInfo.InvariantCulture;
                    dataTable5.Columns.Add("BaseACL", typeof(Guid));
                    dataTable5.Columns.Add("MoScanSessionRowid", typeof(int));
                    dataTable5.Columns.Add("ACLType", typeof(int));
                    dataTable5.Columns.Add("ACL", typeof(string));
                    return dataTable5;
                
                case TableType.ConfSecurityObjects:
                    var dataTable2 = new DataTable("##ConfSecurityObjectsTemp");
                    dataTable2.CaseSensitive = true;
                    dataTable2.Locale = CultureInfo.InvariantCulture;
                    dataTable2.Columns.Add("ConfObjectsRowid", typeof(int));
                    dataTable2.Columns.Add("BaseACL", typeof(Guid));
                    dataTable2.Columns.Add("MoScanSessionRowid", typeof(int));
                    dataTable2.Columns.Add("Inherited", typeof(bool));
                    return dataTable2;

                case TableType.ConfSecurity:
                    var dataTable3 = new DataTable("##ConfSecurityTemp");
                    dataTable3.CaseSensitive = true;
                    dataTable3.Locale = CultureInfo.InvariantCulture;
                    dataTable3.Columns.Add("UserRowid", typeof(int));
                    dataTable3.Columns.Add("BaseACL", typeof(Guid));
                    dataTable3.Columns.Add("MoScanSessionRowid", typeof(int));
                    dataTable3.Columns.Add("MemberOrder", typeof(int));
                    dataTable3.Columns.Add("RuleHash", typeof(Guid));
                    dataTable3.Columns.Add("AlternativeNames", typeof(bool));
                    dataTable3.Columns.Add("IsGroup", typeof(int));
                    return dataTable3;

                case TableType.ConfSecurityTempBaseACL:
                    // Used only by FillBaseACLDictionaryFromDataBase, which renames it to a unique
                    // name before saving.
                    var dataTable4 = new DataTable("##baseACLTemp");
                    dataTable4.CaseSensitive = true;
                    dataTable4.Locale = CultureInfo.InvariantCulture;
					dataTable4.Columns.Add("ACL", typeof(string));
                    dataTable4.Columns.Add("ACLType", typeof(int));
                    return dataTable4;

                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }

        /// <summary>
        /// scanOKID is the session row id; ObjectType comes from the cached type lookup.
        /// </summary>
        private void AddConfObjectRow(DataTable data, IConfRepObject2 confRepObject, int confObjectID, int parentId, int scanOKID)
        {
            var confComputer = confRepObject as IConfRepComputerObject;
            DataRow row = data.NewRow();
            row["MoScanSessionRowID"] = scanOKID;
            // -1 means no parent and becomes a database null.
            row["ParentId"] = parentId == -1 ? DBNull.Value : (object)parentId;
            row["ObjectID"] = confObjectID;
            row["ObjectGUID"] = confRepObject.ObjectGUID;
            row["ObjectName"] = confRepObject.ObjectName;
            row["ObjectPath"] = confRepObject.ObjectPath;
            row["ObjectType"] = AddConfObjectTypeReturnId(confRepObject.ObjectType);
            row["COSID"] = confRepObject.ObjectSid;
            if (confComputer != null)
                row["RCID"] = AddConfObjectComputerReturnId(confComputer.ComputerName);
            data.Rows.Add(row);
        }

        private void AddConfPropertyValueRow(DataTable dataTable, IConfRepObjectPropertyValue confPropertyValue, int confObjectValueId, int confObjectID, int moScanSessionId)
        {
            // The property id is cached by original property name; the first use of a name
            // registers it through operator1.
            int propertyId = AddConfPropertyTypeReturnId(confPropertyValue.ObjectProperty);
            DataRow row = dataTable.NewRow();
            row["ConfPropertyValueRowID"] = confObjectValueId;
            row["ConfPropertyRowId"] = propertyId;
            row["ObjectID"] = confObjectID;
            row["MoScanSessionRowID"] = moScanSessionId;
            row["Value"] = confPropertyValue.Value;
            row["MaxMachineNameWidth"] = 0;
            dataTable.Rows.Add(row);
        }

        private static void AddConfSecurityACL(DataTable dataTable, Guid confRepACLGuid, int confRepObjectId, ConfRepACLType aclType, string value)
        {
            DataRow row = dataTable.NewRow();
            row["BaseACL"] = confRepACLGuid;
            // confRepObjectId carries the session row id here, as passed down from
            // SaveBaseACLsToTableCache.
            row["MoScanSessionRowid"] = confRepObjectId;
            row["ACLType"] = (int)aclType;
            row["ACL"] = value;
            dataTable.Rows.Add(row);
        }

        private void AddConfSecurityRow(DataTable dataTable, Guid confRepACLGuid, int confRepObjectId, IConfRepSecurityEntry confRepSecurityEntry)
        {
            DataRow row = dataTable.NewRow();
            // The SID is upper-cased to match the keys UpdateSecurityNames stored. An unknown SID
            // throws InvalidOperationException, which FillTables traces before moving on to the
            // next object.
            row["UserRowid"] = AddDSHashReturnId(confRepSecurityEntry.SID.ToUpper(CultureInfo.InvariantCulture));
            row["BaseACL"] = confRepACLGuid;
            row["MoScanSessionRowid"] = confRepObjectId;
            row["MemberOrder"] = confRepSecurityEntry.PropertyFlagValue;
            row["RuleHash"] = DBNull.Value;
            row["AlternativeNames"] = confRepSecurityEntry.Calculated;
            row["IsGroup"] = (int)confRepSecurityEntry.Type;
            dataTable.Rows.Add(row);
        }

        private static void AddConfSecurityObjectRow(DataTable dataTable, int confObjectID, Guid baseACL, int scanOKId, bool bInferited)
        {
            DataRow row = dataTable.NewRow();
            row["ConfObjectsRowid"] = confObjectID;
            row["BaseACL"] = baseACL;
            row["MoScanSessionRowid"] = scanOKId;
            row["Inherited"] = bInferited;
            dataTable.Rows.Add(row);
        }

        /// <summary>
        /// A cache miss registers the type through operator1 under impersonation, so later objects
        /// of the same type need no database call.
        /// </summary>
        private int AddConfObjectTypeReturnId(string type)
        {
            int value = -1;

            if (!dObjectTypes.ContainsKey(type))
            {
                using (_impContextProvider.GetImpersonationContext())
                {
                    int value2 = operator1.AddObjectTypeReturnId(type);
                    value = value2;
                    dObjectTypes.Add(type, value);
                }
            }

            return dObjectTypes[type];
        }

        private int AddConfPropertyTypeReturnId(IConfRepObjectProperty objectProperty)
        {
            int id;

            if (!dObjectPropertyTypes.ContainsKey(objectProperty.ObjectOriginalPropertyName))
            {
                using (_impContextProvider.GetImpersonationContext())
                {
                    int value = operator1.AddObjectPropertyReturnId(objectProperty.ObjectOriginalPropertyName, objectProperty.ObjectPropertyName);
                    id = value;

                    dObjectPropertyTypes.Add(
                        objectProperty.ObjectOriginalPropertyName,
                        new ConfObjectPopertyRow(id, objectProperty.ObjectOriginalPropertyName, objectProperty.ObjectPropertyName));
                }
            }

            return dObjectPropertyTypes[objectProperty.ObjectOriginalPropertyName].propertyValueId;
        }

        /// <summary>
        /// Unlike the other lookups this never adds: ids come only from UpdateSecurityNames.
        /// </summary>
        private int AddDSHashReturnId(string value)
        {
            if (!dshashUserNames.ContainsKey(value))
                throw new InvalidOperationException(Funcs.CurrentCultureFormatter("wrong key {0}", value));
            return dshashUserNames[value];
        }

        /// <summary>
        /// Computer names are matched ignoring case, so names differing only in letter case share
        /// one id.
        /// </summary>
        private int AddConfObjectComputerReturnId(string value)
        {
            int id;

            if (!dshashObjectComputerNames.ContainsKey(value))
            {
                using (_impContextProvider.GetImpersonationContext())
                {
                    int value2 = operator1.AddObjectComputerReturnId(value);
                    id = value2;
                    dshashObjectComputerNames.Add(value, id);
                }
            }

            return dshashObjectComputerNames[value];
        }

        /// <summary>
        /// Finds which of the given ACLs already have a Guid in the database. It bulk-saves the ACL
        /// text and type pairs into a newly created global temp table, reads back the matches for
        /// the session through operator1, and maps each returned row to the caller's entry. ACLs
        /// without a row are absent from the result, and the finally block drops the temp table and
        /// ends impersonation even on error.
        /// </summary>
        private IDictionary<IBaseAclInfo, Guid> FillBaseACLDictionaryFromDataBase(ICollection<IBaseAclInfo> confRepSecurityEntries, int confRepObjectId)
        {
            Dictionary<IBaseAclInfo, Guid> dictionary2 = new Dictionary<IBaseAclInfo, Guid>();

            // hs lets a row read back from the database, rebuilt as a new MyIBaseAclInfo, be
            // matched by type and text to the entry that was passed in.
            HashSet20<IBaseAclInfo> hs = new HashSet20<IBaseAclInfo>(new FSCRLib.StaticReports.DataBase.BulkDataManager2.MyIBaseAclInfoComparer());
            
            hs.Put(confRepSecurityEntries);

            string connName = null;
            ImpersonationContext ic = null;
            
            try
            {
                DataTable dataTable1 = GetTable(TableType.ConfSecurityTempBaseACL);
                try
                {
                    FillConfSecurityTempBaseAcl(dataTable1, hs.Keys);
                    
                    // Impersonation starts here and lasts until the finally block, covering table
                    // creation, save, read and drop.
                    ic = _impContextProvider.GetImpersonationContext();
                    
                    // connName is null until this point, so the finally block drops a table only
                    // after a name has been made.
                    connName = GetConnNameForTempTable();
                    operator1.CreateTableBaseACL(connName);

                    dataTable1.TableName = connName;
                    operator1.BulkSave(new DataTable[] { dataTable1 }, new string[] { connName });
                }
                finally
                {
                    if (dataTable1 != null) dataTable1.Dispose();
                }

                using (DataTable dataTable2 = operator1.ReadConfSecurityTempBaseACL(connName, confRepObjectId.ToString(CultureInfo.InvariantCulture)))
                {
                    // A null result leaves the map empty, so every ACL in the group is treated as
                    // new.
                    if (dataTable2 != null)
                    {
                        foreach (DataRow dataRow in dataTable2.Rows)
                        {
                            // Columns are read by position: 0 is the Guid, 1 the ACL text and 2
                            // the ACL type.
                            dictionary2[hs.Get(new MyIBaseAclInfo((ConfRepACLType)dataRow[2], dataRow[1].ToString()))] = (Guid)dataRow[0];
                        }//while

                        return dictionary2;
                    }
                }
                return dictionary2;
            }
            finally
            {
                if (!string.IsNullOrEmpty(connName)) operator1.DropTempTable(connName);
                if (ic != null) ic.Dispose();
            }
        }

        private static void FillConfSecurityTempBaseAcl(DataTable dataTable, IEnumerable<IBaseAclInfo> aclInfos)
        {
            foreach (IBaseAclInfo current in aclInfos)
            {
                DataRow item = dataTable.NewRow();
                item["ACL"] = current.BaseAclString;
                item["ACLType"] = current.AclType;
                dataTable.Rows.Add(item);
            }
        }

        /// <summary>
        /// The name joins the MO id as 32 hex digits without dashes, the current UTC tick count and
        /// the managed thread id, so concurrent instances and threads don't share one global temp
        /// table.
        /// </summary>
        private string GetConnNameForTempTable()
        {
            return Funcs.Formatter("##baseACLTemp{0}{1}_{2}", new object[] { _moId.ToString("N"), DateTime.UtcNow.Ticks, Thread.CurrentThread.ManagedThreadId });
        }

        /// <summary>
        /// Probe type used only to map database rows back to entries; it precomputes the ordinal
        /// string hash that MyIBaseAclInfoComparer combines with the type.
        /// </summary>
        private sealed class MyIBaseAclInfo : IBaseAclInfo
        {
            private ConfRepACLType type;
            private string baseACL;
            private int hashcode;

            public MyIBaseAclInfo(ConfRepACLType type, string baseACL)
            {
                this.type = type;
                this.baseACL = baseACL;
                this.hashcode = StringComparer.Ordinal.GetHashCode(baseACL);
            }

            public string BaseAclString
            {
                get { return this.baseACL; }
            }

            public ConfRepACLType AclType
            {
                get { return this.type; }
            }

            public int AclStringHash
            {
                get { return this.hashcode; }
            }

            public int Size
            {
                // Bytes as UTF-16, two per character.
                get { return sizeof(char) * this.baseACL.Length; }
            }
        }

        /// <summary>
        /// All three values start at -1: no session yet, and no object or property-value id used.
        /// </summary>
        private sealed class MoScanSessionRow
        {
            private int moScanSessionRowid = -1;
            private int confObjectId = -1;
            private int confObjectValueId = -1;

            public int MoScanSessionRowid
            {
                get { return this.moScanSessionRowid; }
                set { this.moScanSessionRowid = value; }
            }

            public int ConfObjectId
            {
                get { return this.confObjectId; }
                set { this.confObjectId = value; }
            }

            public int ConfObjectValueId
            {
                get { return this.confObjectValueId; }
                set { this.confObjectValueId = value; }
            }
        }

        /// <summary>
        /// Two ACLs are equal when their types match and their texts match ordinally. The hash XORs
        /// the type with AclStringHash, so any IBaseAclInfo used with this comparer must report the
        /// same AclStringHash for equal text; MyIBaseAclInfo uses the ordinal string hash.
        /// </summary>
        private sealed class MyIBaseAclInfoComparer : IEqualityComparer<IBaseAclInfo>
        {
            #region IEqualityComparer<IBaseAclInfo> Members

            public bool Equals(IBaseAclInfo obj1, IBaseAclInfo obj2)
            {
                return obj1.AclType == obj2.AclType && StringComparer.Ordinal.Equals(obj1.BaseAclString, obj2.BaseAclString);
            }

            public int GetHashCode(IBaseAclInfo obj)
            {
                return (int)obj.AclType ^ obj.AclStringHash;
            }

            #endregion
        }

        /// <summary>
        /// Selects the schema GetTable builds; any other value makes it throw.
        /// </summary>
        private enum TableType
        {
            ConfObjects = 0,
            ConfPropertyValues = 1,
            ConfSecurityACL = 2,
            ConfSecurityObjects = 3,
            ConfSecurity = 4,
            ConfSecurityTempBaseACL = 5,
        }

        #region Dynamic table chaching

        /// <summary>
        /// Raised after each bulk write with a copy of the row counters.
        /// </summary>
        public event BulkInsertEventHandler BulkInsertEvent;

        public delegate void BulkInsertEventHandler(object sender, IDictionary<string, long> counters);

        protected virtual void RaiseBulkInsertEvent()
        {
            if (this.BulkInsertEvent != null)
            {
                this.BulkInsertEvent(this, new Dictionary<string, long>(this.dCounters));
            }
        }

        #endregion

        /// <summary>
        /// One buffered object, with the id Write assigned and its parent id (-1 for none).
        /// </summary>
        private sealed class CovAndIds
        {
            internal IConfRepObjectValue2 cov;
            internal int confRepObjectId;
            internal int parentId;
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only closes operator1's connection, whatever disposing is, and doesn't flush the buffer,
        /// so call Flush before Dispose to keep buffered objects.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            operator1.CloseConnection();
        }

        #endregion
    } //the end of a class
} //namespace
