/*
 * Writes configuration-report snapshots of objects, their property values and their DACL/SACL
 * security data to a SQL Server database in bulk, grouped under a session id. InitializeSession
 * must run before the save methods, because it creates the session row and the in-memory
 * DataTables, and it loads the name-to-id caches from the database. SaveChangesToDatabase reads
 * the current maximum ids and deletes the old rows of modified and removed objects through a
 * temporary table. It then passes added and modified objects to SaveSnapshotToDatabase, which
 * resolves known base ACLs through another temporary table, fills five tables per object and
 * bulk-copies them in batches. The id lookup helpers insert unknown names into the database and
 * cache the returned ids, so each new name is inserted at most once per session setup.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Globalization;
using System.Data;
using sessioninterfaces;
using sessioninterfaces.SRSConfigurationReporting;
using sessioninterfaces.SRSConfigurationReporting.DatabaseTables;
using AuditBase;
using AuditBase.Logging;
using PrivaLio.DataBase;
using FSCRLib.Properties;

namespace FSCRLib.StaticReports.DataBase
{
    /// <summary>
    /// Removes objects from database snapshot if they are in database
    /// </summary>
    class BulkDataManager : IDisposable
    {
        #region Fields

        /// <summary>
        /// Passed to the database only once, when InitializeSession creates the session record.
        /// </summary>
        bool remove_scope;
        string reportPath;
        string conectionString;
        int commandTimeout;

        /// <summary>
        /// Shared state between FillAclDataTable and the three table fillers it calls: it is set
        /// first and then read by FillBaseACLTable, FillAceTable and FillInheritenceTempTable, so
        /// those must only run after it has been assigned for the current ACL.
        /// </summary>
        Guid guidBaseACL = Guid.Empty;

        DataTable[] dtBulkSaveBaseACL;

        DataTable dtObjects;
        DataTable dtPropertyValues;
        DataTable dtSecurityBaseACL;
        DataTable dtSecurityTempInheritance;
        DataTable dtSecurityValue;
        /// <summary>
        /// Positionally paired with tablesToWrite: entry i of this array is bulk-copied to
        /// destination name i, so both arrays must keep the same order.
        /// </summary>
        DataTable[] DataTablesForObjects;
        DataTable dtTempBaseACL;
        DataTable[] DataTablesForRemoveObjects;
        DataTable dtTempRemoveObjects;
        /// <summary>
        /// Object type name to type id, keyed case-sensitively exactly as read or inserted.
        /// </summary>
        Dictionary<string, int> objectClass;
        Dictionary<string, ConfObjectPopertyRow> objPropertyNames;
        /// <summary>
        /// Keys are upper-cased SIDs, both when loaded and when looked up, so SIDs in any casing
        /// map to one account id.
        /// </summary>
        Dictionary<string, int> securityFSNames;
        /// <summary>
        /// Keys are upper-cased computer names; values are computer ids.
        /// </summary>
        Dictionary<string, int> objectComputers;
        readonly DatabaseOperator dbOperator;
        /// <summary>
        /// Both counters hold the last id handed out in this session; -1 until set, so the first
        /// object written without an UpdateIDs call gets id 0.
        /// </summary>
        int maxObjectId = -1;
        int maxValueId = -1;
        /// <summary>
        /// -1 means no session exists yet; CheckToInit throws on that value.
        /// </summary>
        int session = -1;
        string[] tablesToWrite = new string[] { constTables.Objects, constTables.PropertyValues,
                constTables.SecurityBaseACL, constTables.SecurityTempInheritance, constTables.SecurityValue };

        #region Temp ACL Ids

        /// <summary>
        /// Maps the full base ACL string to its guid, so objects with an identical ACL share one
        /// base ACL row and one set of ACE rows.
        /// </summary>
        Dictionary<string, Guid> tempACLStringKeyIds = new Dictionary<string, Guid>();

        #endregion // Temp ACL Ids


        #endregion // Fields

        #region Lifetime

        /// <summary>
        /// Only stores settings and builds the operator with the same connection string and
        /// timeout; no database work happens until InitializeSession.
        /// </summary>
        public BulkDataManager(string conectionstring, string reportpath, bool removeScope, int timeout)
        {
            this.remove_scope = removeScope;
            this.reportPath = reportpath;
            conectionString = conectionstring;
            commandTimeout = timeout;

            dbOperator = new DatabaseOperator(SQLProvider.sProvider, conectionstring, timeout);
        }

        #endregion // Lifetime

        #region Public Methods

        /// <summary>
        /// A null list throws; an empty list does nothing and opens no connection.
        /// </summary>
        public void SaveChangesToDatabase(List<IConfRepObjectChanges> changes)
        {
            if (changes == null) { throw new ArgumentNullException("changes"); };
            if (changes.Count > 0)
            {
                Trace.TraceInformation(Funcs.Formatter(ExLangStrings.AuditDataWasCollected, changes.Count));

                try
                {
                    List<IConfRepObjectValue> snapshotObjects = new List<IConfRepObjectValue>();
                    List<IConfRepObject> objects = new List<IConfRepObject>();

                    // Reloads the session's maximum ids so that the rows written below continue
                    // after the ids already stored instead of colliding with them.
                    UpdateIDs();

                    // Anything not added (modified or removed) is deleted, and anything not
                    // removed (added or modified) is written. Example: added A, modified B,
                    // removed C gives objects [B, C] and snapshotObjects [A, B], so B is deleted
                    // and then rewritten with a new id.
                    foreach (IConfRepObjectChanges objs in changes)
                    {
                        if (objs.ObjectChangeType != ChangeType.objectAdded)
                            objects.Add(objs.Value.ConfRepObject);
                        if (objs.ObjectChangeType != ChangeType.objectRemoved)
                            snapshotObjects.Add(objs.Value);
                    }

                    // Deletion runs before the write, so the rewritten rows of modified objects
                    // are stored after their old rows are gone.
                    RemoveChangedObjects(objects);
                    SaveSnapshotToDatabase(snapshotObjects);

                    Trace.TraceInformation(ExLangStrings.ChangedObjectWasRemovedFromSnapshot);
                }
                finally
                {
                    // Runs even when removal or saving throws, so the operator connection is never
                    // left open by this method.
                    dbOperator.CloseConnection();
                }
            }
        }

        /// <summary>
        /// Writes each value as one object row, its property rows and its ACL rows, then
        /// bulk-copies them. An empty list returns before any connection is opened.
        /// </summary>
        public void SaveSnapshotToDatabase(List<IConfRepObjectValue> snapshot)
        {
            if (snapshot == null) { throw new ArgumentNullException("snapshot"); };

            if (snapshot.Count == 0) return;

            Tracer.TraceFormatInfo(Resources.ObjectsWillBeWritten, snapshot.Count);

            try
            {
                dbOperator.OpenConnection();

                // Must run before the loop: it fills tempACLStringKeyIds with base ACLs already
                // stored for this session, so FillAclDataTable reuses their guids instead of
                // adding duplicates.
                InitBaseACL(snapshot);

                foreach (IConfRepObjectValue value in snapshot)
                {
                    // FillObjectDataTable must come first, because it advances maxObjectId, and
                    // the property and inheritance rows that follow take the object id from that
                    // field.
                    FillObjectDataTable(value.ConfRepObject);
                    FillPropertyTable(value.PropertyValues);

                    if (value.DACLValue != null)
                        FillAclDataTable(value.DACLValue, ConfRepACLType.DACL);
                    if (value.SACLValue != null)
                        FillAclDataTable(value.SACLValue, ConfRepACLType.SACL);


                    // Flushes once the ACE row count reaches the number of objects in the
                    // snapshot. Example: 100 objects, each with 3 ACEs under a distinct base ACL,
                    // reach 102 rows after the 34th object and flush. Objects whose base ACL is
                    // already known add no ACE rows and so do not advance this count.
                    if (dtSecurityValue.Rows.Count >= snapshot.Count)
                    {
                        // After a flush the tables are recreated empty, but tempACLStringKeyIds
                        // keeps its guids, so later objects refer to base ACL rows that were
                        // already written.
                        SaveToDB();
                    }
                }
                // Writes the remainder. It runs unconditionally, so it also runs when the last
                // iteration has just flushed and the tables are empty.
                SaveToDB();
            }
            finally
            {
                dbOperator.CloseConnection();
            }
        }


        /// <summary>
        /// Copies all five tables in one pass over a separate SqlConnection, not the operator's own
        /// connection. The using block disposes that connection.
        /// </summary>
        private void SaveToDB()
        {
            try
            {
                startBulk();
                using (SqlConnection connection = new SqlConnection(conectionString))
                {
                    IOpenConnectionOperation openConn = new TimeoutOpenSqlConnection(connection);
                    openConn.Open();
                    SQLBulkCopyManager manager = new SQLBulkCopyManager(connection, commandTimeout);
                    manager.WriteToDatabase(DataTablesForObjects, tablesToWrite);
                }

                Trace.TraceInformation(Resources.DBValuesWasWrittenSuccess);
            }
            finally
            {
                // Runs on success and on failure, so the rows of a failed batch are discarded and
                // the next batch starts with fresh, empty tables.
                ClearData(); //clear temp tables
            }
        }

        /// <summary>
        /// Guards against use before InitializeSession has produced a session id.
        /// </summary>
        internal void CheckToInit()
        {
            if (session == -1)
            {
                throw new InvalidOperationException(ExLangStrings.BulkDataManagerHaseBeenNotInitialized);
            }
        }

        private void startBulk()
        {
            dbOperator.InitBulkOperation();
        }
        internal void EndBulk()
        {
            dbOperator.EndBulkOperation();
        }


        /// <summary>
        /// Resets both id counters, so ids in a new session start again at 0 unless UpdateIDs
        /// reloads them later.
        /// </summary>
        public void InitializeSession(DateTime start_time, int ScanId)
        {
            maxObjectId = -1;
            maxValueId = -1;

            session = dbOperator.AddSessionReturnId(new ConfRepSession(start_time), remove_scope, reportPath, ScanId);

            // A returned id of -1 is treated as failure. The first argument becomes the
            // exception's parameter name and the second its message, and the tables and caches are
            // then left unbuilt.
            if (session == -1)
                throw new ArgumentOutOfRangeException(PrivaLio.ExLangStrings.TheDatabaseSessionInitializationFailed, Resources.TheDatabaseSessionInitializationFailed);

            // Tables must exist before InitOperators and before any fill method, which all
            // dereference them.
            CreateTables();
            InitOperators();
        }

        /// <summary>
        /// Registers account names and SIDs and caches their ids. A null or empty collection does
        /// nothing.
        /// </summary>
        public void UpdateSecurityNames(ICollection<IConfRepSecurityName> securityNames)
        {
            if (securityNames != null && securityNames.Count > 0)
            {
                dbOperator.OpenConnection();
                foreach (IConfRepSecurityName confRepSecurityName in securityNames)
                {
                    // Upper-cases the SID on the caller's object itself, so that the cache key
                    // matches the form GetFSSecurityNameId looks up.
                    confRepSecurityName.SID = confRepSecurityName.SID.ToUpper(CultureInfo.InvariantCulture);
                    // Every entry is sent to the database, even when its SID is already cached.
                    int id = dbOperator.AddSecurityNameReturnId(confRepSecurityName.Name, confRepSecurityName.SID, (int)confRepSecurityName.Type);
                    // Only the first id for a SID is kept; later duplicates and already-cached
                    // SIDs leave the cache unchanged.
                    if (securityFSNames.ContainsKey(confRepSecurityName.SID))
                        continue;
                    securityFSNames.Add(confRepSecurityName.SID, id);
                }

                dbOperator.CloseConnection();
            }
        }

        #endregion // Public Methods

        #region Private Methods

        #region Tables initialization

        /// <summary>
        /// Builds fresh, empty in-memory tables whose column names and types match the bulk-copy
        /// destinations. It is called once per session and again after every batch by ClearData, so
        /// all table fields and both arrays point to new instances afterwards.
        /// </summary>
        private void CreateTables()
        {
            this.dtObjects = new DataTable(constTables.Objects);
            this.dtObjects.CaseSensitive = true;
            this.dtObjects.Locale = CultureInfo.InvariantCulture;
            this.dtObjects.Columns.Add(constCommon.colObjectId, System.Type.GetType("System.Int32"));
            this.dtObjects.Columns.Add(constCommon.colSessionId, System.Type.GetType("System.Int32"));
            this.dtObjects.Columns.Add(constCommon.colObjectType, System.Type.GetType("System.Int32"));
            this.dtObjects.Columns.Add(constCommon.colObjectGUID, System.Type.GetType("System.String"));
            this.dtObjects.Columns.Add(constCommon.colObjectName, System.Type.GetType("System.String"));
            this.dtObjects.Columns.Add(constCommon.colObjectPath, System.Type.GetType("System.String"));
            this.dtObjects.Columns.Add(constCommon.colObjectSid, System.Type.GetType("System.String"));
            this.dtObjects.Columns.Add(constCommon.colFSCRObjectComputerId, System.Type.GetType("System.Int32"));
            
            this.dtPropertyValues = new DataTable(constTables.PropertyValues);
            this.dtPropertyValues.CaseSensitive = true;
            this.dtPropertyValues.Locale = CultureInfo.InvariantCulture;
            this.dtPropertyValues.Columns.Add(constCommon.colPropertyValueId, System.Type.GetType("System.Int32"));
            this.dtPropertyValues.Columns.Add(constCommon.colObjectPropertyId, System.Type.GetType("System.Int32"));
            this.dtPropertyValues.Columns.Add(constCommon.colObjectId, System.Type.GetType("System.Int32"));
            this.dtPropertyValues.Columns.Add(constCommon.colSessionId, System.Type.GetType("System.Int32"));
            this.dtPropertyValues.Columns.Add(constCommon.colValue, System.Type.GetType("System.String"));
            this.dtPropertyValues.Columns.Add(constCommon.colAffectedPropertyId, System.Type.GetType("System.Int32"));

            this.dtSecurityBaseACL = new DataTable(constTables.SecurityBaseACL);
            this.dtSecurityBaseACL.CaseSensitive = true;
            this.dtSecurityBaseACL.Locale = CultureInfo.InvariantCulture;
            this.dtSecurityBaseACL.Columns.Add(constCommon.colBaseACLGuid, System.Type.GetType("System.Guid"));
            this.dtSecurityBaseACL.Columns.Add(constCommon.colSessionId, System.Type.GetType("System.Int32"));
            this.dtSecurityBaseACL.Columns.Add(constCommon.colAclType, System.Type.GetType("System.Int32"));
            this.dtSecurityBaseACL.Columns.Add(constCommon.colBaseACL, typeof(string));
            
            this.dtSecurityTempInheritance = new DataTable(constTables.SecurityTempInheritance);
            this.dtSecurityTempInheritance.CaseSensitive = true;
            this.dtSecurityTempInheritance.Locale = CultureInfo.InvariantCulture;
            this.dtSecurityTempInheritance.Columns.Add(constCommon.colObjectId, System.Type.GetType("System.Int32"));
            this.dtSecurityTempInheritance.Columns.Add(constCommon.colBaseACLGuid, System.Type.GetType("System.Guid"));
            this.dtSecurityTempInheritance.Columns.Add(constCommon.colSessionId, System.Type.GetType("System.Int32"));
            this.dtSecurityTempInheritance.Columns.Add(constCommon.colInherited, System.Type.GetType("System.Boolean"));

            this.dtSecurityValue = new DataTable(constTables.SecurityValue);
            this.dtSecurityValue.CaseSensitive = true;
            this.dtSecurityValue.Locale = CultureInfo.InvariantCulture;
            this.dtSecurityValue.Columns.Add(constCommon.colAccountId, System.Type.GetType("System.Int32"));
            this.dtSecurityValue.Columns.Add(constCommon.colBaseACLGuid, System.Type.GetType("System.Guid"));
            this.dtSecurityValue.Columns.Add(constCommon.colSessionId, System.Type.GetType("System.Int32"));
            this.dtSecurityValue.Columns.Add(constCommon.colFSCRPropertyFlags, System.Type.GetType("System.Int32"));
            this.dtSecurityValue.Columns.Add(constCommon.colFSCRObjectGUID, System.Type.GetType("System.Guid"));
            this.dtSecurityValue.Columns.Add(constCommon.colFSCRCalculated, System.Type.GetType("System.Boolean"));
            this.dtSecurityValue.Columns.Add(constCommon.colFSCRValueType, System.Type.GetType("System.Int32"));
            
            // Order here must match tablesToWrite, because SQLBulkCopyManager receives both arrays
            // together.
            DataTablesForObjects = new DataTable[] { dtObjects, dtPropertyValues, dtSecurityBaseACL, dtSecurityTempInheritance, dtSecurityValue };
            
            // Starts with a constant name; InitBaseACL renames it to the generated temporary table
            // name before saving it.
            this.dtTempBaseACL = new DataTable(constTables.SecurityTempBaseACLToJoin);
            this.dtTempBaseACL.CaseSensitive = true;
            this.dtTempBaseACL.Locale = CultureInfo.InvariantCulture;
            this.dtTempBaseACL.Columns.Add(constCommon.colBaseACL, typeof(string));

            this.dtBulkSaveBaseACL = new DataTable[] { dtTempBaseACL };
            
            this.dtTempRemoveObjects = new DataTable(constTables.ClearDatabaseTempObjects);
            this.dtTempRemoveObjects.CaseSensitive = true;
            this.dtTempRemoveObjects.Locale = CultureInfo.InvariantCulture;
            this.dtTempRemoveObjects.Columns.Add(constCommon.colObjectGUID, System.Type.GetType("System.String"));
            this.dtTempRemoveObjects.Columns.Add(constCommon.colObjectName, System.Type.GetType("System.String"));
            this.dtTempRemoveObjects.Columns.Add(constCommon.colObjectPath, System.Type.GetType("System.String"));

            DataTablesForRemoveObjects = new DataTable[] { dtTempRemoveObjects };
        }

        #endregion

        /// <summary>
        /// Loads four lookups from the database into fresh dictionaries, replacing any earlier
        /// caches. When a key repeats, only the first row is kept.
        /// </summary>
        private void InitOperators()
        {
            dbOperator.OpenConnection();

            this.objectClass = new Dictionary<string, int>();

            DataTable dtObjTypes = dbOperator.ReadConfObjectTypes();
            if (dtObjTypes != null)
            {
                foreach (DataRow dr in dtObjTypes.Rows)
                {
                    // Column 0 holds the type id and column 1 the type name; the name is the key.
                    if (!this.objectClass.ContainsKey(dr[1].ToString()))
                        this.objectClass[dr[1].ToString()] = (int)dr[0];

                }
            }

            //table containing property names that will be displayed in reports
            this.objPropertyNames = new Dictionary<string, ConfObjectPopertyRow>();
            DataTable dtObjPropNames = dbOperator.ReadConfObjectProperties();
            if (dtObjPropNames != null)
            {
                foreach (DataRow dr in dtObjPropNames.Rows)
                {
                    // Column 0 is the property id, column 1 the original name used as the key, and
                    // column 2 the display name.
                    if (!this.objPropertyNames.ContainsKey(dr[1].ToString()))
                    {
                        int objectPropertyId = (int)dr[0];
                        this.objPropertyNames.Add(dr[1].ToString(), 
                            new ConfObjectPopertyRow(objectPropertyId, dr[1].ToString(), dr[2].ToString()));
                    }
                }
            }

            this.securityFSNames = new Dictionary<string, int>();
            DataTable dtSecNames = dbOperator.ReadConfObjectSecurityNames();
            if (dtSecNames != null)
            {
                foreach (DataRow dr in dtSecNames.Rows)
                {
                    // SIDs are upper-cased with the invariant culture so that lookups ignore case.
                    if (!this.securityFSNames.ContainsKey(dr[constCommon.colSID].ToString().ToUpper(CultureInfo.InvariantCulture)))
                        this.securityFSNames.Add(dr[constCommon.colSID].ToString().ToUpper(CultureInfo.InvariantCulture), (int)dr[constCommon.colAccountId]);
                }
            }
            this.objectComputers = new Dictionary<string, int>();
            DataTable dtComputerNames = dbOperator.ReadConfObjectComputerNames();
            if (dtComputerNames != null)
            {
                foreach (DataRow dr in dtComputerNames.Rows)
                {
                    // Computer names are upper-cased as keys, matching the form
                    // GetObjectComputerId looks up.
                    if (!this.objectComputers.ContainsKey(dr[constCommon.colComputerId].ToString().ToUpper(CultureInfo.InvariantCulture)))
                        this.objectComputers.Add(dr[constCommon.colComputerId].ToString().ToUpper(CultureInfo.InvariantCulture), (int)dr[constCommon.colFSCRObjectComputerId]);
                }
            }

            dbOperator.CloseConnection();
        }

        /// <summary>
        /// Reads the highest object and property-value ids stored for the current session.
        /// </summary>
        private void UpdateIDs()
        {
            dbOperator.OpenConnection();

            this.maxObjectId = dbOperator.GetObjectsMaxIds(session);
            this.maxValueId  = dbOperator.GetPropertyValuesMaxIds(session);

            dbOperator.CloseConnection();
        }

        /// <summary>
        /// Adds one object row and takes the next object id. Example: with maxObjectId 41 the row
        /// gets 42 and maxObjectId becomes 42, the id used by this object's property and
        /// inheritance rows.
        /// </summary>
        private void FillObjectDataTable(IConfRepObject currentObject)
        {
            //fill objects table
            DataRow dr = dtObjects.NewRow();
            int nextObjectId = maxObjectId + 1;
            maxObjectId = nextObjectId;//need only for primary key
            dr[constCommon.colObjectId] = nextObjectId;
            dr[constCommon.colSessionId] = this.session;
            dr[constCommon.colObjectGUID] = currentObject.ObjectGUID;
            dr[constCommon.colObjectName] = currentObject.ObjectName;
            dr[constCommon.colObjectPath] = currentObject.ObjectPath;
            // Looking up an unknown type inserts it into the database right away, outside the bulk
            // copy.
            dr[constCommon.colObjectType] = GetObjectClassID(currentObject.ObjectType);
            dr[constCommon.colObjectSid] = currentObject.ObjectSid;


            // Only computer objects get a computer id; for other objects the column stays DBNull.
            IConfRepComputerObject newObject = currentObject as IConfRepComputerObject; 
            if (newObject != null)
            {
                dr[constCommon.colFSCRObjectComputerId] = GetObjectComputerId(newObject.ComputerName);
            }
            
            this.dtObjects.Rows.Add(dr);
        }

        /// <summary>
        /// Save properties for current object in values table
        /// </summary>
        /// <param name="propertyValues"></param>
        private void FillPropertyTable(List<IConfRepObjectPropertyValue> propertyValues)
        {
            // Adds one row per property of the current object. Example: with maxValueId 10 and
            // three properties, the rows get ids 11, 12 and 13 and maxValueId ends at 13.
            foreach (IConfRepObjectPropertyValue objectPropertyValue in propertyValues)
            {
                int propertyId = GetObjectPropertyId(objectPropertyValue.ObjectProperty);
                DataRow newRow = this.dtPropertyValues.NewRow();
                newRow[constCommon.colPropertyValueId] =
                    this.maxValueId = (this.maxValueId + 1);
                newRow[constCommon.colObjectPropertyId] = propertyId;
                // Links each value to the object added just before by FillObjectDataTable.
                newRow[constCommon.colObjectId] = this.maxObjectId;
                newRow[constCommon.colSessionId] = this.session;
                newRow[constCommon.colValue] = objectPropertyValue.Value;
                newRow[constCommon.colAffectedPropertyId] = 0;

                this.dtPropertyValues.Rows.Add(newRow);
            }
        }

        /// <summary>
        /// A base ACL string already in the map (stored earlier for this session or seen earlier in
        /// this snapshot) reuses its guid and adds no base ACL or ACE rows. A new string gets a new
        /// guid, one base ACL row and one row per security entry.
        /// </summary>
        private void FillAclDataTable(IConfRepSecurityValue acl, ConfRepACLType aclType)
        {
            // The map is keyed only by the ACL string, so a DACL and a SACL with identical text
            // share one guid and the ACL type recorded with its first occurrence.
            if (this.tempACLStringKeyIds.ContainsKey(acl.BaseACL))
            {
                //the same base acl already saved to database, so we have to find it id.
                guidBaseACL = this.tempACLStringKeyIds[acl.BaseACL];
            }
            else
            {
                guidBaseACL = Guid.NewGuid();
                this.tempACLStringKeyIds[acl.BaseACL] = guidBaseACL;
                FillBaseACLTable(aclType, acl.BaseACL);
                FillAceTable(acl.SecurityEntries);
            }

            // Every ACL of an object, new or reused, gets an inheritance row linking the object to
            // the guid.
            FillInheritenceTempTable(acl.Inherited);
        }

        private void FillBaseACLTable(ConfRepACLType aclType, string fullACL)
        {
            // Reads guidBaseACL, which must already hold the guid of the ACL being stored.
            DataRow dr = this.dtSecurityBaseACL.NewRow();
            dr[constCommon.colBaseACLGuid] = this.guidBaseACL;
            dr[constCommon.colSessionId] = this.session;
            dr[constCommon.colAclType] = (int)aclType;
            dr[constCommon.colBaseACL] = fullACL;
            this.dtSecurityBaseACL.Rows.Add(dr);
        }

        private void FillAceTable(List<IConfRepSecurityEntry> acl)
        {
            foreach (IConfRepSecurityEntry accesssecurityEntry in acl)
            {
                DataRow dr = this.dtSecurityValue.NewRow();
                // The SID is upper-cased to match the cache keys. An unknown SID is inserted into
                // the database on the spot.
                dr[constCommon.colAccountId] = GetFSSecurityNameId(accesssecurityEntry.SID.ToUpper(CultureInfo.InvariantCulture));
                dr[constCommon.colBaseACLGuid] = this.guidBaseACL;
                dr[constCommon.colSessionId] = this.session;
                dr[constCommon.colFSCRPropertyFlags] = accesssecurityEntry.PropertyFlagValue;
                dr[constCommon.colFSCRObjectGUID] = accesssecurityEntry.ObjectGUID;
                dr[constCommon.colFSCRCalculated] = accesssecurityEntry.Calculated;
                dr[constCommon.colFSCRValueType] = accesssecurityEntry.Type;
                this.dtSecurityValue.Rows.Add(dr);
            }
        }

        private void FillInheritenceTempTable(bool inheretedValue)
        {
            DataRow dr = this.dtSecurityTempInheritance.NewRow();
            // maxObjectId here is the id of the object currently being filled, set by
            // FillObjectDataTable.
            dr[constCommon.colObjectId] = this.maxObjectId;
            dr[constCommon.colBaseACLGuid] = this.guidBaseACL;
            dr[constCommon.colSessionId] = this.session;
            dr[constCommon.colInherited] = inheretedValue;
            this.dtSecurityTempInheritance.Rows.Add(dr);
        }

        #region Id searchers

        /// <summary>
        /// Returns the cached id or inserts the type into the database once and caches the result;
        /// matching is case-sensitive.
        /// </summary>
        private int GetObjectClassID(string className)
        {
            if (this.objectClass.ContainsKey(className))
            {
                return this.objectClass[className];
            }

            //not contains this object class, so i have to create it and save to database
            int newClassID = dbOperator.AddObjectTypeReturnId(className);

            this.objectClass.Add(className, newClassID);

            return newClassID;
        }

        /// <summary>
        /// Returns property id. If that property doesn't exist, then insert new and returns its id.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        private int GetObjectPropertyId(IConfRepObjectProperty propertyName)
        {
            if (this.objPropertyNames.ContainsKey(propertyName.ObjectOriginalPropertyName))
            {
                return this.objPropertyNames[propertyName.ObjectOriginalPropertyName].propertyValueId;
            }

            int newPropertyKeyID =
                dbOperator.AddObjectPropertyReturnId(propertyName.ObjectOriginalPropertyName, propertyName.ObjectPropertyName);

            this.objPropertyNames.Add(propertyName.ObjectOriginalPropertyName, 
                new ConfObjectPopertyRow(newPropertyKeyID, propertyName.ObjectOriginalPropertyName, propertyName.ObjectPropertyName));

            return newPropertyKeyID;
        }

        /// <summary>
        /// Expects an upper-cased SID. An unknown SID is inserted with an empty name and type 0,
        /// and the returned id is cached.
        /// </summary>
        private int GetFSSecurityNameId(string securityName)
        {
            if (securityFSNames.ContainsKey(securityName))
            {
                return securityFSNames[securityName];
            }
            //don't contains this (maybe related to deldted objects), so we insert it and keep in local pool
            int newSecurityNameId = dbOperator.AddSecurityNameReturnId(string.Empty, securityName, 0);

            this.securityFSNames.Add(securityName, newSecurityNameId);


            return newSecurityNameId;
        }

        /// <summary>
        /// Matching ignores case, but an unknown computer is inserted with its name as given, while
        /// the cache key is upper-cased.
        /// </summary>
        private int GetObjectComputerId(string computerName)
        {
            string upperComputerName = computerName.ToUpper(CultureInfo.InvariantCulture);
            if (objectComputers.ContainsKey(upperComputerName))
            {
                return objectComputers[upperComputerName];
            }
            //don't contains this (maybe related to deldted objects), so we insert it and keep in local pool
            int newObjectComputerID = dbOperator.AddObjectComputerReturnId(computerName);

            this.objectComputers.Add(upperComputerName, newObjectComputerID);

            return newObjectComputerID;
        }

        #endregion // ID searchers

        #region Local tables Insert

        /// <summary>
        /// Resolves the guids of base ACLs already stored for this session. It uploads every DACL
        /// and SACL string of the snapshot (duplicates included) to a temporary table, reads back
        /// the guid/string pairs the database returns, and then drops the table.
        /// </summary>
        private void InitBaseACL(List<IConfRepObjectValue> snapshot)
        {
            // Cleared first, so only guids returned for this snapshot's ACLs, plus those created
            // while filling it, are reused.
            this.tempACLStringKeyIds.Clear();

            string createdTableName;

            foreach (IConfRepObjectValue value in snapshot)
            {
                if (value.DACLValue != null)
                {
                    DataRow dr = this.dtTempBaseACL.NewRow();
                    dr[constCommon.colBaseACL] = value.DACLValue.BaseACL;
                    this.dtTempBaseACL.Rows.Add(dr);
                }
                if (value.SACLValue != null)
                {
                    DataRow dr = this.dtTempBaseACL.NewRow();
                    dr[constCommon.colBaseACL] = value.SACLValue.BaseACL;
                    this.dtTempBaseACL.Rows.Add(dr);
                }
            }


            createdTableName = CreateTableName();

            //create temp table with user tables, write to it, then read from it and delete it
            dbOperator.CreateTableBaseACL(createdTableName);

            this.dtTempBaseACL.TableName = createdTableName;
            dbOperator.BulkSave(this.dtBulkSaveBaseACL, new string[] { createdTableName });

            // Column 0 of each returned row is the guid and column 1 the base ACL string.
            DataTable dtBaseACL = dbOperator.ReadConfSecurityTempBaseACL(createdTableName, this.session.ToString(CultureInfo.InvariantCulture));
            if (dtBaseACL != null)
                foreach (DataRow dataRow in dtBaseACL.Rows)
                    this.tempACLStringKeyIds[dataRow[1].ToString()] = (Guid)dataRow[0];

            dbOperator.DropTempTable(createdTableName);
        }

        /// <summary>
        /// Uploads the GUID, name and path of each object to a temporary table and asks the
        /// database to remove the matching objects of this session. The steps still run when the
        /// list is empty.
        /// </summary>
        private void RemoveChangedObjects(List<IConfRepObject> objects)
        {
            foreach (IConfRepObject obj in objects)
            {
                DataRow drNew = this.dtTempRemoveObjects.NewRow();
                drNew[constCommon.colObjectGUID] = obj.ObjectGUID;
                drNew[constCommon.colObjectName] = obj.ObjectName;
                drNew[constCommon.colObjectPath] = obj.ObjectPath;
                dtTempRemoveObjects.Rows.Add(drNew);
            }

            string createdTableName = CreateTableName();


            dbOperator.CreateTableRemoveObjects(createdTableName);

            this.dtTempRemoveObjects.TableName = createdTableName;
            // The table is renamed first, so that its name matches the temporary table just
            // created as the bulk destination.
            dbOperator.BulkSave(DataTablesForRemoveObjects, new string[] { createdTableName });

            dbOperator.BulkRemoveObjects(createdTableName, session);

            dbOperator.DropTempTable(createdTableName);
        }
        
        /// <summary>
        /// The leading # makes a SQL Server local temporary table, visible only to the connection
        /// that created it.
        /// </summary>
        private string CreateTableName()
        {
            string TableName = "#{" + ComponentVersionInfo.Instance.DatabaseName + "}_{0}_{1:X4}_{2}";
            // Combines the encoded report path, the current UTC tick count in hex (at least 4
            // digits) and the managed thread id, so calls on different threads or at different
            // ticks produce different names.
            return Funcs.Formatter(TableName,Shared_Methods.ConvertNormalToEncodedManObjName(reportPath), DateTime.Now.ToUniversalTime().Ticks, Thread.CurrentThread.ManagedThreadId);
        }

        #endregion


        /// <summary>
        /// Clears data space to get new data from memory object
        /// </summary>
        private void ClearData()
        {
            ReleaseTables();
            CreateTables(); 
        }

        /// <summary>
        /// Disposes every table that exists. The fields still refer to the disposed instances until
        /// CreateTables replaces them.
        /// </summary>
        private void ReleaseTables()
        {
            if (this.dtPropertyValues != null)
                this.dtPropertyValues.Dispose();

            if (this.dtObjects != null)
                this.dtObjects.Dispose();

            if (this.dtSecurityBaseACL != null)
                this.dtSecurityBaseACL.Dispose();

            if (this.dtSecurityValue != null)
                this.dtSecurityValue.Dispose();

            if (this.dtSecurityTempInheritance != null)
                this.dtSecurityTempInheritance.Dispose();

            if (this.dtTempBaseACL != null)
                this.dtTempBaseACL.Dispose();

            if (this.dtTempRemoveObjects != null)
                this.dtTempRemoveObjects.Dispose();
        }

        #endregion // Private Methods

        #region Public

        /// <summary>
        /// Releases the tables and suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Managed tables are released only when called through Dispose; a call with false does
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseTables();
            }
        }

        #endregion // Public

    }
}
