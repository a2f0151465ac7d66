/*
 * Writes collected change records for several audit product types into a SQL Server database.
 * SaveToDB gets a connection string from DB_Utils for the product name, opens the connection,
 * makes sure the schema exists, records the product version, then picks one Save method by product
 * id and casts the passed object to that product's change collection. Every Save method first gets
 * a snapshot id from SaveSnapshot, then inserts one parent row per change and child rows per
 * detail, passing each generated id down to the children. Long loops call CheckDBandExit, which on
 * cancellation deletes this snapshot's rows by the saved flag and snapshot id, then throws an
 * ApplicationException that the Save method catches. SQL text is built in shared string fields
 * from parallel name, type and length arrays, so calls on one instance must not overlap.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using PrivaLio.DataBase;
using PrivaLio.DataBase.AD;
using PrivaLio.DataBase.FS;
using PrivaLio.DataBase.GP;
using PrivaLio.DataBase.SP;
using PrivaLio.DataBase.SC;
using PrivaLio.DataBase.SQLCR;
using PrivaLio.DataBase.CRVM;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Diagnostics;
using PrivaLio.Database.TimeoutManagement;

namespace PrivaLio
{
    /// <summary>
    /// One instance holds the state of one save at a time: the product id, the server or domain
    /// name, the current snapshot id and the flag that tells cancellation cleanup which tables to
    /// clear. The string fields holding SQL text are rewritten by every insert, so two saves
    /// running at once on the same instance would overwrite each other's commands.
    /// </summary>
    public class DBSaver
    {
        /// <summary>
        /// Supplies CommandTimeout values in seconds for the AD, ECR, GP container and
        /// object-property inserts. Other paths use fixed values (120, 360 or 600 seconds) or the
        /// SqlCommand default, so changing the reader's value does not affect them.
        /// </summary>
        private IDatabaseTimeout timeoutManager = new TimeoutRegistryReader();

        /// <summary>
        /// Optional progress window. When it is null, no progress is shown and CheckDBandExit
        /// ignores cancellation entirely, because both the isCanceled flag and the window's
        /// doCancel flag are only read when a window is attached.
        /// </summary>
        public ProgressBarF pbar = null;
        /// <summary>
        /// Message of the ApplicationException thrown on cancellation. Every Save method compares a
        /// caught exception's message with this same field to decide between logging a user stop
        /// and rethrowing, so any other ApplicationException carrying this exact text would also be
        /// swallowed.
        /// </summary>
        public string sTaskCanceled = "Task was stopped by user";
        /// <summary>
        /// Set from outside to stop a running save. It is polled only inside CheckDBandExit and
        /// only while pbar is not null, so the save stops at the next poll, not at once.
        /// </summary>
        public bool isCanceled { get; set; }
        /// <summary>
        /// Stage counters are used only to build the progress title in SaveToDB. The stage text is
        /// added only when maxProgressStage is above 1; with current 2 and max 3 the localized
        /// format receives "2" and "3".
        /// </summary>
        public int currentProgressStage = 1;
        public int maxProgressStage = 1;
        /// <summary>
        /// Product id of the save in progress, set by CheckDatabase or SaveToDB before any insert.
        /// SaveSnapshot binds it into its lookup and insert, and every Changes insert writes it
        /// into the second column of the row.
        /// </summary>
        private int m_iProductId;

        /// <summary>
        /// Marks which product's rows the current save is writing. CheckDBandExit reads it to
        /// decide which tables to clear on cancellation, and None (-1) means no save is in
        /// progress. The numbers used by SaveToDB for its product ids match these values: 1 AD, 2
        /// CRVM, 3 GP, 4 FS, 5 SQLCR, 7 ECR, 8 SCCR, 13 SPCR.
        /// </summary>
        public enum DataSaveflg
        {
            None = -1,
            AD = 1,
            CRVM = 2,
            GP = 3,
            FS = 4,
            SQLCR = 5,
            ECR = 7,
            SCCR = 8,
            PAM = 9,
            NLR = 11,
            UB = 12,
            SPCR = 13,
            SSGM = 14,
            EMA = 15,
            NCM = 16
        }

        /// <summary>
        /// Product name and server or domain name of the current save. The server name becomes the
        /// snapshot's ServerName value, serves as the match key when SaveSnapshot looks for an
        /// existing snapshot, and is written as the where-string of SQL change rows.
        /// </summary>
        private string m_ProductName = string.Empty;
        private string m_ServerOrDomainName = string.Empty;

        /// <summary>
        /// Holds the select template despite its name. {0} receives a table name, or in
        /// SaveSnapshot a table name followed by a WHERE clause, and the result is run through a
        /// SqlDataAdapter to give each insert a DataTable to add its row to.
        /// </summary>
        private string sInsertSQLV = Resource.DBSaver_SelectSQLTemplate;
        /// <summary>
        /// Insert template with four slots: {0} table, {1} field list, {2} parameter list and {3}
        /// the name of the column whose generated value is returned through an output parameter.
        /// </summary>
        private string sInsertSQL = Resource.DBSaver_InsertSQLTemplate;
        /// <summary>
        /// Insert template with the first three slots only. It is used for AdditionalServers rows,
        /// where no generated id is read back.
        /// </summary>
        private string sInsertSQLNoOutput = Resource.DBSaver_InsertSQLNoOutputTemplate;
        /// <summary>
        /// Delete template with {0} as the FROM part and {1} as the WHERE condition. Only the
        /// cancellation cleanup helpers use it, always with the current snapshot id inside the
        /// condition.
        /// </summary>
        private string sInsertSQLDel = Resource.DBSaver_DeleteSQLTemplate;
        /// <summary>
        /// Scratch SQL text and lists rewritten on every insert. Each Save method rebuilds
        /// sInsertCommandSQL before creating the command that uses it, so a value left over from an
        /// earlier call is never meant to be reused.
        /// </summary>
        private string sSelectSQL = string.Empty;
        private string sInsertCommandSQL = string.Empty;
        private string sFieldsList = string.Empty;
        private string sParamsList = string.Empty;
        /// <summary>
        /// Id returned by SaveSnapshot for the save in progress, and -1 otherwise. The cleanup
        /// helpers build their WHERE clauses from it, so it must be set before the first
        /// CheckDBandExit call that can delete rows.
        /// </summary>
        private int m_iCurrentSnapshotId = -1;
        /// <summary>
        /// Starts at None so that a cancellation seen before any Save method sets it deletes
        /// nothing.
        /// </summary>
        private DataSaveflg m_DataSaveflg = DataSaveflg.None;

        /// <summary>
        /// Each table is described by a name and three parallel arrays of column names, SQL types
        /// and length limits that must stay aligned by index. Element 0 is the column returned
        /// through the output parameter and is never sent as input; GetFieldsAndParametersLists
        /// starts at element 1.
        /// </summary>
        private string sInsertType = "Snapshot";
        /// <summary>
        /// For Snapshot rows, element 1 receives the product id, element 2 the snapshot time and
        /// element 3 the server name cut to 255 characters. Element 0 returns the new snapshot id.
        /// </summary>
        private string[] aFieldsForInsertion = { "ProductId", "SnapshotId", "SnapshotTime", "ServerName" };
        private SqlDbType[] aTypes = { SqlDbType.Int, SqlDbType.Int, SqlDbType.DateTime, SqlDbType.NVarChar };
        private int[] aLengthes = { 0, 0, 0, 255 };

        /// <summary>
        /// Parent table for every change. Element 1 receives the product id, 2 the snapshot id, 3
        /// the object path, 4 the object type, 5 the change type, 6 who made the change, 7 the
        /// server or where-string and 8 the event time. Element 0 returns the change id that child
        /// rows point to.
        /// </summary>
        private string sInsertCommon = "Changes";
        private string[] aFieldsForCommonInsertion = { 
                                            "ProductId", "AuditConfigurationId", "AdditionalServerId",
                                            "ObjectPath", "ObjectClass", "EventType", "EventWho", "Server", "EventTime" 
                                                     };
        private SqlDbType[] aTypesCommon = { 
                                                SqlDbType.Int, SqlDbType.Int, SqlDbType.Int,
                                                SqlDbType.NVarChar , SqlDbType.NVarChar, SqlDbType.Int, SqlDbType.NVarChar, 
                                                SqlDbType.NVarChar, SqlDbType.DateTime
                                           };
        /// <summary>
        /// Truncation limits in characters for the matching Changes columns: 1023 for the path and
        /// 254 for type, who and server. Zero entries belong to non-string columns and are never
        /// passed to Substring.
        /// </summary>
        private int[] aLengthesCommon = { 0, 0, 0, 1023, 254, 0, 254, 254, 0 };

        /// <summary>
        /// Per-property detail rows under a change. Element 1 receives the parent change id, 2 and
        /// 3 property names cut to 254, 4 and 5 the old and new values as uncut NText, and 6 a flag
        /// that the AD path sets to 0, 1 or 2.
        /// </summary>
        private string sInsertLevels = "Levels";
        private string[] aFieldsForLevelsInsertion = { 
                                                "ProductId", "AuditConfigurationId", "PackOfProperties",
                                                "AmF", "PropText", "ChForEvClosed", "ChForEvFailed" 
                                                     };
        private SqlDbType[] aTypesLevels = { 
                                                SqlDbType.Int, SqlDbType.Int, SqlDbType.NVarChar,
                                                SqlDbType.NVarChar, SqlDbType.NText, SqlDbType.NText, SqlDbType.Int
                                           };
        private int[] aLengthesLevels = { 0, 0, 254, 254, 0, 0, 0 };

        /// <summary>
        /// Object-property rows under an AD or ECR change. Element 1 receives the change id, 2 the
        /// property name cut to 255 and 3 the value cut to 3072 characters.
        /// </summary>
        private string sInsertServers = "AdditionalServers";
        private string[] aFieldsForServersInsertion = { 
                                                "ProductId", "AuditConfigurationId", "RootPath", "AdditionalServer" 
                                                      };
        private SqlDbType[] aTypesServers = {
                                                SqlDbType.Int, SqlDbType.Int, SqlDbType.NVarChar, SqlDbType.NVarChar
                                            };
        private int[] aLengthesServers = { 0, 0, 255, 3072 };

        /// <summary>
        /// GP container rows under a change. Element 1 receives the change id, 2 the container's
        /// change type and 3 its path cut to 1024; elements 4 to 13 are ten header slots of up to
        /// 255 characters. Element 0 returns the container id used by CustomRights rows.
        /// </summary>
        private string sInsertCustomUsers = "CustomUsers";
        private string[] aFieldsForCustomUsersInsertion = {
                                                "AdditionalServerId", "ProductId", "AuditConfigurationId", "CustAuUser1",
                                                "CustAuUser2", "CustAuUser3", "CustAuUser4", "CustAuUser5",
                                                "CustAuUser6", "CustAuUser7", "CustAuUser8", "CustAuUser9",
                                                "CustAuUser10", "CustAuUser11"
									  };
        private SqlDbType[] aTypesCustomUsers = { 
                                                    SqlDbType.Int, SqlDbType.Int, SqlDbType.Int, SqlDbType.NVarChar, SqlDbType.NVarChar,
                                                    SqlDbType.NVarChar, SqlDbType.NVarChar, SqlDbType.NVarChar, SqlDbType.NVarChar, SqlDbType.NVarChar,
                                                    SqlDbType.NVarChar, SqlDbType.NVarChar, SqlDbType.NVarChar,SqlDbType.NVarChar
                                                };
        private int[] aLengthesCustomUsers = { 0, 0, 0, 1024, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255 };

        /// <summary>
        /// GP property rows under a container. Element 1 receives the container id, 2 the
        /// property's change type and 3 its name cut to 400; elements 4 to 12 are nine value slots
        /// of up to 400 characters each. Element 0 is the output column.
        /// </summary>
        private string sInsertCustomRights = "CustomRights";
        private string[] aFieldsForCustomRightsInsertion = {
                                                "ServerId", "AdditionalServerID", "ProductId", "AuditConfigurationId", "CustAuRightsObjName",
                                                "CustAuRightsGen1", "CustAuRightsGen2", "CustAuRightsGen3", "CustAuRightsGen4", "CustAuRightsGen5",
                                                "CustAuRightsGen6", "CustAuRightsGen7", "CustAuRightsGen8"
										  };
        private SqlDbType[] aTypesCustomRights = { 
                                                    SqlDbType.Int, SqlDbType.Int, SqlDbType.Int, SqlDbType.NVarChar,
                                                    SqlDbType.NVarChar, SqlDbType.NVarChar, SqlDbType.NVarChar, SqlDbType.NVarChar, SqlDbType.NVarChar, 
                                                    SqlDbType.NVarChar, SqlDbType.NVarChar, SqlDbType.NVarChar, SqlDbType.NVarChar
                                                };
        private int[] aLengthesCustomRights = { 0, 0, 0, 400, 400, 400, 400, 400, 400, 400, 400, 400, 400 };

        /// <summary>
        /// Prepares the database without saving anything: it opens a connection, creates the
        /// structure, stores the product and server fields and records the version. It throws the
        /// localized error when no connection string is configured for the product name.
        /// </summary>
        public void CheckDatabase(int ProductId, string ProductName, string ServerOrDomainName)
        {
            // DB_Utils looks up the connection string by product name under the given settings
            // path. A null or empty result stops the method with an exception before any
            // connection is opened.
            string sConnectionString = DB_Utils.GetDBConnectString("SOFTWARE\\EllaVan\\SMSReg\\AddonsServerSettings\\", ProductName);

            if (string.IsNullOrEmpty(sConnectionString))
                throw new Exception(LocalizedResources.ResourceText055());

            SqlConnection cnn = new SqlConnection(sConnectionString);
            cnn.Open();
            SqlConnection adoCnn = cnn;
            DB_Utils.CreateDBStructure(adoCnn);

            m_iProductId = ProductId;
            m_ProductName = ProductName;
            m_ServerOrDomainName = ServerOrDomainName;

            // The version is recorded under the first backslash-separated part of the product
            // name, so "Name\Sub" uses "Name", and a name with no backslash is used whole.
            DB_Utils.PopulateDBVersion(cnn, ProductId, ProductName.Split('\\')[0]);
        }

        /// <summary>
        /// Removes aged snapshots through a stored procedure, driven by three values in the
        /// product's settings key. It runs only when batch deleting is switched on and a lifetime
        /// in days is set; in every other case, including a missing key, it returns without
        /// touching the database. It is called after a successful SC save and after an FS save that
        /// had both collections.
        /// </summary>
        private void DeleteSnapshots(SqlConnection cnn, string productName)
        {
            RegistryKey rkey;
            bool bUseBatchDeletingRegValue;
            int iSnapLifeTime;
            int iBatchDeletingTimeout;

            string sSnapshotKeyPath = string.Empty;
            // For names starting with this prefix, the first 8 characters are dropped before the
            // settings key is looked up. A 14-character name with the prefix therefore uses its
            // last 6 characters as the key name.
            if (productName.StartsWith("EllaVanSMS", StringComparison.CurrentCultureIgnoreCase))
                sSnapshotKeyPath = productName.Remove(0, 8);
            else
                sSnapshotKeyPath = productName;
            rkey = DB_Utils.GetOrCreateWorkedRegistryKey(sSnapshotKeyPath, "SOFTWARE\\EllaVan\\SMSReg\\AddonsServerSettings\\");

            // Defaults that mean "do nothing". When the key cannot be opened, they stay as they
            // are and the batch branch below is skipped.
            iSnapLifeTime = -1;
            bUseBatchDeletingRegValue = false;
            iBatchDeletingTimeout = -1;
            if (rkey != null)
            {
                // UseSnapshotBatchDeleting defaults to 0 (off), SnapshotLifeTimeInDays to -1 (no
                // lifetime) and SnapshotBatchDeleting to 50000. Convert throws if a stored value
                // cannot be turned into the expected type.
                bUseBatchDeletingRegValue = Convert.ToBoolean(rkey.GetValue("UseSnapshotBatchDeleting", 0));
                iSnapLifeTime = Convert.ToInt32(rkey.GetValue("SnapshotLifeTimeInDays", -1));
                iBatchDeletingTimeout = Convert.ToInt32(rkey.GetValue("SnapshotBatchDeleting", 50000));

                // A lifetime of -1 disables pruning, so the key is closed and the method returns
                // before any SQL runs.
                if (iSnapLifeTime == -1)
                {
                    rkey.Close();
                    return;
                }
                rkey.Close();
            }

            // Both conditions are needed: with a lifetime set but batch deleting off, nothing is
            // deleted.
            if (bUseBatchDeletingRegValue && iSnapLifeTime != -1)
            {
                SqlCommand Cmd = new SqlCommand(DB_Utils.FULLDELETEOLDSNAPSHOTSPROCNAME, cnn);
                try
                {
                    Cmd.CommandType = CommandType.StoredProcedure;
                    Cmd.Parameters.Add(new SqlParameter("AgedTime", SqlDbType.DateTime));
                    Cmd.Parameters.Add(new SqlParameter("Length", SqlDbType.Int));
                    // The cutoff is the local time minus the lifetime, converted to UTC. With a
                    // lifetime of 30 days, AgedTime is the present moment 30 days back, expressed
                    // in UTC.
                    Cmd.Parameters["AgedTime"].Value = DateTime.Now.AddDays(-1 * iSnapLifeTime).ToUniversalTime();
                    // The value read from SnapshotBatchDeleting (50000 by default) is passed as
                    // the Length argument; how it is used is decided inside the stored procedure.
                    Cmd.Parameters["Length"].Value = iBatchDeletingTimeout;
                    Cmd.ExecuteNonQuery();
                }
                finally
                {
                    Cmd.Dispose();
                }
            }
        }

        /// <summary>
        /// Main entry point: connects, prepares the schema, stores the product and server fields,
        /// then saves WhatSave with the Save method chosen by ProductId. For any id other than 1,
        /// 2, 3, 4, 5, 7, 8 or 13, the schema and version work still happens but nothing is saved.
        /// A WhatSave of the wrong type makes the cast throw InvalidCastException.
        /// </summary>
        public void SaveToDB(object WhatSave, DateTime TimeOfSnapshot, int ProductId, string ProductName, string ServerOrDomainName)
        {
            string sStage = string.Empty;
            string sConnectionString = DB_Utils.GetDBConnectString("SOFTWARE\\EllaVan\\SMSReg\\AddonsServerSettings\\", ProductName);

            if (string.IsNullOrEmpty(sConnectionString))
                throw new Exception(LocalizedResources.ResourceText055());

            // The title is set only when a progress window is attached. The stage suffix stays
            // empty for single-stage runs.
            if (pbar != null)
            {
                sStage = string.Empty;
                if (maxProgressStage > 1)
                    sStage = string.Format(LocalizedResources.ResourceText167(), currentProgressStage.ToString(), maxProgressStage.ToString());

                pbar.ShowTitle(LocalizedResources.ResourceText168() + Resource.DBSaver_RemoveOldRowsFrom1 + sStage);
                pbar.ShowProgress(0, string.Empty);
            }

            Trace.TraceInformation(Resource.DBSaver_StartSavingData);
            SqlConnection cnn = new SqlConnection(sConnectionString);
            cnn.Open();
            // The structure must exist before SaveSnapshot and the inserts run against its tables.
            DB_Utils.CreateDBStructure(cnn);

            // These fields must be set before the Save methods run, because SaveSnapshot and every
            // insert read them instead of taking parameters.
            m_iProductId = ProductId;
            m_ProductName = ProductName;
            m_ServerOrDomainName = ServerOrDomainName;

            DB_Utils.PopulateDBVersion(cnn, ProductId, ProductName.Split('\\')[0]);

            // The product ids are distinct, so at most one of these blocks runs per call.
            if (ProductId == 1)
            {
                Trace.TraceInformation(Resource.DBSaver_SavingADData);
                ADChanges adChanges = (ADChanges)WhatSave;
                SaveADCR(adChanges, TimeOfSnapshot, cnn);
            }

            if (ProductId == 2)
            {
                Trace.TraceInformation(Resource.DBSaver_SavingCRVMData);
                CRVMChanges crvmChanges = (CRVMChanges)WhatSave;
                SaveCRVMCR(crvmChanges, TimeOfSnapshot, cnn);
            }

            if (ProductId == 3)
            {
                Trace.TraceInformation(Resource.DBSaver_SavingGPData);
                GPChanges gpChanges = (GPChanges)WhatSave;
                SaveGPCR(gpChanges, TimeOfSnapshot, cnn);
            }

            // Stamps the server name on both FS collections before saving. SaveFSCR uses each
            // collection's own strServerName to strip paths and fill the where-string, so this
            // keeps them consistent with the snapshot row.
            if (ProductId == 4)
            {
                Trace.TraceInformation(Resource.DBSaver_SavingFSData);
                FSObjectDBSave fsObjectDBSave = (FSObjectDBSave)WhatSave;
                if (fsObjectDBSave.fsaccess != null)
                    fsObjectDBSave.fsaccess.strServerName = ServerOrDomainName;
                if (fsObjectDBSave.fschanges != null)
                    fsObjectDBSave.fschanges.strServerName = ServerOrDomainName;
                SaveFSCR(fsObjectDBSave, TimeOfSnapshot, cnn, ProductName);
            }

            if (ProductId == 5)
            {
                Trace.TraceInformation(Resource.DBSaver_SavingSQLData);
                SQLChanges sqlChanges = (SQLChanges)WhatSave;
                SaveSQLCR(sqlChanges, TimeOfSnapshot, cnn);
            }

            // ECR data arrives as the same ADChanges type as AD data but goes through SaveECR,
            // which builds its rows differently.
            if (ProductId == 7)
            {
                Trace.TraceInformation(Resource.DBSaver_SavingECRData);
                ADChanges ecrChanges = (ADChanges)WhatSave;
                SaveECR(ecrChanges, TimeOfSnapshot, cnn);
            }

            if (ProductId == 8)
            {
                Trace.TraceInformation(Resource.DBSaver_SavingSCData);
                SCChanges scChanges = (SCChanges)WhatSave;
                SaveSCCR(scChanges, TimeOfSnapshot, cnn, ProductName);
            }

            // Id 13 expects a plain collection of ReportString items rather than a change
            // container.
            if (ProductId == 13)
            {
                Trace.TraceInformation(Resource.DBSaver_SavingSPData);
                ICollection<ReportString> psResults = (ICollection<ReportString>)WhatSave;
                SavePSCRResults(psResults, TimeOfSnapshot, cnn);
            }
        }

        /// <summary>
        /// Saves report strings as Changes rows with one Levels row per reported property, all
        /// under a new snapshot. A null or empty collection only writes a trace and returns before
        /// any snapshot is created. A user stop is logged and swallowed; other
        /// ApplicationExceptions are logged and rethrown, and exceptions of other types pass
        /// straight through.
        /// </summary>
        private void SavePSCRResults(ICollection<ReportString> PSRes, DateTime TimeOfSnapshot, SqlConnection cnn)
        {
            int iSnapshotID;

            // Returning here, before SaveSnapshot, means an empty input leaves no snapshot row
            // behind.
            if (PSRes != null)
            {
                if (PSRes.Count != 0)
                    Trace.TraceInformation(Resource.DBSaver_BeginSavePSResData + PSRes.Count);
                else
                {
                    Trace.TraceInformation(Resource.DBSaver_PSCRCollectionWasNotFound);
                    return;
                }
            }
            else
            {
                Trace.TraceInformation(Resource.DBSaver_PSCRObjectWasIncorrect);
                return;
            }

            try
            {
                // An id of 0 means a snapshot for this product, time and server already exists, so
                // the whole set is skipped and no duplicate rows are written.
                SaveSnapshot(cnn, TimeOfSnapshot, out iSnapshotID);

                if (iSnapshotID == 0)
                    return;

                // Flag and id are set before the first cancellation check, so a stop during the
                // loop deletes the rows written under this snapshot.
                m_DataSaveflg = DataSaveflg.SPCR;
                m_iCurrentSnapshotId = iSnapshotID;

                // The step spreads progress updates over about 100 calls. With 2500 items the step
                // is 25, and the bar updates on every 25th item and on the last; with under 200
                // items the step is clamped to 1.
                int iProgerssCurrentValue = 0;
                int iProgerssCurrentStep = 1;
                if (pbar != null)
                {
                    pbar.min = 0;
                    pbar.max = PSRes.Count;
                    if (pbar.max < 1)
                        pbar.max = 1;

                    iProgerssCurrentValue = pbar.current;
                    iProgerssCurrentStep = pbar.max / 100;
                    if (iProgerssCurrentStep < 1)
                        iProgerssCurrentStep = 1;
                }

                Trace.TraceInformation(Resource.DBSaver_SavingActivityData);

                SqlParameter newParameter;
                SqlCommand adoCmd;
                DataRow newRow;
                SqlDataAdapter adapter;
                DataSet ds;
                DataTable table;
                string newParams;

                foreach (ReportString rs in PSRes)
                {
                    // Checked before each item, so on a stop the item in hand is not written and
                    // the rows already written under this snapshot are deleted.
                    CheckDBandExit(cnn);

                    if (pbar != null)
                    {
                        iProgerssCurrentValue++;

                        if ((iProgerssCurrentValue % iProgerssCurrentStep == 0) | (iProgerssCurrentValue == pbar.max))
                            pbar.ShowProgress(iProgerssCurrentValue, String.Format(LocalizedResources.ResourceText166(), pbar.current.ToString()));
                    }

                    // A missing time is replaced with today's date at midnight, so every item
                    // reaches the database with an event time.
                    if (rs.When == DateTime.MinValue)
                        rs.When = DateTime.Today;

                    // Builds the Changes parameter list and removes the time parameter from it.
                    // The removed span starts one character before "@" and is 9 + 2 = 11
                    // characters long, which covers the leading space, "@" and "EventTime"; ", "
                    // is then put in its place.
                    GetFieldsAndParametersLists(ref sFieldsList, ref sParamsList, aFieldsForCommonInsertion);
                    newParams = string.Empty;
                    if (sParamsList.Contains(string.Concat("@", aFieldsForCommonInsertion[8])))
                    {
                        int ix = sParamsList.IndexOf(string.Concat("@", aFieldsForCommonInsertion[8]));
                        if (ix >= 0)
                        {
                            newParams = sParamsList.Remove(ix - 1, aFieldsForCommonInsertion[8].Length + 2);
                            if (!string.IsNullOrEmpty(newParams))
                                newParams = newParams.Insert(ix - 1, ", ");
                        }
                    }

                    sInsertCommandSQL = string.Format(sInsertSQL, sInsertCommon, sFieldsList, newParams, aFieldsForCommonInsertion[0]);

                    // The select is rerun for every item, giving a fresh DataSet that holds only
                    // this item's new row as Added.
                    sSelectSQL = string.Format(sInsertSQLV, sInsertCommon) + Resource.DBSaver_SelectSQLSuffix;
                    adapter = new SqlDataAdapter();
                    adapter.SelectCommand = new SqlCommand(sSelectSQL, cnn);
                    ds = new DataSet();
                    adapter.Fill(ds, sInsertCommon);

                    table = ds.Tables[sInsertCommon];
                    newRow = table.NewRow();

                    // Placeholder values that let the row be added. The inserted data comes from
                    // the command parameters, which have no source columns and so are not filled
                    // from the row.
                    newRow[aFieldsForCommonInsertion[1]] = 0;
                    newRow[aFieldsForCommonInsertion[2]] = 0;
                    newRow[aFieldsForCommonInsertion[3]] = 0;
                    newRow[aFieldsForCommonInsertion[4]] = 0;
                    newRow[aFieldsForCommonInsertion[5]] = 0;
                    newRow[aFieldsForCommonInsertion[6]] = 0;
                    newRow[aFieldsForCommonInsertion[7]] = 0;
                    // Because missing times were replaced above, this branch runs for every item,
                    // and the command built earlier without the time parameter is rebuilt here
                    // with all parameters.
                    if (rs.When != DateTime.MinValue)
                    {
                        newRow[aFieldsForCommonInsertion[8]] = DateTime.Now;
                        GetFieldsAndParametersLists(ref sFieldsList, ref sParamsList, aFieldsForCommonInsertion);
                        sInsertCommandSQL = string.Format(sInsertSQL, sInsertCommon, sFieldsList, sParamsList, aFieldsForCommonInsertion[0]);
                    }

                    table.Rows.Add(newRow);
                    adoCmd = null;
                    adoCmd = new SqlCommand(sInsertCommandSQL, cnn);

                    newParameter = null;
                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[1]), aTypesCommon[1]);
                    newParameter.Value = m_iProductId;

                    // Ties the change to the snapshot. GPResetDataTable and the join-based cleanup
                    // helpers find this snapshot's changes through this column.
                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[2]), aTypesCommon[2]);
                    newParameter.Value = iSnapshotID;

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[3]), aTypesCommon[3]);
                    // The path is unescaped, null is turned into an empty string, and the result
                    // is cut to 1023 characters.
                    newParameter.Value = RemoveSlash(AD_Utils.UnescapeString(rs.ResourcePath));
                    newParameter.Value = FitsLength((string)newParameter.Value, aLengthesCommon[3]) ? (string)newParameter.Value : Substring((string)newParameter.Value, aLengthesCommon[3]);

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[4]), aTypesCommon[4]);
                    newParameter.Value = rs.EventType;

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[5]), aTypesCommon[5]);
                    newParameter.Value = rs.Type;

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[6]), aTypesCommon[6]);
                    // Report strings carry no author, so the who column is stored empty.
                    newParameter.Value = string.Empty;

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[7]), aTypesCommon[7]);
                    newParameter.Value = RemoveSlash(AD_Utils.UnescapeString(rs.Server));
                    newParameter.Value = FitsLength((string)newParameter.Value, aLengthesCommon[3]) ? (string)newParameter.Value : Substring((string)newParameter.Value, aLengthesCommon[3]);

                    if (rs.When != DateTime.MinValue)
                    {
                        newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[8]), aTypesCommon[8]);
                        newParameter.Value = rs.When;
                    }

                    // After Update, this output parameter holds the generated id of the new
                    // Changes row, which becomes the parent key of its Levels rows.
                    SqlParameter parRes = new SqlParameter(string.Concat("@", aFieldsForCommonInsertion[0]), aTypesCommon[0]);
                    parRes.Direction = ParameterDirection.Output;
                    adoCmd.Parameters.Add(parRes);

                    adapter.InsertCommand = adoCmd;
                    try
                    {
                        // Update runs the InsertCommand once for the single Added row and then
                        // accepts it. Errors are traced and rethrown to the caller.
                        adapter.Update(ds, sInsertCommon);
                    }
                    catch (COMException ex)
                    {
                        Trace.TraceError(Resource.DBSaver_ErrorDatabaseUpdated01);
                        Trace.TraceError(Resource.DBSaver_ErrorMessageStr + ex.Message);
                        Trace.TraceError(Resource.DBSaver_ErrorCodeStr + ex.ErrorCode.ToString());
                        throw ex;
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError(Resource.DBSaver_ErrorDatabaseUpdated01);
                        Trace.TraceError(Resource.DBSaver_ErrorExceptionStr + ex.Message);
                        throw ex;
                    }

                    int iChangeId = Convert.ToInt32(parRes.Value);

                    // One Levels row per reported property. A change with no properties leaves
                    // just the Changes row.
                    foreach (ReportProperty rp in rs.Properties)
                    {
                        adapter = new SqlDataAdapter();
                        sSelectSQL = string.Format(sInsertSQLV, sInsertLevels) + Resource.DBSaver_SelectSQLSuffix;
                        adapter.SelectCommand = new SqlCommand(sSelectSQL, cnn);
                        adapter.SelectCommand.CommandTimeout = 120;
                        ds = new DataSet();
                        adapter.Fill(ds, sInsertLevels);

                        table = ds.Tables[sInsertLevels];
                        newRow = table.NewRow();

                        newRow[aFieldsForLevelsInsertion[1]] = 0;
                        newRow[aFieldsForLevelsInsertion[2]] = 0;
                        newRow[aFieldsForLevelsInsertion[3]] = 0;
                        newRow[aFieldsForLevelsInsertion[4]] = 0;
                        newRow[aFieldsForLevelsInsertion[5]] = 0;
                        newRow[aFieldsForLevelsInsertion[6]] = 0;
                        table.Rows.Add(newRow);

                        GetFieldsAndParametersLists(ref sFieldsList, ref sParamsList, aFieldsForLevelsInsertion);
                        sInsertCommandSQL = string.Format(sInsertSQL, sInsertLevels, sFieldsList, sParamsList, aFieldsForLevelsInsertion[0]);
                        adoCmd = new SqlCommand(sInsertCommandSQL, cnn);
                        adapter.SelectCommand.CommandTimeout = 120;

                        newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[1]), aTypesLevels[1]);
                        newParameter.Value = iChangeId;

                        newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[2]), aTypesLevels[2]);
                        // Both name columns receive the display name, each cut to 254 characters.
                        newParameter.Value = RemoveSlash(rp.DisplayName);
                        newParameter.Value = FitsLength((string)newParameter.Value, aLengthesLevels[2]) ? (string)newParameter.Value : Substring((string)newParameter.Value, aLengthesLevels[2]);

                        newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[3]), aTypesLevels[3]);
                        newParameter.Value = RemoveSlash(rp.DisplayName);
                        newParameter.Value = FitsLength((string)newParameter.Value, aLengthesLevels[3]) ? (string)newParameter.Value : Substring((string)newParameter.Value, aLengthesLevels[3]);

                        newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[4]), aTypesLevels[4]);
                        // Old and new values go into NText columns, so they are unescaped but not
                        // cut.
                        newParameter.Value = AD_Utils.UnescapeString(RemoveSlash(rp.From));

                        newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[5]), aTypesLevels[5]);
                        newParameter.Value = AD_Utils.UnescapeString(RemoveSlash(rp.To));

                        newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[6]), aTypesLevels[6]);
                        newParameter.Value = 0;

                        SqlParameter p = new SqlParameter(string.Concat("@", aFieldsForLevelsInsertion[0]), aTypesLevels[0]);
                        p.Direction = ParameterDirection.Output;
                        adoCmd.Parameters.Add(p);

                        adapter.InsertCommand = adoCmd;
                        try
                        {
                            adapter.Update(ds, sInsertLevels);
                        }
                        catch (COMException ex)
                        {
                            Trace.TraceError(Resource.DBSaver_ErrorDatabaseUpdated04);
                            Trace.TraceError(Resource.DBSaver_ErrorMessageStr + ex.Message);
                            Trace.TraceError(Resource.DBSaver_ErrorCodeStr + ex.ErrorCode.ToString());
                            throw ex;
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceError(Resource.DBSaver_ErrorDatabaseUpdated04);
                            Trace.TraceError(Resource.DBSaver_ErrorExceptionStr + ex.Message);
                            throw ex;
                        }
                    }
                }

                // Reset only on success. After a stop these keep their values until the next save
                // sets them again.
                m_DataSaveflg = DataSaveflg.None;
                m_iCurrentSnapshotId = -1;
                Trace.TraceInformation(Resource.DBSaver_PSCRDataSaveComplete);
            }
            catch (ApplicationException ex)
            {
                if (ex.Message == sTaskCanceled)
                    Trace.TraceInformation(Resource.DBSaver_ExceptionStr + ex.Message);
                else
                {
                    Trace.TraceError(Resource.DBSaver_ExceptionErrorStr + ex.Message + Resource.DBSaver_ExceptionStackTrace + ex.StackTrace);
                    throw;
                }
            }
        }

        /// <summary>
        /// Saves SC changes with one Levels row per detail that has an old or new value, then
        /// prunes aged snapshots. The snapshot row is created before the null and empty checks, so
        /// a null or empty change set still leaves a snapshot row, and pruning only runs when the
        /// loop completes. Error traces name the zero-based change index and detail index.
        /// </summary>
        private void SaveSCCR(SCChanges SCChange, DateTime TimeOfSnapshot, SqlConnection cnn, string ProductName)
        {
            int iSnapshotID;
            long l64 = -1, l64Tmp = -1;

            try
            {
                // An id of 0 means a matching snapshot already exists; the method returns without
                // writing changes or pruning.
                SaveSnapshot(cnn, TimeOfSnapshot, out iSnapshotID);

                if (iSnapshotID == 0)
                    return;

                SCChanges oSCChanges = SCChange;
                if (oSCChanges == null)
                    return;

                if (oSCChanges.changes.Count == 0)
                {
                    return;
                }

                m_DataSaveflg = DataSaveflg.SCCR;
                m_iCurrentSnapshotId = iSnapshotID;

                int iProgerssCurrentValue = 0;
                int iProgerssCurrentStep = 1;
                if (pbar != null)
                {
                    pbar.min = 0;
                    pbar.max = oSCChanges.changes.Count;
                    if (pbar.max < 1)
                        pbar.max = 1;

                    iProgerssCurrentValue = pbar.current;
                    iProgerssCurrentStep = pbar.max / 100;
                    if (iProgerssCurrentStep < 1)
                        iProgerssCurrentStep = 1;
                }

                Trace.TraceInformation(Resource.DBSaver_SavingActivityData);

                // Counts changes from zero so the error traces can name the change that failed.
                l64Tmp = -1;
                foreach (SCChangeElem change in oSCChanges.changes)
                {
                    l64Tmp++;

                    CheckDBandExit(cnn);

                    if (pbar != null)
                    {
                        iProgerssCurrentValue++;

                        if ((iProgerssCurrentValue % iProgerssCurrentStep == 0) | (iProgerssCurrentValue == pbar.max))
                        {
                            pbar.ShowProgress(iProgerssCurrentValue, String.Format(LocalizedResources.ResourceText166(), pbar.current.ToString()));
                        }
                    }

                    // The time parameter is left out only when the change and the collection's
                    // first-snapshot time are both unset; either value is enough to send a time.
                    if ((change.when == DateTime.MinValue) && (SCChange.dt_First_Snapshot == DateTime.MinValue))
                    {
                        GetFieldsAndParametersLists(ref sFieldsList, ref sParamsList, aFieldsForCommonInsertion);
                        string newParams = string.Empty;
                        if (sParamsList.Contains(string.Concat("@", aFieldsForCommonInsertion[8])))
                        {
                            int ix = sParamsList.IndexOf(string.Concat("@", aFieldsForCommonInsertion[8]));
                            if (ix >= 0)
                            {
                                newParams = sParamsList.Remove(ix - 1, aFieldsForCommonInsertion[8].Length + 2);
                                if (!string.IsNullOrEmpty(newParams))
                                {
                                    newParams = newParams.Insert(ix - 1, ", ");
                                }
                            }
                        }

                        sInsertCommandSQL = string.Format(sInsertSQL, sInsertCommon, sFieldsList, newParams, aFieldsForCommonInsertion[0]);
                    }

                    // This select has no suffix, unlike the AD, ECR, PS and CRVM paths.
                    sSelectSQL = string.Format(sInsertSQLV, sInsertCommon);
                    SqlDataAdapter adapter = new SqlDataAdapter();
                    adapter.SelectCommand = new SqlCommand(sSelectSQL, cnn);
                    DataSet ds = new DataSet();
                    adapter.Fill(ds, sInsertCommon);

                    DataTable table = ds.Tables[sInsertCommon];
                    DataRow newRow = table.NewRow();

                    newRow[aFieldsForCommonInsertion[1]] = 0;
                    newRow[aFieldsForCommonInsertion[2]] = 0;
                    newRow[aFieldsForCommonInsertion[3]] = 0;
                    newRow[aFieldsForCommonInsertion[4]] = 0;
                    newRow[aFieldsForCommonInsertion[5]] = 0;
                    newRow[aFieldsForCommonInsertion[6]] = 0;
                    newRow[aFieldsForCommonInsertion[7]] = 0;
                    // When either time is known, the full command with the time parameter is
                    // rebuilt over any earlier text.
                    if ((change.when != DateTime.MinValue) || (SCChange.dt_First_Snapshot != DateTime.MinValue))
                    {
                        newRow[aFieldsForCommonInsertion[8]] = DateTime.Now;
                        GetFieldsAndParametersLists(ref sFieldsList, ref sParamsList, aFieldsForCommonInsertion);
                        sInsertCommandSQL = string.Format(sInsertSQL, sInsertCommon, sFieldsList, sParamsList, aFieldsForCommonInsertion[0]);
                    }

                    table.Rows.Add(newRow);
                    SqlCommand adoCmd = null;
                    adoCmd = new SqlCommand(sInsertCommandSQL, cnn);

                    SqlParameter newParameter = null;
                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[1]), aTypesCommon[1]);
                    newParameter.Value = m_iProductId;

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[2]), aTypesCommon[2]);
                    newParameter.Value = iSnapshotID;

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[3]), aTypesCommon[3]);
                    newParameter.Value = RemoveSlash(change.strObjectPath);
                    newParameter.Value = FitsLength((string)newParameter.Value, aLengthesCommon[3]) ? (string)newParameter.Value : Substring((string)newParameter.Value, aLengthesCommon[3]);

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[4]), aTypesCommon[4]);
                    string sTypeTmp = string.Empty;
                    // The first letter is raised to upper case, so "user" becomes "User". A
                    // missing type is stored as a fixed resource text instead of an empty string.
                    if (!string.IsNullOrEmpty(change.strObjectType))
                        sTypeTmp = change.strObjectType.Substring(0, 1).ToUpper() + change.strObjectType.Substring(1);
                    else
                        sTypeTmp = Resource.DBSaver_TypeWasNotFound;
                    newParameter.Value = RemoveSlash(string.IsNullOrEmpty(sTypeTmp) ? string.Empty : sTypeTmp);
                    newParameter.Value = FitsLength((string)newParameter.Value, aLengthesCommon[4]) ? (string)newParameter.Value : Substring((string)newParameter.Value, aLengthesCommon[4]);

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[5]), aTypesCommon[5]);
                    newParameter.Value = change.ctChangeType;

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[6]), aTypesCommon[6]);
                    string sWhoTmp = string.Empty;
                    // A change without audit data gets a fixed resource text. Otherwise the
                    // who-string comes from ADChanges, with a second fixed text when that string
                    // is empty.
                    if (change.Audit == null)
                        sWhoTmp = Resource.DBSaver_AuditModulesCollectionWasEmpty;
                    else
                    {
                        sWhoTmp = ADChanges.GetWhoChangedString(change.hWhoChanged, true);
                        if (string.IsNullOrEmpty(sWhoTmp))
                            sWhoTmp = Resource.DBSaver_WithoutModification;
                    }
                    newParameter.Value = RemoveSlash(string.IsNullOrEmpty(sWhoTmp) ? string.Empty : sWhoTmp);
                    newParameter.Value = FitsLength((string)newParameter.Value, aLengthesCommon[6]) ? (string)newParameter.Value : Substring((string)newParameter.Value, aLengthesCommon[6]);

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[7]), aTypesCommon[7]);
                    // The server name comes from the change collection and is not cut to the
                    // column limit.
                    newParameter.Value = RemoveSlash(string.IsNullOrEmpty(SCChange.strServerName) ? string.Empty : SCChange.strServerName);

                    if ((change.when != DateTime.MinValue) || (SCChange.dt_First_Snapshot != DateTime.MinValue))
                    {
                        newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[8]), aTypesCommon[8]);
                        // The change's own time wins; the collection's first-snapshot time is used
                        // only when the change has none.
                        if (change.when != DateTime.MinValue)
                            newParameter.Value = change.when;
                        else if (SCChange.dt_First_Snapshot != DateTime.MinValue)
                            newParameter.Value = SCChange.dt_First_Snapshot;
                    }

                    SqlParameter parRes = new SqlParameter(string.Concat("@", aFieldsForCommonInsertion[0]), aTypesCommon[0]);
                    parRes.Direction = ParameterDirection.Output;
                    adoCmd.Parameters.Add(parRes);

                    adapter.InsertCommand = adoCmd;
                    try
                    {
                        adapter.Update(ds, sInsertCommon);
                    }
                    catch (COMException ex)
                    {
                        Trace.TraceError(Resource.DBSaver_ErrorDatabaseUpdated02);
                        Trace.TraceError(Resource.DBSaver_ErrorReferenceToObject + l64Tmp.ToString());
                        Trace.TraceError(Resource.DBSaver_ErrorMessageStr + ex.Message);
                        Trace.TraceError(Resource.DBSaver_ErrorCodeStr + ex.ErrorCode.ToString());
                        throw ex;
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError(Resource.DBSaver_ErrorDatabaseUpdated02);
                        Trace.TraceError(Resource.DBSaver_ErrorReferenceToObject + l64Tmp.ToString());
                        Trace.TraceError(Resource.DBSaver_ErrorExceptionStr + ex.Message);
                        throw ex;
                    }

                    int iChangeId = Convert.ToInt32(parRes.Value);

                    // Counts only the details actually written, for the error traces below.
                    l64 = -1;
                    foreach (SCChangeDetails cd in change.arrDetails)
                    {
                        // Details with both old and new values empty are skipped and produce no
                        // Levels row.
                        if (!string.IsNullOrEmpty(cd.strOldVal) || !string.IsNullOrEmpty(cd.strNewVal))
                        {
                            l64++;

                            adapter = new SqlDataAdapter();
                            sSelectSQL = string.Format(sInsertSQLV, sInsertLevels);
                            adapter.SelectCommand = new SqlCommand(sSelectSQL, cnn);
                            ds = new DataSet();
                            adapter.Fill(ds, sInsertLevels);

                            table = ds.Tables[sInsertLevels];
                            newRow = table.NewRow();

                            newRow[aFieldsForLevelsInsertion[1]] = 0;
                            newRow[aFieldsForLevelsInsertion[2]] = 0;
                            newRow[aFieldsForLevelsInsertion[3]] = 0;
                            newRow[aFieldsForLevelsInsertion[4]] = 0;
                            newRow[aFieldsForLevelsInsertion[5]] = 0;
                            newRow[aFieldsForLevelsInsertion[6]] = 0;
                            table.Rows.Add(newRow);

                            GetFieldsAndParametersLists(ref sFieldsList, ref sParamsList, aFieldsForLevelsInsertion);
                            sInsertCommandSQL = string.Format(sInsertSQL, sInsertLevels, sFieldsList, sParamsList, aFieldsForLevelsInsertion[0]);
                            adoCmd = new SqlCommand(sInsertCommandSQL, cnn);

                            newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[1]), aTypesLevels[1]);
                            newParameter.Value = iChangeId;

                            newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[2]), aTypesLevels[2]);
                            newParameter.Value = RemoveSlash(cd.strPropName);
                            newParameter.Value = FitsLength((string)newParameter.Value, aLengthesLevels[2]) ? (string)newParameter.Value : Substring((string)newParameter.Value, aLengthesLevels[2]);

                            newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[3]), aTypesLevels[3]);
                            newParameter.Value = string.Empty;

                            string sOldValue = string.Empty;
                            string sNewValue = string.Empty;
                            // For multi-value changes, two resource tokens are removed from both
                            // values and a third is replaced with a resource text. Single-value
                            // changes keep their values as they are.
                            if (Convert.ToInt32(change.MultuValue) != 0)
                            {
                                if (!string.IsNullOrEmpty(cd.strNewVal))
                                {
                                    sNewValue = cd.strNewVal;
                                    sNewValue = sNewValue.Replace(Resource.DBSaver_MultiValueToken1, string.Empty);
                                    sNewValue = sNewValue.Replace(Resource.DBSaver_MultiValueToken2, string.Empty);
                                    sNewValue = sNewValue.Replace(Resource.DBSaver_MultiValueToken3, Resource.DBSaver_MultiValueReplacement);
                                }

                                if (!string.IsNullOrEmpty(cd.strOldVal))
                                {
                                    sOldValue = cd.strOldVal;
                                    sOldValue = sOldValue.Replace(Resource.DBSaver_MultiValueToken1, string.Empty);
                                    sOldValue = sOldValue.Replace(Resource.DBSaver_MultiValueToken2, string.Empty);
                                    sOldValue = sOldValue.Replace(Resource.DBSaver_MultiValueToken3, Resource.DBSaver_MultiValueReplacement);
                                }
                            }
                            else
                            {
                                sOldValue = cd.strOldVal;
                                sNewValue = cd.strNewVal;
                            }

                            newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[4]), aTypesLevels[4]);
                            // An explicit empty marker or an empty value stores an empty string;
                            // otherwise the value is unescaped.
                            newParameter.Value = (cd.bOldEmpty || string.IsNullOrEmpty(sOldValue)) ?
                                                 string.Empty :                                                
                                                 AD_Utils.UnescapeString(sOldValue);

                            newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[5]), aTypesLevels[5]);
                            newParameter.Value = (cd.bNewEmpty || string.IsNullOrEmpty(sNewValue)) ?
                                                 string.Empty : 
                                                 AD_Utils.UnescapeString(sNewValue);

                            newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[6]), aTypesLevels[6]);
                            // The multi-value flag belongs to the change, so every detail row of
                            // one change gets the same value.
                            newParameter.Value = Convert.ToInt32(change.MultuValue);

                            SqlParameter p = new SqlParameter(string.Concat("@", aFieldsForLevelsInsertion[0]), aTypesLevels[0]);
                            p.Direction = ParameterDirection.Output;
                            adoCmd.Parameters.Add(p);

                            adapter.InsertCommand = adoCmd;
                            try
                            {
                                adapter.Update(ds, sInsertLevels);
                            }
                            catch (COMException ex)
                            {
                                Trace.TraceError(Resource.DBSaver_ErrorDatabaseUpdated03);
                                Trace.TraceError(Resource.DBSaver_ErrorReferenceToObject + l64Tmp.ToString() + Resource.DBSaver_ErrorMiddlePartOfTheMessage + l64.ToString());
                                Trace.TraceError(Resource.DBSaver_ErrorMessageStr + ex.Message);
                                Trace.TraceError(Resource.DBSaver_ErrorCodeStr + ex.ErrorCode.ToString());
                                throw ex;
                            }
                            catch (Exception ex)
                            {
                                Trace.TraceError(Resource.DBSaver_ErrorDatabaseUpdated03);
                                Trace.TraceError(Resource.DBSaver_ErrorReferenceToObject + l64Tmp.ToString() + Resource.DBSaver_ErrorMiddlePartOfTheMessage + l64.ToString());
                                Trace.TraceError(Resource.DBSaver_ErrorExceptionStr + ex.Message);
                                throw ex;
                            }
                        }
                    }
                }

                // Pruning runs only after every change was written. A stop or error throws past
                // this call.
                DeleteSnapshots(cnn, ProductName);

                m_DataSaveflg = DataSaveflg.None;
                m_iCurrentSnapshotId = -1;
                Trace.TraceInformation(Resource.DBSaver_PSCRDataSaveComplete);
            }
            catch (ApplicationException ex)
            {
                if (ex.Message == sTaskCanceled)
                    Trace.TraceInformation(Resource.DBSaver_ExceptionStr + ex.Message);
                else
                {
                    Trace.TraceError(Resource.DBSaver_ExceptionErrorStr + ex.Message + Resource.DBSaver_ExceptionStackTrace + ex.StackTrace);
                    throw;
                }
            }
        }

        /// <summary>
        /// Saves ECR changes like SaveADCR, writing each change, its Levels rows and its object
        /// properties, but without per-insert error traces: SQL errors from the inserts go straight
        /// to the caller. A null or empty set returns after the snapshot row is made. A user stop
        /// is logged and swallowed.
        /// </summary>
        private void SaveECR(ADChanges ADChange, DateTime TimeOfSnapshot, SqlConnection cnn)
        {
            ADChanges AdChanges = null;
            int iSnapshotID;

            try
            {
                // The count is traced before the snapshot is made, so it is logged even when the
                // save is skipped as a duplicate.
                if (ADChange != null && ADChange.changes != null)
                    Trace.TraceInformation(Resource.DBSaver_FoundNumberOfRecords + ADChange.changes.Count);

                // Used only as the counter passed to Perform_GC.
                long l64Tmp = -1;
                SaveSnapshot(cnn, TimeOfSnapshot, out iSnapshotID);

                if (iSnapshotID == 0)
                    return;

                AdChanges = ADChange;
                if (AdChanges == null)
                    return;

                if (AdChanges.changes.Count == 0)
                {
                    return;
                }

                m_DataSaveflg = DataSaveflg.ECR;
                m_iCurrentSnapshotId = iSnapshotID;

                int iProgerssCurrentValue = 0;
                int iProgerssCurrentStep = 1;
                if (pbar != null)
                {
                    pbar.min = 0;
                    pbar.max = AdChanges.changes.Count;
                    if (pbar.max < 1)
                        pbar.max = 1;

                    iProgerssCurrentValue = pbar.current;
                    iProgerssCurrentStep = pbar.max / 100;
                    if (iProgerssCurrentStep < 1)
                        iProgerssCurrentStep = 1;
                }

                Trace.TraceInformation(Resource.DBSaver_SavingActivityData);
                foreach (ADChangeElem change in AdChanges.changes)
                {
                    CheckDBandExit(cnn);

                    if (pbar != null)
                    {
                        iProgerssCurrentValue++;

                        if ((iProgerssCurrentValue % iProgerssCurrentStep == 0) | (iProgerssCurrentValue == pbar.max))
                        {
                            pbar.ShowProgress(iProgerssCurrentValue, String.Format(LocalizedResources.ResourceText166(), pbar.current.ToString()));
                        }
                    }

                    if (change.when == DateTime.MinValue)
                    {
                        GetFieldsAndParametersLists(ref sFieldsList, ref sParamsList, aFieldsForCommonInsertion);
                        string newParams = string.Empty;
                        if (sParamsList.Contains(string.Concat("@", aFieldsForCommonInsertion[8])))
                        {
                            int ix = sParamsList.IndexOf(string.Concat("@", aFieldsForCommonInsertion[8]));
                            if (ix >= 0)
                            {
                                newParams = sParamsList.Remove(ix - 1, aFieldsForCommonInsertion[8].Length + 2);
                                if (!string.IsNullOrEmpty(newParams))
                                {
                                    newParams = newParams.Insert(ix - 1, ", ");
                                }
                            }
                        }

                        sInsertCommandSQL = string.Format(sInsertSQL, sInsertCommon, sFieldsList, newParams, aFieldsForCommonInsertion[0]);
                    }

                    sSelectSQL = string.Format(sInsertSQLV, sInsertCommon) + Resource.DBSaver_SelectSQLSuffix;
                    SqlDataAdapter adapter = new SqlDataAdapter();
                    adapter.SelectCommand = new SqlCommand(sSelectSQL, cnn);
                    // The select and the inserts on this path use the timeout from the settings
                    // reader.
                    adapter.SelectCommand.CommandTimeout = timeoutManager.OperationTimeout;

                    DataSet ds = new DataSet();
                    adapter.Fill(ds, sInsertCommon);

                    DataTable table = ds.Tables[sInsertCommon];
                    DataRow newRow = table.NewRow();

                    newRow[aFieldsForCommonInsertion[1]] = 0;
                    newRow[aFieldsForCommonInsertion[2]] = 0;
                    newRow[aFieldsForCommonInsertion[3]] = 0;
                    newRow[aFieldsForCommonInsertion[4]] = 0;
                    newRow[aFieldsForCommonInsertion[5]] = 0;
                    newRow[aFieldsForCommonInsertion[6]] = 0;
                    newRow[aFieldsForCommonInsertion[7]] = 0;
                    if (change.when != DateTime.MinValue)
                    {
                        newRow[aFieldsForCommonInsertion[8]] = DateTime.Now;
                        GetFieldsAndParametersLists(ref sFieldsList, ref sParamsList, aFieldsForCommonInsertion);
                        sInsertCommandSQL = string.Format(sInsertSQL, sInsertCommon, sFieldsList, sParamsList, aFieldsForCommonInsertion[0]);
                    }

                    table.Rows.Add(newRow);
                    SqlCommand adoCmd = null;
                    adoCmd = new SqlCommand(sInsertCommandSQL, cnn);
                    adoCmd.CommandTimeout = timeoutManager.OperationTimeout;

                    SqlParameter newParameter = null;
                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[1]), aTypesCommon[1]);
                    newParameter.Value = m_iProductId;

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[2]), aTypesCommon[2]);
                    newParameter.Value = iSnapshotID;

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[3]), aTypesCommon[3]);
                    // The path is turned from null to empty, unescaped, and then cut to 1023
                    // characters.
                    newParameter.Value = AD_Utils.UnescapeString(RemoveSlash(change.strObjectPath));
                    newParameter.Value = FitsLength((string)newParameter.Value, aLengthesCommon[3]) ? (string)newParameter.Value : Substring((string)newParameter.Value, aLengthesCommon[3]);

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[4]), aTypesCommon[4]);
                    string sTypeTmp = string.Empty;
                    if (!string.IsNullOrEmpty(change.strObjectType))
                        sTypeTmp = change.strObjectType.Substring(0, 1).ToUpper() + change.strObjectType.Substring(1);
                    else
                        sTypeTmp = Resource.DBSaver_TypeWasNotFound;
                    newParameter.Value = RemoveSlash(AD_Utils.UnescapeString(string.IsNullOrEmpty(sTypeTmp) ? string.Empty : sTypeTmp));
                    newParameter.Value = FitsLength((string)newParameter.Value, aLengthesCommon[4]) ? (string)newParameter.Value : Substring((string)newParameter.Value, aLengthesCommon[4]);

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[5]), aTypesCommon[5]);
                    newParameter.Value = change.ctChangeType;

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[6]), aTypesCommon[6]);
                    // Changes with no recorded author get a fixed resource text. The result is
                    // unescaped but not cut to the who column's length.
                    string sWhoTmp = ADChanges.GetWhoChangedString(change.hWhoChanged, true);
                    if (string.IsNullOrEmpty(sWhoTmp))
                        sWhoTmp = Resource.DBSaver_WithoutModification;
                    newParameter.Value = AD_Utils.UnescapeString(RemoveSlash(string.IsNullOrEmpty(sWhoTmp) ? string.Empty : sWhoTmp));

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[7]), aTypesCommon[7]);
                    newParameter.Value = string.Empty;
                    // A failure inside GetWhere is traced and the where value is left empty, so
                    // the change is still saved.
                    try
                    {
                        if (!string.IsNullOrEmpty(change.GetWhere()))
                        {
                            string strWhere = change.GetWhere();
                            newParameter.Value = RemoveSlash(string.IsNullOrEmpty(strWhere) ? string.Empty : AD_Utils.UnescapeString(strWhere));
                            newParameter.Value = FitsLength((string)newParameter.Value, aLengthesCommon[7]) ? (string)newParameter.Value : Substring((string)newParameter.Value, aLengthesCommon[7]);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError(Resource.DBSaver_ErrorImpossibleToGetDomain + ex.ToString());
                        newParameter.Value = string.Empty;
                    }

                    if (change.when != DateTime.MinValue)
                    {
                        newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[8]), aTypesCommon[8]);
                        newParameter.Value = change.when;
                    }

                    SqlParameter parRes = new SqlParameter(string.Concat("@", aFieldsForCommonInsertion[0]), aTypesCommon[0]);
                    parRes.Direction = ParameterDirection.Output;
                    adoCmd.Parameters.Add(parRes);

                    adapter.InsertCommand = adoCmd;
                    // No local handler: an insert error leaves the method and is not caught by the
                    // ApplicationException handler below.
                    adapter.Update(ds, sInsertCommon);

                    int iChangeId = Convert.ToInt32(parRes.Value);

                    foreach (ADChangeDetails cd in change.arrDetails)
                    {
                        adapter = new SqlDataAdapter();
                        sSelectSQL = string.Format(sInsertSQLV, sInsertLevels) + Resource.DBSaver_SelectSQLSuffix;
                        adapter.SelectCommand = new SqlCommand(sSelectSQL, cnn);
                        adapter.SelectCommand.CommandTimeout = timeoutManager.OperationTimeout;
                        ds = new DataSet();
                        adapter.Fill(ds, sInsertLevels);

                        table = ds.Tables[sInsertLevels];
                        newRow = table.NewRow();

                        newRow[aFieldsForLevelsInsertion[1]] = 0;
                        newRow[aFieldsForLevelsInsertion[2]] = 0;
                        newRow[aFieldsForLevelsInsertion[3]] = 0;
                        newRow[aFieldsForLevelsInsertion[4]] = 0;
                        newRow[aFieldsForLevelsInsertion[5]] = 0;
                        newRow[aFieldsForLevelsInsertion[6]] = 0;
                        table.Rows.Add(newRow);

                        GetFieldsAndParametersLists(ref sFieldsList, ref sParamsList, aFieldsForLevelsInsertion);
                        sInsertCommandSQL = string.Format(sInsertSQL, sInsertLevels, sFieldsList, sParamsList, aFieldsForLevelsInsertion[0]);
                        adoCmd = new SqlCommand(sInsertCommandSQL, cnn);
                        adoCmd.CommandTimeout = timeoutManager.OperationTimeout;

                        newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[1]), aTypesLevels[1]);
                        newParameter.Value = iChangeId;

                        newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[2]), aTypesLevels[2]);
                        newParameter.Value = RemoveSlash(cd.strPropName);
                        newParameter.Value = FitsLength((string)newParameter.Value, aLengthesLevels[2]) ? (string)newParameter.Value : Substring((string)newParameter.Value, aLengthesLevels[2]);

                        newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[3]), aTypesLevels[3]);
                        // Levels column 3 takes the property's full name, while column 2 takes its
                        // short name.
                        newParameter.Value = RemoveSlash(cd.strPropName_Full);
                        newParameter.Value = FitsLength((string)newParameter.Value, aLengthesLevels[3]) ? (string)newParameter.Value : Substring((string)newParameter.Value, aLengthesLevels[3]);

                        newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[4]), aTypesLevels[4]);
                        newParameter.Value = (cd.bOldEmpty || string.IsNullOrEmpty(cd.strOldVal)) ? string.Empty : AD_Utils.UnescapeString(cd.strOldVal);

                        newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[5]), aTypesLevels[5]);
                        newParameter.Value = (cd.bNewEmpty || string.IsNullOrEmpty(cd.strNewVal)) ? string.Empty : AD_Utils.UnescapeString(cd.strNewVal);

                        newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[6]), aTypesLevels[6]);
                        // The multi-value flag is 1 or 0; ECR rows never receive the value 2 used
                        // on the AD path.
                        newParameter.Value = (cd.bMulti == true) ? 1 : 0;

                        SqlParameter p = new SqlParameter(string.Concat("@", aFieldsForLevelsInsertion[0]), aTypesLevels[0]);
                        p.Direction = ParameterDirection.Output;
                        adoCmd.Parameters.Add(p);

                        adapter.InsertCommand = adoCmd;
                        adapter.Update(ds, sInsertLevels);

                        // Perform_GC receives the shared counter by reference after each detail
                        // and after each change.
                        AD_Utils.Perform_GC(ref l64Tmp, 100);
                    }

                    // Object properties are written after the details and point to the same change
                    // id.
                    SaveADChangeObjProperties(iChangeId, change.htObjProps, cnn);

                    AD_Utils.Perform_GC(ref l64Tmp, 100);
                }

                m_DataSaveflg = DataSaveflg.None;
                m_iCurrentSnapshotId = -1;
                Trace.TraceInformation(Resource.DBSaver_PSCRDataSaveComplete);
            }
            catch (ApplicationException ex)
            {
                if (ex.Message == sTaskCanceled)
                    Trace.TraceInformation(Resource.DBSaver_ExceptionStr + ex.Message);
                else
                {
                    Trace.TraceError(Resource.DBSaver_ExceptionErrorStr + ex.Message + Resource.DBSaver_ExceptionStackTrace + ex.StackTrace);
                    throw;
                }
            }
        }

        /// <summary>
        /// Saves SQL changes through two fixed commands taken from resources, reused for every row
        /// with new parameter values each time. Each change row's id comes back from ExecuteScalar
        /// and is used as the parent of its detail rows. The snapshot row is made before the null
        /// and empty checks. Cancellation is checked after each change's details are written.
        /// </summary>
        private void SaveSQLCR(SQLChanges SQLChange, DateTime TimeOfSnapshot, SqlConnection cnn)
        {
            SQLChanges SQLChanges = null;
            int iSnapshotID;

            try
            {
                int iProgerssCurrentValue = 0;
                int iProgerssCurrentStep = 1;

                SaveSnapshot(cnn, TimeOfSnapshot, out iSnapshotID);

                if (iSnapshotID == 0)
                    return;

                SQLChanges = SQLChange;
                if (SQLChanges == null)
                    return;

                if (SQLChanges.changes.Count == 0)
                {
                    return;
                }

                m_DataSaveflg = DataSaveflg.SQLCR;
                m_iCurrentSnapshotId = iSnapshotID;

                if (pbar != null)
                {
                    pbar.min = 0;
                    pbar.max = SQLChanges.changes.Count;
                    if (pbar.max < 1)
                        pbar.max = 1;

                    iProgerssCurrentValue = pbar.current;
                    iProgerssCurrentStep = pbar.max / 100;
                    if (iProgerssCurrentStep < 1)
                        iProgerssCurrentStep = 1;
                }

                Trace.TraceInformation(Resource.DBSaver_SavingActivityData);
                Trace.TraceInformation(Resource.DBSaver_TotalNumberOfRecordsFound + SQLChanges.changes.Count);

                // Built once and reused. Only the parameter values change per row, and each change
                // row's id is read back with ExecuteScalar.
                SqlCommand cmdInsChanges = new SqlCommand();
                cmdInsChanges.CommandText = Resource.DBSaver_InsertRowSQLArchive;
                cmdInsChanges.Connection = cnn;

                // Parameters are added under literal names but later looked up by resource
                // strings. The two must match, or the lookup by name fails.
                cmdInsChanges.Parameters.Add("EllaVanProductID", SqlDbType.Int);
                cmdInsChanges.Parameters.Add("AuditConfigurationId", SqlDbType.Int);
                cmdInsChanges.Parameters.Add("ObjectPath", SqlDbType.NVarChar);
                cmdInsChanges.Parameters.Add("ObjectType", SqlDbType.NVarChar);
                cmdInsChanges.Parameters.Add("ActivityType", SqlDbType.Int);
                cmdInsChanges.Parameters.Add("Who", SqlDbType.NVarChar);
                cmdInsChanges.Parameters.Add("WhereString", SqlDbType.NVarChar);
                cmdInsChanges.Parameters.Add("ActivityTime", SqlDbType.DateTime);
                cmdInsChanges.Parameters.Add("LocalAuditActivityStr", SqlDbType.NVarChar);

                // Detail command for the rows under each change. LocalAuditChangeID receives the
                // id returned by the change insert.
                SqlCommand cmdInsDetails = new SqlCommand();
                cmdInsDetails.CommandText = Resource.DBSaver_InsertRowDetailsSQLCRArchive;
                cmdInsDetails.Connection = cnn;

                cmdInsDetails.Parameters.Add("LocalAuditChangeID", SqlDbType.Int);
                cmdInsDetails.Parameters.Add("DisplayName", SqlDbType.NVarChar);
                cmdInsDetails.Parameters.Add("PropertyName", SqlDbType.NVarChar);
                cmdInsDetails.Parameters.Add("OldValue", SqlDbType.NText);
                cmdInsDetails.Parameters.Add("NewValue", SqlDbType.NText);
                cmdInsDetails.Parameters.Add("IsMultiValue", SqlDbType.Int);

                // No cancellation check comes before the first change; the check at the bottom of
                // the loop runs after each change and its details.
                foreach (SQLChangeElem change in SQLChanges.changes)
                {
                    if (pbar != null)
                    {
                        iProgerssCurrentValue++;

                        if ((iProgerssCurrentValue % iProgerssCurrentStep == 0) | (iProgerssCurrentValue == pbar.max))
                        {
                            pbar.ShowProgress(iProgerssCurrentValue, String.Format(LocalizedResources.ResourceText166(), pbar.current.ToString()));
                        }
                    }

                    cmdInsChanges.Parameters[Resource.DBSaver_EllaVanProductIDStr].Value = m_iProductId;
                    cmdInsChanges.Parameters[Resource.DBSaver_AuditConfigurationIdStr].Value = iSnapshotID;
                    // The path is cut to 1023 characters, unescaped, and everything up to and
                    // including the first colon is dropped. "srv:db.dbo.t" becomes "db.dbo.t", and
                    // a path with no colon is kept whole.
                    string strTmp = AD_Utils.UnescapeString(Substring(RemoveSlash(change.strObjectPath), aLengthesCommon[3]));
                    int iTmp = strTmp.IndexOf(':');

                    if (iTmp > -1)
                        strTmp = strTmp.Substring(iTmp + 1);

                    cmdInsChanges.Parameters[Resource.DBSaver_ObjectPathStr].Value = strTmp;

                    // Capitalizes the first letter of the type, and an empty type stays empty here
                    // instead of using a fixed text.
                    string sTempTmp = string.IsNullOrEmpty(change.strObjectType) ? string.Empty : (change.strObjectType.Substring(0, 1).ToUpper() + change.strObjectType.Substring(1));
                    cmdInsChanges.Parameters[Resource.DBSaver_ObjectTypeStr].Value = AD_Utils.UnescapeString(Substring(sTempTmp, aLengthesCommon[4]));
                    cmdInsChanges.Parameters[Resource.DBSaver_ActivityTypeStr].Value = change.ctChangeType;
                    cmdInsChanges.Parameters[Resource.DBSaver_WhoStr].Value = Substring(string.IsNullOrEmpty(change.who) ? string.Empty : change.who, aLengthesCommon[6]);
                    // The where-string is the server or domain name stored for the whole save, not
                    // a value carried by the change.
                    cmdInsChanges.Parameters[Resource.DBSaver_WhereStringStr].Value = AD_Utils.UnescapeString(Substring(string.IsNullOrEmpty(m_ServerOrDomainName) ? string.Empty : m_ServerOrDomainName, aLengthesCommon[7]));
                    // A change without its own time is stamped with the snapshot time.
                    cmdInsChanges.Parameters[Resource.DBSaver_ActivityTimeStr].Value = change.when == DateTime.MinValue ? (object)TimeOfSnapshot : change.when;
                    cmdInsChanges.Parameters[Resource.DBSaver_LocalAuditActivityStrStr].Value = change.Workstation;

                    // ExecuteScalar returns the first column of the first row from the resource
                    // SQL. That value is passed unchanged as the parent key of the detail rows.
                    object oLocalAuditChangeId = cmdInsChanges.ExecuteScalar();

                    foreach (SQLChangeDetails cd in change.arrDetails)
                    {
                        cmdInsDetails.Parameters[Resource.DBSaver_LocalAuditChangeID].Value = oLocalAuditChangeId;
                        // DisplayName is cut to 254 characters, while PropertyName gets the full
                        // name.
                        cmdInsDetails.Parameters[Resource.DBSaver_DisplayNameStr].Value = Substring(cd.strPropName, aLengthesLevels[2]);
                        cmdInsDetails.Parameters[Resource.DBSaver_PropertyNameStr].Value = cd.strPropName;
                        cmdInsDetails.Parameters[Resource.DBSaver_OldValueStr].Value = (cd.bOldEmpty || string.IsNullOrEmpty(cd.strOldVal)) ? string.Empty : AD_Utils.UnescapeString(cd.strOldVal);
                        cmdInsDetails.Parameters[Resource.DBSaver_NewValueStr].Value = (cd.bNewEmpty || string.IsNullOrEmpty(cd.strNewVal)) ? string.Empty : AD_Utils.UnescapeString(cd.strNewVal);
                        cmdInsDetails.Parameters[Resource.DBSaver_IsMultiValueStr].Value = (cd.bMulti) ? 1 : 0;
                        cmdInsDetails.ExecuteNonQuery();
                    }

                    // Checking after the details means a stop never leaves a change row without
                    // its details before cleanup starts.
                    CheckDBandExit(cnn);
                }

                m_DataSaveflg = DataSaveflg.None;
                m_iCurrentSnapshotId = -1;
            }
            catch (ApplicationException ex)
            {
                if (ex.Message == sTaskCanceled)
                    Trace.TraceInformation(Resource.DBSaver_SQLCRExceptionStr + ex.Message);
                else
                {
                    Trace.TraceError(Resource.DBSaver_SQLCRExceptionErrorStr + ex.Message + Resource.DBSaver_ExceptionStackTrace + ex.StackTrace);
                    throw;
                }
            }
        }

        /// <summary>
        /// Saves AD changes: one Changes row per change, one Levels row per detail and
        /// object-property rows from the change's property table. Insert failures are traced with
        /// the change index and detail index, then rethrown. A null or empty set returns after the
        /// snapshot row is made. A user stop is logged and swallowed.
        /// </summary>
        private void SaveADCR(ADChanges ADChange, DateTime TimeOfSnapshot, SqlConnection cnn)
        {
            ADChanges AdChanges = null;
            int iSnapshotID;

            if (ADChange != null && ADChange.changes != null)
                Trace.TraceInformation(Resource.DBSaver_ADTotalNumberOfRecordsFound + ADChange.changes.Count);

            // l64Tmp is the zero-based change index and l64 the detail index within it, both for
            // error traces; l64GC is only the counter handed to Perform_GC.
            long l64 = -1;
            long l64Tmp = -1;
            long l64GC = -1;

            try
            {
                SaveSnapshot(cnn, TimeOfSnapshot, out iSnapshotID);
                if (iSnapshotID == 0)
                    return;

                AdChanges = ADChange;
                if (AdChanges == null)
                    return;

                if (AdChanges.changes.Count == 0)
                {
                    return;
                }

                m_DataSaveflg = DataSaveflg.AD;
                m_iCurrentSnapshotId = iSnapshotID;

                int iProgerssCurrentValue = 0;
                int iProgerssCurrentStep = 1;
                if (pbar != null)
                {
                    pbar.min = 0;
                    pbar.max = AdChanges.changes.Count;
                    if (pbar.max < 1)
                        pbar.max = 1;

                    iProgerssCurrentValue = pbar.current;
                    iProgerssCurrentStep = pbar.max / 100;
                    if (iProgerssCurrentStep < 1)
                        iProgerssCurrentStep = 1;
                }

                Trace.TraceInformation(Resource.DBSaver_SavingActivityData);

                SqlDataAdapter adapter;
                DataSet ds;
                DataTable table;
                DataRow newRow;

                SqlParameter newParameter;
                SqlCommand adoCmd = null;

                l64Tmp = -1;
                foreach (ADChangeElem change in AdChanges.changes)
                {
                    l64Tmp++;
                    CheckDBandExit(cnn);

                    if (pbar != null)
                    {
                        iProgerssCurrentValue++;

                        if ((iProgerssCurrentValue % iProgerssCurrentStep == 0) | (iProgerssCurrentValue == pbar.max))
                        {
                            pbar.ShowProgress(iProgerssCurrentValue, String.Format(LocalizedResources.ResourceText166(), pbar.current.ToString()));
                        }
                    }

                    if (change.when == DateTime.MinValue)
                    {
                        GetFieldsAndParametersLists(ref sFieldsList, ref sParamsList, aFieldsForCommonInsertion);
                        string newParams = string.Empty;
                        if (sParamsList.Contains(string.Concat("@", aFieldsForCommonInsertion[8])))
                        {
                            int ix = sParamsList.IndexOf(string.Concat("@", aFieldsForCommonInsertion[8]));
                            if (ix >= 0)
                            {
                                newParams = sParamsList.Remove(ix - 1, aFieldsForCommonInsertion[8].Length + 2);
                                if (!string.IsNullOrEmpty(newParams))
                                {
                                    newParams = newParams.Insert(ix - 1, ", ");
                                }
                            }
                        }

                        sInsertCommandSQL = string.Format(sInsertSQL, sInsertCommon, sFieldsList, newParams, aFieldsForCommonInsertion[0]);
                    }

                    sSelectSQL = string.Format(sInsertSQLV, sInsertCommon) + Resource.DBSaver_SelectSQLSuffix;
                    adapter = new SqlDataAdapter();
                    adapter.SelectCommand = new SqlCommand(sSelectSQL, cnn);
                    adapter.SelectCommand.CommandTimeout = timeoutManager.OperationTimeout;
                    ds = new DataSet();
                    adapter.Fill(ds, sInsertCommon);

                    table = ds.Tables[sInsertCommon];
                    newRow = table.NewRow();

                    newRow[aFieldsForCommonInsertion[1]] = 0;
                    newRow[aFieldsForCommonInsertion[2]] = 0;
                    newRow[aFieldsForCommonInsertion[3]] = 0;
                    newRow[aFieldsForCommonInsertion[4]] = 0;
                    newRow[aFieldsForCommonInsertion[5]] = 0;
                    newRow[aFieldsForCommonInsertion[6]] = 0;
                    newRow[aFieldsForCommonInsertion[7]] = 0;
                    if (change.when != DateTime.MinValue)
                    {
                        newRow[aFieldsForCommonInsertion[8]] = DateTime.Now;
                        GetFieldsAndParametersLists(ref sFieldsList, ref sParamsList, aFieldsForCommonInsertion);
                        sInsertCommandSQL = string.Format(sInsertSQL, sInsertCommon, sFieldsList, sParamsList, aFieldsForCommonInsertion[0]);
                    }

                    table.Rows.Add(newRow);
                    adoCmd = null;
                    adoCmd = new SqlCommand(sInsertCommandSQL, cnn);
                    adoCmd.CommandTimeout = timeoutManager.OperationTimeout;

                    newParameter = null;
                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[1]), aTypesCommon[1]);
                    newParameter.Value = m_iProductId;

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[2]), aTypesCommon[2]);
                    newParameter.Value = iSnapshotID;

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[3]), aTypesCommon[3]);
                    // The path is unescaped first and then turned from null to empty, the reverse
                    // of the order ECR uses.
                    newParameter.Value = RemoveSlash(AD_Utils.UnescapeString(change.strObjectPath));
                    newParameter.Value = FitsLength((string)newParameter.Value, aLengthesCommon[3]) ? (string)newParameter.Value : Substring((string)newParameter.Value, aLengthesCommon[3]);

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[4]), aTypesCommon[4]);
                    string sTypeTmp = string.Empty;
                    if (!string.IsNullOrEmpty(change.strObjectType))
                        sTypeTmp = change.strObjectType.Substring(0, 1).ToUpper() + change.strObjectType.Substring(1);
                    else
                        sTypeTmp = Resource.DBSaver_TypeWasNotFound;
                    newParameter.Value = RemoveSlash(AD_Utils.UnescapeString(string.IsNullOrEmpty(sTypeTmp) ? string.Empty : sTypeTmp));
                    newParameter.Value = FitsLength((string)newParameter.Value, aLengthesCommon[4]) ? (string)newParameter.Value : Substring((string)newParameter.Value, aLengthesCommon[4]);

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[5]), aTypesCommon[5]);
                    newParameter.Value = change.ctChangeType;

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[6]), aTypesCommon[6]);
                    string sWhoTmp = ADChanges.GetWhoChangedString(change.hWhoChanged, true);
                    if (string.IsNullOrEmpty(sWhoTmp))
                        sWhoTmp = Resource.DBSaver_WithoutModification;
                    // A fallback resource text replaces an empty who-string; the value is
                    // unescaped and cut to 254.
                    newParameter.Value = RemoveSlash(string.IsNullOrEmpty(sWhoTmp) ? string.Empty : AD_Utils.UnescapeString(sWhoTmp));
                    newParameter.Value = FitsLength((string)newParameter.Value, aLengthesCommon[6]) ? (string)newParameter.Value : Substring((string)newParameter.Value, aLengthesCommon[6]);

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[7]), aTypesCommon[7]);
                    newParameter.Value = string.Empty;
                    try
                    {
                        // GetWhere is called once to test and once to read. An exception from it
                        // is traced and leaves the server column empty.
                        if (!string.IsNullOrEmpty(change.GetWhere()))
                        {
                            string strWhere = change.GetWhere();
                            newParameter.Value = RemoveSlash(string.IsNullOrEmpty(strWhere) ? string.Empty : AD_Utils.UnescapeString(strWhere));
                            newParameter.Value = FitsLength((string)newParameter.Value, aLengthesCommon[7]) ? (string)newParameter.Value : Substring((string)newParameter.Value, aLengthesCommon[7]);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError(Resource.DBSaver_ErrorImpossibleToGetDomain + ex.ToString());
                        newParameter.Value = string.Empty;
                    }

                    if (change.when != DateTime.MinValue)
                    {
                        newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[8]), aTypesCommon[8]);
                        newParameter.Value = change.when;
                    }

                    SqlParameter parRes = new SqlParameter(string.Concat("@", aFieldsForCommonInsertion[0]), aTypesCommon[0]);
                    parRes.Direction = ParameterDirection.Output;
                    adoCmd.Parameters.Add(parRes);

                    adapter.InsertCommand = adoCmd;
                    try
                    {
                        // Insert errors are traced with the change index, then rethrown.
                        adapter.Update(ds, sInsertCommon);
                    }
                    catch (COMException ex)
                    {
                        Trace.TraceError(Resource.DBSaver_ErrorInsertIntoListOfSnapshotsFailed);
                        Trace.TraceError(Resource.DBSaver_ErrorReferenceToObject + l64Tmp.ToString());
                        Trace.TraceError(Resource.DBSaver_ErrorMessageStr + ex.Message);
                        Trace.TraceError(Resource.DBSaver_ErrorCodeStr + ex.ErrorCode.ToString());
                        throw ex;
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError(Resource.DBSaver_ErrorInsertIntoListOfSnapshotsFailed);
                        Trace.TraceError(Resource.DBSaver_ErrorReferenceToObject + l64Tmp.ToString());
                        Trace.TraceError(Resource.DBSaver_ErrorExceptionStr + ex.Message);
                        throw ex;
                    }

                    int iChangeId = Convert.ToInt32(parRes.Value);

                    l64 = -1;
                    foreach (ADChangeDetails cd in change.arrDetails)
                    {
                        l64++;

                        adapter = new SqlDataAdapter();
                        sSelectSQL = string.Format(sInsertSQLV, sInsertLevels) + Resource.DBSaver_SelectSQLSuffix;
                        adapter.SelectCommand = new SqlCommand(sSelectSQL, cnn);
                        adapter.SelectCommand.CommandTimeout = timeoutManager.OperationTimeout;
                        ds = new DataSet();
                        adapter.Fill(ds, sInsertLevels);

                        table = ds.Tables[sInsertLevels];
                        newRow = table.NewRow();

                        newRow[aFieldsForLevelsInsertion[1]] = 0;
                        newRow[aFieldsForLevelsInsertion[2]] = 0;
                        newRow[aFieldsForLevelsInsertion[3]] = 0;
                        newRow[aFieldsForLevelsInsertion[4]] = 0;
                        newRow[aFieldsForLevelsInsertion[5]] = 0;
                        newRow[aFieldsForLevelsInsertion[6]] = 0;
                        table.Rows.Add(newRow);

                        GetFieldsAndParametersLists(ref sFieldsList, ref sParamsList, aFieldsForLevelsInsertion);
                        sInsertCommandSQL = string.Format(sInsertSQL, sInsertLevels, sFieldsList, sParamsList, aFieldsForLevelsInsertion[0]);
                        adoCmd = new SqlCommand(sInsertCommandSQL, cnn);
                        adoCmd.CommandTimeout = timeoutManager.OperationTimeout;

                        newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[1]), aTypesLevels[1]);
                        newParameter.Value = iChangeId;

                        newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[2]), aTypesLevels[2]);
                        newParameter.Value = RemoveSlash(cd.strPropName);
                        newParameter.Value = FitsLength((string)newParameter.Value, aLengthesLevels[2]) ? (string)newParameter.Value : Substring((string)newParameter.Value, aLengthesLevels[2]);

                        newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[3]), aTypesLevels[3]);
                        newParameter.Value = RemoveSlash(cd.strPropName_Full);
                        newParameter.Value = FitsLength((string)newParameter.Value, aLengthesLevels[3]) ? (string)newParameter.Value : Substring((string)newParameter.Value, aLengthesLevels[3]);

                        newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[4]), aTypesLevels[4]);
                        newParameter.Value = (cd.bOldEmpty || string.IsNullOrEmpty(cd.strOldVal)) ? string.Empty : AD_Utils.UnescapeString(cd.strOldVal);

                        newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[5]), aTypesLevels[5]);
                        newParameter.Value = (cd.bNewEmpty || string.IsNullOrEmpty(cd.strNewVal)) ? string.Empty : AD_Utils.UnescapeString(cd.strNewVal);

                        newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[6]), aTypesLevels[6]);
                        newParameter.Value = (cd.bMulti == true) ? 1 : 0;
                        // A single-value detail that should show only its property name gets flag
                        // 2, overriding the 0 set just above. Multi-value details keep 1.
                        if ((!cd.bMulti) && cd.bShowOnlyPropName)
                            newParameter.Value = 2;

                        SqlParameter par = new SqlParameter(string.Concat("@", aFieldsForLevelsInsertion[0]), aTypesLevels[0]);
                        par.Direction = ParameterDirection.Output;
                        adoCmd.Parameters.Add(par);

                        adapter.InsertCommand = adoCmd;
                        try
                        {
                            adapter.Update(ds, sInsertLevels);
                        }
                        catch (COMException ex)
                        {
                            Trace.TraceError(Resource.DBSaver_ErrorInsertIntoPermissionsFailed);
                            Trace.TraceError(Resource.DBSaver_ErrorReferenceToObject + l64Tmp.ToString() + Resource.DBSaver_ErrorMiddlePartOfTheMessage + l64.ToString());
                            Trace.TraceError(Resource.DBSaver_ErrorMessageStr + ex.Message);
                            Trace.TraceError(Resource.DBSaver_ErrorCodeStr + ex.ErrorCode.ToString());
                            throw ex;
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceError(Resource.DBSaver_ErrorInsertIntoPermissionsFailed);
                            Trace.TraceError(Resource.DBSaver_ErrorReferenceToObject + l64Tmp.ToString() + Resource.DBSaver_ErrorMiddlePartOfTheMessage + l64.ToString());
                            Trace.TraceError(Resource.DBSaver_ErrorExceptionStr + ex.Message);
                            throw ex;
                        }

                        AD_Utils.Perform_GC(ref l64GC, 100);
                    }

                    // Object properties are written after all details so they share the change id
                    // read above.
                    SaveADChangeObjProperties(iChangeId, change.htObjProps, cnn);

                    AD_Utils.Perform_GC(ref l64GC, 100);
                }

                m_DataSaveflg = DataSaveflg.None;
                m_iCurrentSnapshotId = -1;
                Trace.TraceInformation(Resource.DBSaver_PSCRDataSaveComplete);
            }
            catch (ApplicationException ex)
            {
                if (ex.Message == sTaskCanceled)
                    Trace.TraceInformation(Resource.DBSaver_ExceptionStr + ex.Message);
                else
                {
                    Trace.TraceError(Resource.DBSaver_ExceptionErrorStr + ex.Message + Resource.DBSaver_ExceptionStackTrace + ex.StackTrace);
                    throw;
                }
            }
        }

        /// <summary>
        /// Saves CRVM changes and their Levels rows. Unlike the other paths, it updates no progress
        /// and never calls CheckDBandExit, so a stop request is not seen until this method returns.
        /// A null or empty set returns after the snapshot row is made.
        /// </summary>
        private void SaveCRVMCR(CRVMChanges CRVMChange, DateTime TimeOfSnapshot, SqlConnection cnn)
        {
            CRVMChanges CRVMChanges = null;
            int iSnapshotID;

            try
            {
                if (CRVMChange != null)
                {
                    if (CRVMChange.changes != null)
                        Trace.TraceInformation(Resource.DBSaver_CRVMTotalNumberOfRecordsFound + CRVMChange.changes.Count);
                }

                SaveSnapshot(cnn, TimeOfSnapshot, out iSnapshotID);

                if (iSnapshotID == 0)
                    return;

                CRVMChanges = CRVMChange;
                if (CRVMChanges == null)
                    return;

                if (CRVMChanges.changes.Count == 0)
                {
                    return;
                }

                m_DataSaveflg = DataSaveflg.CRVM;
                m_iCurrentSnapshotId = iSnapshotID;

                Trace.TraceInformation(Resource.DBSaver_SavingActivityData);

                foreach (CRVMChangeElem change in CRVMChanges.changes)
                {
                    sSelectSQL = string.Format(sInsertSQLV, sInsertCommon) + Resource.DBSaver_SelectSQLSuffix;
                    SqlDataAdapter adapter = new SqlDataAdapter();
                    adapter.SelectCommand = new SqlCommand(sSelectSQL, cnn);
                    DataSet ds = new DataSet();
                    adapter.Fill(ds, sInsertCommon);

                    DataTable table = ds.Tables[sInsertCommon];
                    DataRow newRow = table.NewRow();

                    newRow[aFieldsForCommonInsertion[1]] = 0;
                    newRow[aFieldsForCommonInsertion[2]] = 0;
                    newRow[aFieldsForCommonInsertion[3]] = 0;
                    newRow[aFieldsForCommonInsertion[4]] = 0;
                    newRow[aFieldsForCommonInsertion[5]] = 0;
                    newRow[aFieldsForCommonInsertion[6]] = 0;
                    newRow[aFieldsForCommonInsertion[7]] = 0;
                    // Every CRVM change is sent with a time, so the full parameter list is always
                    // used and nothing is removed.
                    newRow[aFieldsForCommonInsertion[8]] = DateTime.Now;

                    GetFieldsAndParametersLists(ref sFieldsList, ref sParamsList, aFieldsForCommonInsertion);
                    sInsertCommandSQL = string.Format(sInsertSQL, sInsertCommon, sFieldsList, sParamsList, aFieldsForCommonInsertion[0]);

                    table.Rows.Add(newRow);
                    SqlCommand adoCmd = null;
                    adoCmd = new SqlCommand(sInsertCommandSQL, cnn);

                    SqlParameter newParameter = null;
                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[1]), aTypesCommon[1]);
                    newParameter.Value = m_iProductId;

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[2]), aTypesCommon[2]);
                    newParameter.Value = iSnapshotID;

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[3]), aTypesCommon[3]);
                    newParameter.Value = RemoveSlash(change.strObjectPath);
                    newParameter.Value = FitsLength((string)newParameter.Value, aLengthesCommon[3]) ? (string)newParameter.Value : Substring((string)newParameter.Value, aLengthesCommon[3]);

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[4]), aTypesCommon[4]);
                    string sTypeTmp = string.Empty;
                    if (!string.IsNullOrEmpty(change.strObjectType))
                        sTypeTmp = change.strObjectType.Substring(0, 1).ToUpper() + change.strObjectType.Substring(1);
                    else
                        sTypeTmp = Resource.DBSaver_TypeWasNotFound;
                    newParameter.Value = RemoveSlash(string.IsNullOrEmpty(sTypeTmp) ? string.Empty : sTypeTmp);
                    newParameter.Value = FitsLength((string)newParameter.Value, aLengthesCommon[4]) ? (string)newParameter.Value : Substring((string)newParameter.Value, aLengthesCommon[4]);

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[5]), aTypesCommon[5]);
                    newParameter.Value = change.ctChangeType;

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[6]), aTypesCommon[6]);
                    string sWhoTmp = ADChanges.GetWhoChangedString(change.hWhoChanged, true);
                    if (string.IsNullOrEmpty(sWhoTmp))
                        sWhoTmp = Resource.DBSaver_WithoutModification;
                    newParameter.Value = RemoveSlash(string.IsNullOrEmpty(sWhoTmp) ? string.Empty : sWhoTmp);

                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[7]), aTypesCommon[7]);
                    newParameter.Value = string.Empty;

                    // A change without a time is stamped with the current local time rather than
                    // the snapshot time.
                    newParameter = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[8]), aTypesCommon[8]);
                    if (change.when != DateTime.MinValue)
                        newParameter.Value = change.when;
                    else
                        newParameter.Value = DateTime.Now;

                    SqlParameter parRes = new SqlParameter(string.Concat("@", aFieldsForCommonInsertion[0]), aTypesCommon[0]);
                    parRes.Direction = ParameterDirection.Output;
                    adoCmd.Parameters.Add(parRes);

                    adapter.InsertCommand = adoCmd;
                    adapter.Update(ds, sInsertCommon);

                    int iChangeId = Convert.ToInt32(parRes.Value);

                    SqlCommand adoCmdDetails;

                    foreach (CRVMChangeDetails cd in change.arrDetails)
                    {
                        adapter = new SqlDataAdapter();
                        sSelectSQL = string.Format(sInsertSQLV, sInsertLevels) + Resource.DBSaver_SelectSQLSuffix;
                        adapter.SelectCommand = new SqlCommand(sSelectSQL, cnn);
                        ds = new DataSet();
                        adapter.Fill(ds, sInsertLevels);

                        table = ds.Tables[sInsertLevels];
                        newRow = table.NewRow();

                        newRow[aFieldsForLevelsInsertion[1]] = 0;
                        newRow[aFieldsForLevelsInsertion[2]] = 0;
                        newRow[aFieldsForLevelsInsertion[3]] = 0;
                        newRow[aFieldsForLevelsInsertion[4]] = 0;
                        newRow[aFieldsForLevelsInsertion[5]] = 0;
                        newRow[aFieldsForLevelsInsertion[6]] = 0;
                        table.Rows.Add(newRow);

                        GetFieldsAndParametersLists(ref sFieldsList, ref sParamsList, aFieldsForLevelsInsertion);
                        sInsertCommandSQL = string.Format(sInsertSQL, sInsertLevels, sFieldsList, sParamsList, aFieldsForLevelsInsertion[0]);
                        adoCmdDetails = new SqlCommand(sInsertCommandSQL, cnn);

                        newParameter = adoCmdDetails.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[1]), aTypesLevels[1]);
                        newParameter.Value = iChangeId;

                        newParameter = adoCmdDetails.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[2]), aTypesLevels[2]);
                        // When the VMware property name is empty, column 2 is stored empty.
                        // Otherwise it takes the generic property name, unescaped and cut to 254.
                        if (string.IsNullOrEmpty(cd.strPropNameVMWare))
                            newParameter.Value = string.Empty;
                        else
                        {
                            newParameter.Value = RemoveSlash(AD_Utils.UnescapeString(cd.strPropName));
                            newParameter.Value = FitsLength((string)newParameter.Value, aLengthesLevels[2]) ? (string)newParameter.Value : Substring((string)newParameter.Value, aLengthesLevels[2]);
                        }

                        newParameter = adoCmdDetails.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[3]), aTypesLevels[3]);
                        // Column 3 always takes the VMware property name, unescaped and cut to
                        // 254.
                        newParameter.Value = RemoveSlash(AD_Utils.UnescapeString(cd.strPropNameVMWare));
                        newParameter.Value = FitsLength((string)newParameter.Value, aLengthesLevels[3]) ? (string)newParameter.Value : Substring((string)newParameter.Value, aLengthesLevels[3]);

                        newParameter = adoCmdDetails.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[4]), aTypesLevels[4]);
                        newParameter.Value = (cd.bOldEmpty || string.IsNullOrEmpty(cd.strOldVal)) ?
                                             string.Empty :                                              
                                             AD_Utils.UnescapeString(cd.strOldVal);

                        newParameter = adoCmdDetails.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[5]), aTypesLevels[5]);
                        newParameter.Value = (cd.bNewEmpty || string.IsNullOrEmpty(cd.strNewVal)) ?
                                             string.Empty :
                                             AD_Utils.UnescapeString(cd.strNewVal);

                        newParameter = adoCmdDetails.Parameters.Add(string.Concat("@", aFieldsForLevelsInsertion[6]), aTypesLevels[6]);
                        newParameter.Value = (cd.bMulti == true) ? 1 : 0;

                        SqlParameter p = new SqlParameter(string.Concat("@", aFieldsForLevelsInsertion[0]), aTypesLevels[0]);
                        p.Direction = ParameterDirection.Output;
                        adoCmdDetails.Parameters.Add(p);

                        adapter.InsertCommand = adoCmdDetails;
                        adapter.Update(ds, sInsertLevels);
                    }
                }

                m_DataSaveflg = DataSaveflg.None;
                m_iCurrentSnapshotId = -1;
                Trace.TraceInformation(Resource.DBSaver_PSCRDataSaveComplete);
            }
            catch (ApplicationException ex)
            {
                if (ex.Message == sTaskCanceled)
                    Trace.TraceInformation(Resource.DBSaver_CRVMExceptionStr + ex.Message);
                else
                {
                    Trace.TraceError(Resource.DBSaver_ExceptionErrorStr + ex.Message + Resource.DBSaver_ExceptionStackTrace + ex.StackTrace);
                    throw;
                }
            }
        }

        /// <summary>
        /// Saves GP changes in three levels: a Changes row per change, a CustomUsers row per
        /// container under it, and a CustomRights row per property under each container, with each
        /// generated id passed down. Cancellation is checked per change, per container and per
        /// property. A null or empty set returns after the snapshot row is made. A user stop is
        /// logged and swallowed.
        /// </summary>
        private void SaveGPCR(GPChanges GPChange, DateTime TimeOfSnapshot, SqlConnection cnn)
        {
            int iSnapshotID;

            try
            {
                if ((GPChange != null) && (GPChange.changes != null))
                    Trace.TraceInformation(Resource.DBSaver_GPTotalNumberOfRecordsFound + GPChange.changes.Count);

                long l64Tmp = -1;
                SaveSnapshot(cnn, TimeOfSnapshot, out iSnapshotID);

                if (iSnapshotID == 0)
                    return;

                GPChanges oGPChanges = GPChange;
                if (oGPChanges == null)
                    return;

                if (oGPChanges.changes.Count == 0)
                {
                    return;
                }

                m_DataSaveflg = DataSaveflg.GP;
                m_iCurrentSnapshotId = iSnapshotID;

                int iProgerssCurrentValue = 0;
                int iProgerssCurrentStep = 1;
                if (pbar != null)
                {
                    pbar.min = 0;
                    pbar.max = oGPChanges.changes.Count;
                    if (pbar.max < 1)
                        pbar.max = 1;

                    iProgerssCurrentValue = pbar.current;
                    iProgerssCurrentStep = pbar.max / 100;
                    if (iProgerssCurrentStep < 1)
                        iProgerssCurrentStep = 1;
                }

                Trace.TraceInformation(Resource.DBSaver_SavingActivityData);
                foreach (GPChangeElem change in oGPChanges.changes)
                {
                    CheckDBandExit(cnn);

                    if (pbar != null)
                    {
                        iProgerssCurrentValue++;

                        if ((iProgerssCurrentValue % iProgerssCurrentStep == 0) | (iProgerssCurrentValue == pbar.max))
                        {
                            pbar.ShowProgress(iProgerssCurrentValue, String.Format(LocalizedResources.ResourceText166(), pbar.current.ToString()));
                        }
                    }

                    if (change.WhenChanged == DateTime.MinValue)
                    {
                        GetFieldsAndParametersLists(ref sFieldsList, ref sParamsList, aFieldsForCommonInsertion);
                        string newParams = string.Empty;
                        if (sParamsList.Contains(string.Concat("@", aFieldsForCommonInsertion[8])))
                        {
                            int ix = sParamsList.IndexOf(string.Concat("@", aFieldsForCommonInsertion[8]));
                            if (ix >= 0)
                            {
                                newParams = sParamsList.Remove(ix - 1, aFieldsForCommonInsertion[8].Length + 2);
                                if (!string.IsNullOrEmpty(newParams))
                                {
                                    newParams = newParams.Insert(ix - 1, ", ");
                                }
                            }
                        }

                        sInsertCommandSQL = string.Format(sInsertSQL, sInsertCommon, sFieldsList, newParams, aFieldsForCommonInsertion[0]);
                    }

                    sSelectSQL = string.Format(sInsertSQLV, sInsertCommon);
                    SqlDataAdapter adapter = new SqlDataAdapter();
                    adapter.SelectCommand = new SqlCommand(sSelectSQL, cnn);
                    // The GP path uses fixed timeouts of 600 seconds for the select and 360
                    // seconds for the insert, not the values from the settings reader.
                    adapter.SelectCommand.CommandTimeout = 600;
                    DataSet ds = new DataSet();
                    adapter.Fill(ds, sInsertCommon);

                    DataTable table = ds.Tables[sInsertCommon];
                    DataRow newRow = table.NewRow();

                    newRow[aFieldsForCommonInsertion[1]] = 0;
                    newRow[aFieldsForCommonInsertion[2]] = 0;
                    newRow[aFieldsForCommonInsertion[3]] = 0;
                    newRow[aFieldsForCommonInsertion[4]] = 0;
                    newRow[aFieldsForCommonInsertion[5]] = 0;
                    newRow[aFieldsForCommonInsertion[6]] = 0;
                    newRow[aFieldsForCommonInsertion[7]] = 0;
                    if (change.WhenChanged != DateTime.MinValue)
                    {
                        newRow[aFieldsForCommonInsertion[8]] = DateTime.Now;
                        GetFieldsAndParametersLists(ref sFieldsList, ref sParamsList, aFieldsForCommonInsertion);
                        sInsertCommandSQL = string.Format(sInsertSQL, sInsertCommon, sFieldsList, sParamsList, aFieldsForCommonInsertion[0]);
                    }

                    table.Rows.Add(newRow);
                    SqlCommand adoCmd = null;
                    adoCmd = new SqlCommand(sInsertCommandSQL, cnn);
                    adoCmd.CommandTimeout = 360;

                    SqlParameter var = null;
                    var = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[1]), aTypesCommon[1]);
                    var.Value = m_iProductId;

                    var = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[2]), aTypesCommon[2]);
                    var.Value = iSnapshotID;

                    var = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[3]), aTypesCommon[3]);
                    // The GPO display name is stored as the object path, unescaped and cut to
                    // 1023.
                    var.Value = AD_Utils.UnescapeString(RemoveSlash(change.strGPODisplayName));
                    var.Value = FitsLength((string)var.Value, aLengthesCommon[3]) ? (string)var.Value : Substring((string)var.Value, aLengthesCommon[3]);

                    var = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[4]), aTypesCommon[4]);
                    // Every GP change row gets the same fixed resource text as its object type.
                    var.Value = Resource.DBSaver_PropertiesCommonStr;

                    var = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[5]), aTypesCommon[5]);
                    var.Value = change.ctChangeType;

                    var = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[6]), aTypesCommon[6]);
                    // The who-string from GetWhoChangedStringForSRS is unescaped and cut to 254;
                    // it is called twice, once to test for empty and once to read.
                    var.Value = AD_Utils.UnescapeString(RemoveSlash(string.IsNullOrEmpty(change.GetWhoChangedStringForSRS()) ? string.Empty : change.GetWhoChangedStringForSRS()));
                    var.Value = FitsLength((string)var.Value, aLengthesCommon[6]) ? (string)var.Value : Substring((string)var.Value, aLengthesCommon[6]);

                    var = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[7]), aTypesCommon[7]);
                    var.Value = string.Empty;
                    try
                    {
                        if (!string.IsNullOrEmpty(change.GetWhere()))
                        {
                            string strWhere = change.GetWhere();
                            var.Value = RemoveSlash(string.IsNullOrEmpty(strWhere) ? string.Empty : AD_Utils.UnescapeString(strWhere));
                            var.Value = FitsLength((string)var.Value, aLengthesCommon[7]) ? (string)var.Value : Substring((string)var.Value, aLengthesCommon[7]);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError(Resource.DBSaver_ErrorImpossibleToGetDomain + ex.ToString());
                        var.Value = string.Empty;
                    }

                    if (change.WhenChanged != DateTime.MinValue)
                    {
                        var = adoCmd.Parameters.Add(string.Concat("@", aFieldsForCommonInsertion[8]), aTypesCommon[8]);
                        var.Value = change.WhenChanged;
                    }

                    SqlParameter parRes = new SqlParameter(string.Concat("@", aFieldsForCommonInsertion[0]), aTypesCommon[0]);
                    parRes.Direction = ParameterDirection.Output;
                    adoCmd.Parameters.Add(parRes);

                    adapter.InsertCommand = adoCmd;
                    adapter.Update(ds, sInsertCommon);

                    int iChangeId = Convert.ToInt32(parRes.Value);

                    SqlCommand adoCmdDetails;

                    int iProgerssCurrentValueInternal = 0;
                    int iProgerssCurrentStepInternal = 1;
                    // The progress range is reset for each change to its container count, so the
                    // bar tracks the containers of the current change rather than the whole set.
                    if (pbar != null)
                    {
                        pbar.min = 0;
                        pbar.max = change.arrGPChangeContainer.Count;
                        if (pbar.max < 1)
                            pbar.max = 1;

                        iProgerssCurrentValueInternal = pbar.current;
                        iProgerssCurrentStepInternal = pbar.max / 100;
                        if (iProgerssCurrentStepInternal < 1)
                            iProgerssCurrentStepInternal = 1;
                    }

                    foreach (GPChangeContainer gpContainer in change.arrGPChangeContainer)
                    {
                        CheckDBandExit(cnn);

                        if (pbar != null)
                        {
                            iProgerssCurrentValueInternal++;

                            if ((iProgerssCurrentValueInternal % iProgerssCurrentStepInternal == 0) | (iProgerssCurrentValueInternal == pbar.max))
                            {
                                pbar.ShowProgress(iProgerssCurrentValueInternal, String.Format(LocalizedResources.ResourceText166(), pbar.current.ToString()));
                            }
                        }

                        adapter = new SqlDataAdapter();
                        sSelectSQL = string.Format(sInsertSQLV, sInsertCustomUsers) + Resource.DBSaver_SelectSQLSuffix;
                        adapter.SelectCommand = new SqlCommand(sSelectSQL, cnn);
                        adapter.SelectCommand.CommandTimeout = timeoutManager.OperationTimeout;

                        ds = new DataSet();
                        adapter.Fill(ds, sInsertCustomUsers);

                        table = ds.Tables[sInsertCustomUsers];
                        newRow = table.NewRow();

                        newRow[aFieldsForCustomUsersInsertion[1]] = 0;
                        newRow[aFieldsForCustomUsersInsertion[2]] = 0;
                        newRow[aFieldsForCustomUsersInsertion[3]] = 0;
                        // Placeholder values for the ten header columns, indices 4 to 13.
                        for (int i = 0; i <= 9; i++)
                            newRow[aFieldsForCustomUsersInsertion[i + 4]] = 0;
                        table.Rows.Add(newRow);

                        GetFieldsAndParametersLists(ref sFieldsList, ref sParamsList, aFieldsForCustomUsersInsertion);
                        sInsertCommandSQL = string.Format(sInsertSQL, sInsertCustomUsers, sFieldsList, sParamsList, aFieldsForCustomUsersInsertion[0]);
                        adoCmdDetails = new SqlCommand(sInsertCommandSQL, cnn);
                        adoCmdDetails.CommandTimeout = timeoutManager.OperationTimeout;

                        var = adoCmdDetails.Parameters.Add(string.Concat("@", aFieldsForCustomUsersInsertion[1]), aTypesCustomUsers[1]);
                        var.Value = iChangeId;

                        var = adoCmdDetails.Parameters.Add(string.Concat("@", aFieldsForCustomUsersInsertion[2]), aTypesCustomUsers[2]);
                        // Column 2 of the container row holds the container's change type.
                        var.Value = gpContainer.ctChangeType;

                        var = adoCmdDetails.Parameters.Add(string.Concat("@", aFieldsForCustomUsersInsertion[3]), aTypesCustomUsers[3]);
                        // The container path is cut to 1024 characters before it is unescaped.
                        var.Value = AD_Utils.UnescapeString(FitsLength(gpContainer.Path, aLengthesCustomUsers[3]) ? gpContainer.Path : Substring(gpContainer.Path, aLengthesCustomUsers[3]));

                        int iCounter;
                        iCounter = 0;
                        // At most ten headers are stored, in columns 4 to 13; with 12 headers,
                        // only the first 10 are kept.
                        if (gpContainer.Headers != null)
                        {
                            iCounter = gpContainer.Headers.Count;
                            if (iCounter > 10)
                                iCounter = 10;
                            if (iCounter != 0)
                            {
                                for (int i = 0; i < iCounter; i++)
                                {
                                    var = adoCmdDetails.Parameters.Add(string.Concat("@", aFieldsForCustomUsersInsertion[i + 4]), aTypesCustomUsers[i + 4]);
                                    var.Value = FitsLength(gpContainer.Headers[i], aLengthesCustomUsers[i + 4]) ? gpContainer.Headers[i] : Substring(gpContainer.Headers[i], aLengthesCustomUsers[i + 4]);
                                }
                            }
                        }

                        // Header slots without a header are bound to DBNull so the insert always
                        // has all ten parameters.
                        for (int i = iCounter; i < 10; i++)
                        {
                            var = adoCmdDetails.Parameters.Add(string.Concat("@", aFieldsForCustomUsersInsertion[i + 4]), aTypesCustomUsers[i + 4]);
                            var.Value = DBNull.Value;
                        }

                        SqlParameter parResDetails = new SqlParameter(string.Concat("@", aFieldsForCustomUsersInsertion[0]), aTypesCustomUsers[0]);
                        parResDetails.Direction = ParameterDirection.Output;
                        adoCmdDetails.Parameters.Add(parResDetails);

                        adapter.InsertCommand = adoCmdDetails;
                        adapter.Update(ds, sInsertCustomUsers);

                        // Generated container id, used as column 1 of every property row under
                        // this container.
                        int iChangeGPOContainerId = Convert.ToInt32(parResDetails.Value);

                        foreach (GPChangeDetails gpProp in gpContainer.arrGPChangeDetails)
                        {
                            CheckDBandExit(cnn);

                            adapter = new SqlDataAdapter();
                            // No suffix is added to this select, and it gets a fixed 600-second
                            // timeout.
                            sSelectSQL = string.Format(sInsertSQLV, sInsertCustomRights);
                            adapter.SelectCommand = new SqlCommand(sSelectSQL, cnn);
                            adapter.SelectCommand.CommandTimeout = 600;

                            ds = new DataSet();
                            adapter.Fill(ds, sInsertCustomRights);

                            table = ds.Tables[sInsertCustomRights];
                            newRow = table.NewRow();

                            newRow[aFieldsForCustomRightsInsertion[1]] = 0;
                            newRow[aFieldsForCustomRightsInsertion[2]] = 0;
                            // Placeholders for columns 3 to 12, covering the name and the nine
                            // value slots.
                            for (int i = 0; i < 10; i++)
                                newRow[aFieldsForCustomRightsInsertion[i + 3]] = 0;
                            table.Rows.Add(newRow);

                            GetFieldsAndParametersLists(ref sFieldsList, ref sParamsList, aFieldsForCustomRightsInsertion);
                            sInsertCommandSQL = string.Format(sInsertSQL, sInsertCustomRights, sFieldsList, sParamsList, aFieldsForCustomRightsInsertion[0]);
                            adoCmdDetails = new SqlCommand(sInsertCommandSQL, cnn);

                            var = adoCmdDetails.Parameters.Add(string.Concat("@", aFieldsForCustomRightsInsertion[1]), aTypesCustomRights[1]);
                            var.Value = iChangeGPOContainerId;

                            var = adoCmdDetails.Parameters.Add(string.Concat("@", aFieldsForCustomRightsInsertion[2]), aTypesCustomRights[2]);
                            var.Value = (int)gpProp.ctChangeType;

                            var = adoCmdDetails.Parameters.Add(string.Concat("@", aFieldsForCustomRightsInsertion[3]), aTypesCustomRights[3]);
                            var.Value = FitsLength(gpProp.strName, aLengthesCustomRights[3]) ? gpProp.strName : Substring(gpProp.strName, aLengthesCustomRights[3]);

                            iCounter = 0;
                            if (gpProp.Value != null)
                            {
                                // Pads OldValue with empty strings up to Value's length so
                                // indexing OldValue[i] cannot run past its end. This changes the
                                // caller's list.
                                if (gpProp.OldValue.Count < gpProp.Value.Count)
                                {
                                    for (int i = gpProp.OldValue.Count; i < gpProp.Value.Count; i++)
                                        gpProp.OldValue.Add(string.Empty);
                                }

                                iCounter = gpProp.Value.Count;
                                // At most nine values are stored, in columns 4 to 12; any more are
                                // dropped.
                                if (iCounter > 9)
                                    iCounter = 9;
                                if (iCounter != 0)
                                {
                                    for (int i = 0; i < iCounter; i++)
                                    {
                                        var = adoCmdDetails.Parameters.Add(string.Concat("@", aFieldsForCustomRightsInsertion[i + 4]), aTypesCustomRights[i + 4]);
                                        // For a modify, a slot holds the old value. When old and
                                        // new differ, " \ " and the new value, or a fixed
                                        // empty-marker text, are appended, so "A" and "B" become
                                        // "A \ B". The result is cut to 400 characters.
                                        if (gpProp.ctChangeType == ChangeType.ctModify)
                                        {
                                            string sOldValue = string.IsNullOrEmpty(gpProp.OldValue[i]) ? string.Empty : gpProp.OldValue[i];
                                            if (FitsLength(sOldValue, aLengthesCustomRights[i + 4]))
                                                var.Value = sOldValue;
                                            else
                                                var.Value = Substring(sOldValue, aLengthesCustomRights[i + 4]);

                                            if (string.Compare(gpProp.OldValue[i], gpProp.Value[i]) != 0)
                                            {
                                                var.Value = var.Value?.ToString() + @" \ " +
                                                            (string.IsNullOrEmpty(gpProp.Value[i]) ?
                                                                Resource.DBSaver_EmptyLiteralStr
                                                                : gpProp.Value[i]);
                                                var.Value = FitsLength((string)var.Value, aLengthesCustomRights[i + 4]) ? (string)var.Value : Substring((string)var.Value, aLengthesCustomRights[i + 4]);
                                            }
                                        }
                                        else
                                        {
                                            // Other change types store just the new value, cut to
                                            // 400 characters.
                                            var.Value = string.IsNullOrEmpty(gpProp.Value[i]) ? string.Empty : gpProp.Value[i];
                                            var.Value = FitsLength((string)var.Value, aLengthesCustomRights[i + 4]) ? (string)var.Value : Substring((string)var.Value, aLengthesCustomRights[i + 4]);
                                        }

                                        // Every stored value goes through CleanupGPValue, which
                                        // can remove a repeated leading part.
                                        string sValue = (string)var.Value;
                                        CleanupGPValue(ref sValue);
                                        var.Value = sValue;
                                    }
                                }
                            }

                            // Value slots past the last stored value are bound to DBNull.
                            for (int i = iCounter; i < 9; i++)
                            {
                                var = adoCmdDetails.Parameters.Add(string.Concat("@", aFieldsForCustomRightsInsertion[i + 4]), aTypesCustomRights[i + 4]);
                                var.Value = DBNull.Value;
                            }

                            SqlParameter par = new SqlParameter(string.Concat("@", aFieldsForCustomRightsInsertion[0]), aTypesCustomRights[0]);
                            par.Direction = ParameterDirection.Output;
                            adoCmdDetails.Parameters.Add(par);

                            adapter.InsertCommand = adoCmdDetails;
                            adapter.Update(ds, sInsertCustomRights);

                            AD_Utils.Perform_GC(ref l64Tmp, 100);
                        }
                    }

                    AD_Utils.Perform_GC(ref l64Tmp, 100);
                }

                m_DataSaveflg = DataSaveflg.None;
                m_iCurrentSnapshotId = -1;
            }
            catch (ApplicationException ex)
            {
                if (ex.Message == sTaskCanceled)
                    Trace.TraceInformation(Resource.DBSaver_GPExceptionStr + ex.Message);
                else
                {
                    Trace.TraceError(Resource.DBSaver_ExceptionErrorStr + ex.Message + Resource.DBSaver_ExceptionStackTrace + ex.StackTrace);
                    throw;
                }
            }
        }

        /// <summary>
        /// Saves FS data in two passes: file changes with their details, then file accesses with
        /// one row per access time, both through fixed resource SQL commands. Aged snapshots are
        /// pruned only when both collections were present. A user stop is logged and swallowed.
        /// </summary>
        private void SaveFSCR(FSObjectDBSave fsObjectDBSave, DateTime TimeOfSnapshot, SqlConnection cnn, string ProductName)
        {
            int iSnapshotID;

            FSChanges FSChange = fsObjectDBSave.fschanges;
            FSAccesses FSAccess = fsObjectDBSave.fsaccess;

            try
            {
                SaveSnapshot(cnn, TimeOfSnapshot, out iSnapshotID);

                if (iSnapshotID == 0)
                    return;

                // The FS flag is set before either collection is examined, so a stop in either
                // pass clears this snapshot's rows.
                m_DataSaveflg = DataSaveflg.FS;
                m_iCurrentSnapshotId = iSnapshotID;

                int iProgerssCurrentValue = 0;
                int iProgerssCurrentStep = 1;
                if (pbar != null)
                {
                    pbar.min = 0;
                    // The progress range is the number of file changes. The same counter keeps
                    // rising through the access pass.
                    pbar.max = FSChange.changes.Count;
                    if (pbar.max < 1)
                        pbar.max = 1;

                    iProgerssCurrentValue = pbar.current;
                    iProgerssCurrentStep = pbar.max / 100;
                    if (iProgerssCurrentStep < 1)
                        iProgerssCurrentStep = 1;
                }

                Trace.TraceInformation(Resource.DBSaver_SavingActivityData);
                Trace.TraceInformation(Resource.DBSaver_TotalNumberOfRecordsFound + FSChange.changes.Count.ToString());
                Trace.TraceInformation(Resource.DBSaver_TotalNumberOfAccessRecordsFound + FSAccess.changes.Count.ToString());

                SqlCommand cmdInsChanges = null;
                SqlCommand cmdInsDetails = null;

                Trace.TraceInformation(Resource.DBSaver_SavingFileChanges);
                int iTmp = 0;
                if (FSChange != null)
                {
                    // Change command and detail command are built once and reused with new
                    // parameter values for each row.
                    cmdInsChanges = new SqlCommand();
                    cmdInsChanges.CommandText = Resource.DBSaver_InsertRowSQLChangesArchive;
                    cmdInsChanges.Connection = cnn;

                    cmdInsChanges.Parameters.Add(Resource.DBSaver_EllaVanProductIDStr, SqlDbType.Int);
                    cmdInsChanges.Parameters.Add(Resource.DBSaver_AuditConfigurationIdStr, SqlDbType.Int);
                    cmdInsChanges.Parameters.Add(Resource.DBSaver_ObjectPathStr, SqlDbType.NVarChar);
                    cmdInsChanges.Parameters.Add(Resource.DBSaver_ObjectTypeStr, SqlDbType.NVarChar);
                    cmdInsChanges.Parameters.Add(Resource.DBSaver_ActivityTypeStr, SqlDbType.Int);
                    cmdInsChanges.Parameters.Add(Resource.DBSaver_WhoStr, SqlDbType.NVarChar);
                    cmdInsChanges.Parameters.Add(Resource.DBSaver_WhereStringStr, SqlDbType.NVarChar);
                    cmdInsChanges.Parameters.Add(Resource.DBSaver_ActivityTimeStr, SqlDbType.DateTime);

                    cmdInsDetails = new SqlCommand();
                    cmdInsDetails.CommandText = Resource.DBSaver_InsertRowDetailsSQLCRArchive;
                    cmdInsDetails.Connection = cnn;

                    cmdInsDetails.Parameters.Add(Resource.DBSaver_LocalAuditChangeID, SqlDbType.Int);
                    cmdInsDetails.Parameters.Add(Resource.DBSaver_DisplayNameStr, SqlDbType.NVarChar);
                    cmdInsDetails.Parameters.Add(Resource.DBSaver_PropertyNameStr, SqlDbType.NVarChar);
                    cmdInsDetails.Parameters.Add(Resource.DBSaver_OldValueStr, SqlDbType.NText);
                    cmdInsDetails.Parameters.Add(Resource.DBSaver_NewValueStr, SqlDbType.NText);
                    cmdInsDetails.Parameters.Add(Resource.DBSaver_IsMultiValueStr, SqlDbType.Int);

                    foreach (FSChangeElem change in FSChange.changes)
                    {
                        iTmp++;

                        // Traces a running count about ten times per pass. With 250 changes the
                        // divisor is 250 / 10 + 1 = 26, so every 26th change is logged.
                        if ((iTmp % (FSChange.changes.Count / 10 + 1)) == 0)
                        {
                            Trace.TraceInformation(Resource.DBSaver_IgnoredRecordsNumber + iTmp.ToString());
                        }

                        if (pbar != null)
                        {
                            iProgerssCurrentValue++;

                            if ((iProgerssCurrentValue % iProgerssCurrentStep == 0) | (iProgerssCurrentValue == pbar.max))
                            {
                                pbar.ShowProgress(iProgerssCurrentValue, String.Format(LocalizedResources.ResourceText166(), pbar.current.ToString()));
                            }
                        }

                        cmdInsChanges.Parameters[Resource.DBSaver_EllaVanProductIDStr].Value = m_iProductId;
                        cmdInsChanges.Parameters[Resource.DBSaver_AuditConfigurationIdStr].Value = iSnapshotID;
                        // The path has the collection's server name taken out by the change
                        // object, then is cut to 1023 characters.
                        cmdInsChanges.Parameters[Resource.DBSaver_ObjectPathStr].Value =
                            Substring(change.GetPathWithoutServerName(change.strObjectGuid, FSChange.strServerName), aLengthesCommon[3]);
                        string sTempTmp = string.IsNullOrEmpty(change.strObjectType) ? string.Empty : (change.strObjectType.Substring(0, 1).ToUpper() + change.strObjectType.Substring(1));
                        cmdInsChanges.Parameters[Resource.DBSaver_ObjectTypeStr].Value = Substring(sTempTmp, aLengthesCommon[4]);
                        // Failed events are stored as the change type plus 3, so a change type of
                        // 1 with a failure is stored as 4, while a success keeps 1.
                        cmdInsChanges.Parameters[Resource.DBSaver_ActivityTypeStr].Value = (ChangeType)((change.ctEventType == EventType.etSuccess) ? (int)change.ctChangeType : (int)change.ctChangeType + 3);
                        cmdInsChanges.Parameters[Resource.DBSaver_WhoStr].Value = Substring(change.GetWhoChangedString(true), aLengthesCommon[6]);
                        cmdInsChanges.Parameters[Resource.DBSaver_WhereStringStr].Value = Substring(FSChange.strServerName, aLengthesCommon[7]);
                        // A missing time is stored as NULL, unlike the SQL path, which uses the
                        // snapshot time.
                        cmdInsChanges.Parameters[Resource.DBSaver_ActivityTimeStr].Value = (change.when == DateTime.MinValue) ? (object)DBNull.Value : (object)change.when;

                        object oLocalAuditChangeId = cmdInsChanges.ExecuteScalar();

                        foreach (FSChangeDetails cd in change.arrDetails)
                        {
                            cmdInsDetails.Parameters[Resource.DBSaver_LocalAuditChangeID].Value = oLocalAuditChangeId;
                            cmdInsDetails.Parameters[Resource.DBSaver_DisplayNameStr].Value = Substring(cd.strPropName, aLengthesLevels[2]);
                            // FS details have no separate property name, so that column is stored
                            // empty.
                            cmdInsDetails.Parameters[Resource.DBSaver_PropertyNameStr].Value = string.Empty;
                            cmdInsDetails.Parameters[Resource.DBSaver_OldValueStr].Value = (cd.bOldEmpty || string.IsNullOrEmpty(cd.strOldVal)) ? string.Empty : AD_Utils.UnescapeString(cd.strOldVal);
                            cmdInsDetails.Parameters[Resource.DBSaver_NewValueStr].Value = (cd.bNewEmpty || string.IsNullOrEmpty(cd.strNewVal)) ? string.Empty : AD_Utils.UnescapeString(cd.strNewVal);
                            cmdInsDetails.Parameters[Resource.DBSaver_IsMultiValueStr].Value = (cd.bMulti) ? 1 : 0;
                            cmdInsDetails.ExecuteNonQuery();
                        }

                        // Cancellation is checked after each change and its details are written.
                        CheckDBandExit(cnn);
                    }
                }

                Trace.TraceInformation(Resource.DBSaver_SavingFileAccess);
                iTmp = 0;
                if (FSAccess != null)
                {
                    // Accesses use their own resource SQL and have no detail command.
                    cmdInsChanges = new SqlCommand();
                    cmdInsChanges.CommandText = Resource.DBSaver_InsertRowSQLAccessArchive;
                    cmdInsChanges.Connection = cnn;

                    cmdInsChanges.Parameters.Add(Resource.DBSaver_EllaVanProductIDStr, SqlDbType.Int);
                    cmdInsChanges.Parameters.Add(Resource.DBSaver_AuditConfigurationIdStr, SqlDbType.Int);
                    cmdInsChanges.Parameters.Add(Resource.DBSaver_ObjectPathStr, SqlDbType.NVarChar);
                    cmdInsChanges.Parameters.Add(Resource.DBSaver_ObjectTypeStr, SqlDbType.NVarChar);
                    cmdInsChanges.Parameters.Add(Resource.DBSaver_ActivityTypeStr, SqlDbType.Int);
                    cmdInsChanges.Parameters.Add(Resource.DBSaver_WhoStr, SqlDbType.NVarChar);
                    cmdInsChanges.Parameters.Add(Resource.DBSaver_WhereStringStr, SqlDbType.NVarChar);
                    cmdInsChanges.Parameters.Add(Resource.DBSaver_ActivityTimeStr, SqlDbType.DateTime);

                    foreach (FSAccessElem change in FSAccess.changes)
                    {
                        iTmp++;

                        if ((iTmp % (FSAccess.changes.Count / 10 + 1)) == 0)
                        {
                            Trace.TraceInformation(Resource.DBSaver_IgnoredRecordsNumber + iTmp.ToString());
                        }

                        if (pbar != null)
                        {
                            iProgerssCurrentValue++;

                            if ((iProgerssCurrentValue % iProgerssCurrentStep == 0) | (iProgerssCurrentValue == pbar.max))
                            {
                                pbar.ShowProgress(iProgerssCurrentValue, String.Format(LocalizedResources.ResourceText166(), pbar.current.ToString()));
                            }
                        }

                        // One row is written per access time, so an item accessed five times
                        // yields five rows.
                        foreach (DateTime dt in change.GetWhenAccessedList())
                        {
                            cmdInsChanges.Parameters[Resource.DBSaver_EllaVanProductIDStr].Value = m_iProductId;
                            cmdInsChanges.Parameters[Resource.DBSaver_AuditConfigurationIdStr].Value = iSnapshotID;
                            cmdInsChanges.Parameters[Resource.DBSaver_ObjectPathStr].Value =
                                Substring(change.GetPathWithoutServerName(change.strObjectGuid, FSAccess.strServerName), aLengthesCommon[3]);
                            string sTempTmp = string.IsNullOrEmpty(change.strObjectType) ? string.Empty : change.strObjectType.Substring(0, 1).ToUpper() + change.strObjectType.Substring(1);
                            cmdInsChanges.Parameters[Resource.DBSaver_ObjectTypeStr].Value = Substring(sTempTmp, aLengthesCommon[4]);
                            // Access rows get fixed activity codes: 7 for success and 8 otherwise.
                            cmdInsChanges.Parameters[Resource.DBSaver_ActivityTypeStr].Value = (change.etEventType == EventType.etSuccess) ? 7 : 8;
                            cmdInsChanges.Parameters[Resource.DBSaver_WhoStr].Value = Substring(change.WhoChanged, aLengthesCommon[6]);
                            cmdInsChanges.Parameters[Resource.DBSaver_WhereStringStr].Value = Substring(FSAccess.strServerName, aLengthesCommon[7]);
                            cmdInsChanges.Parameters[Resource.DBSaver_ActivityTimeStr].Value = dt;

                            cmdInsChanges.ExecuteNonQuery();

                            CheckDBandExit(cnn);
                        }
                    }
                }

                // Pruning needs both collections to have been present.
                if ((FSChange != null) && (FSAccess != null))
                    DeleteSnapshots(cnn, ProductName);

                m_DataSaveflg = DataSaveflg.None;
                m_iCurrentSnapshotId = -1;
                Trace.TraceInformation(Resource.DBSaver_FSDataSaveComplete);
            }
            catch (ApplicationException ex)
            {
                if (ex.Message == sTaskCanceled)
                    Trace.TraceInformation(Resource.DBSaver_FSExceptionStr + ex.Message);
                else
                {
                    Trace.TraceError(Resource.DBSaver_FSExceptionErrorStr + ex.Message + Resource.DBSaver_ExceptionStackTrace + ex.StackTrace);
                    throw;
                }
            }
        }

        /// <summary>
        /// Bulk-copies every table of a DataSet into the server table with the same name, mapping
        /// each column to a column of the same name. Mappings are cleared between tables so one
        /// table's columns do not carry over to the next. The copy timeout is 600 seconds, and
        /// progress notification is set to every 10000 rows.
        /// </summary>
        private void CopyDataToSQLServer(DataSet ds, SqlConnection cnn)
        {
            DataTable table = null;
            SqlBulkCopy bulkCopy = new SqlBulkCopy(cnn);
            
            bulkCopy.NotifyAfter = 10000;
            bulkCopy.BulkCopyTimeout = 600;

            foreach (DataTable t in ds.Tables)
            {
                table = t;
                bulkCopy.DestinationTableName = table.TableName;
                bulkCopy.ColumnMappings.Clear();
                foreach (DataColumn column in table.Columns)
                {
                    bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                }
                bulkCopy.WriteToServer(table);
            }
        }

        /// <summary>
        /// Returns through id the key of a new Snapshot row for the current product, time and
        /// server, or 0 when a matching row already exists. Every Save method stops on 0, which
        /// keeps the same snapshot from being saved twice. m_iProductId and m_ServerOrDomainName
        /// must be set before the call.
        /// </summary>
        private void SaveSnapshot(SqlConnection cnn, DateTime TimeOfSnapshot, out int id)
        {
            SqlParameter newParameter;
            SqlDataReader dr;
            SqlCommand cmd = cnn.CreateCommand();

            // Puts "Snapshot WHERE SnapshotId = @SnapshotId and SnapshotTime = @SnapshotTime" into
            // the select template's table slot, so only rows with this product id and time are
            // read.
            sSelectSQL = string.Format(sInsertSQLV, sInsertType + " WHERE " + aFieldsForInsertion[1] + " = @" + aFieldsForInsertion[1] + " and " + aFieldsForInsertion[2] + " = @" + aFieldsForInsertion[2]);
            cmd.CommandText = sSelectSQL;

            newParameter = null;
            // The SnapshotId parameter carries the product id, matching how the insert below fills
            // the same column.
            newParameter = cmd.Parameters.Add("@" + aFieldsForInsertion[1], aTypes[1]);
            newParameter.Value = m_iProductId;

            newParameter = cmd.Parameters.Add("@" + aFieldsForInsertion[2], aTypes[2]);
            newParameter.Value = TimeOfSnapshot;

            dr = cmd.ExecuteReader();

            // A row counts as a match when its third column is empty, ".", or equal to the current
            // server name, so rows saved without a server block saves from every server for that
            // product and time.
            if (dr.HasRows == true)
            {
                bool iFound = false;
                while (dr.Read())
                {
                    dr.GetValue(1);
                    string sTempTmp = dr.GetValue(2).ToString();
                    if ((sTempTmp == string.Empty) || (sTempTmp == ".") || (sTempTmp == m_ServerOrDomainName))
                    {
                        iFound = true;
                        break;
                    }
                }

                if (iFound == true)
                {
                    Trace.TraceInformation(sInsertType + Resource.DBSaver_If1IntoSaveSnapshot + m_iProductId.ToString() + Resource.DBSaver_If1IntoSaveSnapshotTime + TimeOfSnapshot.ToString() + Resource.DBSaver_If1IntoSaveSnapshotServer + m_ServerOrDomainName);
                    // Returning 0 tells the caller to skip the whole save; the reader is closed
                    // before the return.
                    id = 0;
                    dr.Close();
                    return;
                }
            }

            dr.Close();
            SqlCommand adoCmd = null;

            // With no snapshot time, the insert passes only the product id followed by a resource
            // suffix in place of the time parameter.
            if (TimeOfSnapshot == DateTime.MinValue)
            {
                GetFieldsAndParametersLists(ref sFieldsList, ref sParamsList, aFieldsForInsertion);
                sInsertCommandSQL = string.Format(sInsertSQL, sInsertType, sFieldsList, aFieldsForInsertion[1] + Resource.DBSaver_SnapshotParamsSuffix, aFieldsForInsertion[0]);
            }

            SqlDataAdapter adapter = new SqlDataAdapter();
            sSelectSQL = string.Format(sInsertSQLV, sInsertType);
            adapter.SelectCommand = new SqlCommand(sSelectSQL, cnn);

            DataSet ds = new DataSet();
            adapter.Fill(ds, sInsertType);

            DataTable table = ds.Tables[sInsertType];
            DataRow newRow = table.NewRow();

            newRow[aFieldsForInsertion[1]] = 0;
            if (TimeOfSnapshot != DateTime.MinValue)
            {
                // Placeholder time for the DataRow only; the time actually inserted is
                // TimeOfSnapshot, bound below.
                newRow[aFieldsForInsertion[2]] = DateTime.Now;

                GetFieldsAndParametersLists(ref sFieldsList, ref sParamsList, aFieldsForInsertion);
                sInsertCommandSQL = string.Format(sInsertSQL, sInsertType, sFieldsList, sParamsList, aFieldsForInsertion[0]);
            }

            table.Rows.Add(newRow);
            adoCmd = new SqlCommand(sInsertCommandSQL, cnn);

            newParameter = adoCmd.Parameters.Add("@" + aFieldsForInsertion[1], aTypes[1]);
            newParameter.Value = m_iProductId;
            if (TimeOfSnapshot != DateTime.MinValue)
            {
                newParameter = adoCmd.Parameters.Add("@" + aFieldsForInsertion[2], aTypes[2]);
                newParameter.Value = TimeOfSnapshot;
            }

            newParameter = adoCmd.Parameters.Add("@" + aFieldsForInsertion[3], aTypes[3]);
            newParameter.Value = RemoveSlash(string.IsNullOrEmpty(m_ServerOrDomainName) ? string.Empty : m_ServerOrDomainName);
            // The server name is cut to 255 characters; an empty name is stored as an empty
            // string.
            newParameter.Value = Substring((string)newParameter.Value, aLengthes[3]);

            SqlParameter parRes = new SqlParameter("@" + aFieldsForInsertion[0], aTypes[0]);
            parRes.Direction = ParameterDirection.Output;
            adoCmd.Parameters.Add(parRes);

            adapter.InsertCommand = adoCmd;
            adapter.Update(ds, sInsertType);

            // Reads the generated snapshot id that the insert returns through the output
            // parameter.
            id = Convert.ToInt32(parRes.Value);
        }

        private void GetFieldsAndParametersLists(ref string strFields, ref string strParams, string[] arr)
        {
            string sFields = string.Empty;
            string sParams = string.Empty;
            if (arr != null)
            {
                for (int i = 1; i < arr.Length; i++)
                {
                    if (i != arr.Length - 1)
                    {
                        sFields = sFields + ", " + arr[i] + ", ";
                        sParams = sParams + "@" + arr[i] + ", ";
                    }
                    else
                    {
                        sFields = sFields + ", " + arr[i] + "";
                        sParams = sParams + "@" + arr[i];
                    }
                }

                strFields = sFields;
                strParams = sParams;
            }
        }

        /// <summary>
        /// Returns an empty string for null and the input unchanged otherwise, which lets callers
        /// pass the result to string functions without a null check.
        /// </summary>
        private string RemoveSlash(string s)
        {
            if (s == null)
                return string.Empty;
            return s;
        }

        /// <summary>
        /// Null and empty strings count as fitting; otherwise the string must be no longer than
        /// len.
        /// </summary>
        private bool FitsLength(string s, int len)
        {
            if (string.IsNullOrEmpty(s))
                return true;
            return s.Length <= len;
        }

        /// <summary>
        /// Returns an empty string for null or empty input, and otherwise at most the first len
        /// characters. A 1500-character path with a limit of 1023 keeps its first 1023 characters.
        /// </summary>
        private string Substring(string s, int len)
        {
            if (string.IsNullOrEmpty(s))
                return string.Empty;
            else
                if (s.Length > len)
                    return s.Substring(0, len);
                else
                    return s;
        }

        /// <summary>
        /// Deletes the Snapshot row whose key equals the current snapshot id. It runs last in every
        /// cleanup sequence, after the rows that refer to that snapshot are gone. Any error is
        /// ignored.
        /// </summary>
        private void VmCleanupOldChanges(SqlConnection cnn)
        {
            SqlCommand adoCmd = null;
            int iChecker = 0;

            if (cnn != null)
            {
                adoCmd = cnn.CreateCommand();
            }
            else
                return;

            string sFrom = string.Empty;
            string sWhere = string.Empty;
            try
            {
                sFrom = sInsertType;
                // The condition reads "ProductId=<id>", because the Snapshot key is the first
                // element of the field array and is named ProductId there.
                sWhere = aFieldsForInsertion[0] + "=" + m_iCurrentSnapshotId.ToString();
                adoCmd.CommandText = string.Format(sInsertSQLDel, sFrom, sWhere);
                iChecker = adoCmd.ExecuteNonQuery();

                Trace.TraceInformation(Resource.DBSaver_RemoveRowsFrom + sInsertType + Resource.DBSaver_RemoveOldRowsFrom + iChecker.ToString() + Resource.DBSaver_RemoveOldRowsFrom1 + aFieldsForInsertion[0] + Resource.DBSaver_RemoveOldRowsFrom1 + m_iCurrentSnapshotId.ToString());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes every Changes row written under the current snapshot, selected by the column
        /// that holds the snapshot id. Any error is ignored.
        /// </summary>
        private void GPResetDataTable(SqlConnection cnn)
        {
            SqlCommand adoCmd = null;
            int iChecker = 0;

            if (cnn != null)
            {
                adoCmd = cnn.CreateCommand();
            }
            else
                return;

            string sFrom = string.Empty;
            string sWhere = string.Empty;
            try
            {
                sFrom = sInsertCommon;
                sWhere = aFieldsForCommonInsertion[2] + "=" + m_iCurrentSnapshotId.ToString();
                adoCmd.CommandText = string.Format(sInsertSQLDel, sFrom, sWhere);
                iChecker = adoCmd.ExecuteNonQuery();

                Trace.TraceInformation(Resource.DBSaver_RemoveRowsFrom + sInsertCommon + Resource.DBSaver_RemoveOldRowsFrom + iChecker.ToString() + Resource.DBSaver_RemoveOldRowsFrom1 + aFieldsForCommonInsertion[2] + Resource.DBSaver_RemoveOldRowsFrom1 + m_iCurrentSnapshotId.ToString());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes Levels rows whose parent change belongs to the current snapshot, joining Levels
        /// to Changes on the change id. It must run before GPResetDataTable, because once the
        /// Changes rows are gone the join finds nothing to delete. Any error is ignored.
        /// </summary>
        private void VmResetDataTable(SqlConnection cnn)
        {
            SqlCommand adoCmd = null;
            int iChecker = 0;

            if (cnn != null)
            {
                adoCmd = cnn.CreateCommand();
            }
            else
                return;

            string sFrom = string.Empty;
            string sWhere = string.Empty;
            try
            {
                sFrom = sInsertLevels + Resource.DBSaver_DeleteFromSeparator + sInsertCommon;
                sWhere = sInsertCommon + Resource.DBSaver_ColumnSeparator + aFieldsForCommonInsertion[2] + "=" + m_iCurrentSnapshotId.ToString() +
                         Resource.DBSaver_ConditionSeparator + sInsertCommon + Resource.DBSaver_ColumnSeparator + aFieldsForCommonInsertion[0] + "=" +
                         sInsertLevels + Resource.DBSaver_ColumnSeparator + aFieldsForLevelsInsertion[1];
                adoCmd.CommandText = string.Format(sInsertSQLDel, sFrom, sWhere);
                iChecker = adoCmd.ExecuteNonQuery();

                Trace.TraceInformation(Resource.DBSaver_RemoveRowsFrom + sInsertLevels + Resource.DBSaver_RemoveOldRowsFrom + iChecker.ToString() + Resource.DBSaver_RemoveOldRowsForSnapshot + m_iCurrentSnapshotId.ToString());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes AdditionalServers rows whose parent change belongs to the current snapshot,
        /// using the same join pattern as the Levels cleanup. It has to run while the Changes rows
        /// still exist. Any error is ignored.
        /// </summary>
        private void DeleteVMArch(SqlConnection cnn)
        {
            SqlCommand adoCmd = null;
            int iChecker = 0;

            if (cnn != null)
            {
                adoCmd = cnn.CreateCommand();
            }
            else
                return;

            string sFrom = string.Empty;
            string sWhere = string.Empty;
            try
            {
                sFrom = sInsertServers + Resource.DBSaver_DeleteFromSeparator + sInsertCommon;
                sWhere = sInsertCommon + Resource.DBSaver_ColumnSeparator + aFieldsForCommonInsertion[2] + "=" + m_iCurrentSnapshotId.ToString() +
                         Resource.DBSaver_ConditionSeparator + sInsertCommon + Resource.DBSaver_ColumnSeparator + aFieldsForCommonInsertion[0] + "=" +
                         sInsertServers + Resource.DBSaver_ColumnSeparator + aFieldsForServersInsertion[1];
                adoCmd.CommandText = string.Format(sInsertSQLDel, sFrom, sWhere);
                iChecker = adoCmd.ExecuteNonQuery();

                Trace.TraceInformation(Resource.DBSaver_RemoveRowsFrom + sInsertServers + Resource.DBSaver_RemoveOldRowsFrom + iChecker.ToString() + Resource.DBSaver_RemoveOldRowsForSnapshot + m_iCurrentSnapshotId.ToString());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes CustomUsers container rows whose parent change belongs to the current snapshot.
        /// It has to run before the Changes rows are removed. Any error is ignored.
        /// </summary>
        private void DeleteGPOArch(SqlConnection cnn)
        {
            SqlCommand adoCmd = null;
            int iChecker = 0;

            if (cnn != null)
            {
                adoCmd = cnn.CreateCommand();
            }
            else
                return;

            string sFrom = string.Empty;
            string sWhere = string.Empty;
            try
            {
                sFrom = sInsertCustomUsers + Resource.DBSaver_DeleteFromSeparator + sInsertCommon;
                sWhere = sInsertCommon + Resource.DBSaver_ColumnSeparator + aFieldsForCommonInsertion[2] + "=" + m_iCurrentSnapshotId.ToString() +
                         Resource.DBSaver_ConditionSeparator + sInsertCommon + Resource.DBSaver_ColumnSeparator + aFieldsForCommonInsertion[0] + "=" +
                         sInsertCustomUsers + Resource.DBSaver_ColumnSeparator + aFieldsForCustomUsersInsertion[1];
                adoCmd.CommandText = string.Format(sInsertSQLDel, sFrom, sWhere);
                iChecker = adoCmd.ExecuteNonQuery();

                Trace.TraceInformation(Resource.DBSaver_RemoveRowsFrom + sInsertCustomUsers + Resource.DBSaver_RemoveOldRowsFrom + iChecker.ToString() + Resource.DBSaver_RemoveOldRowsForSnapshot + m_iCurrentSnapshotId.ToString());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes CustomRights rows by joining through CustomUsers to Changes for the current
        /// snapshot. It must run first among the GP cleanups, because it needs both parent tables
        /// still filled. Any error is ignored.
        /// </summary>
        private void DeelGPProp(SqlConnection cnn)
        {
            SqlCommand adoCmd = null;
            int iChecker = 0;

            if (cnn != null)
            {
                adoCmd = cnn.CreateCommand();
            }
            else
                return;

            string sFrom = string.Empty;
            string sWhere = string.Empty;
            try
            {
                sFrom = sInsertCustomRights + Resource.DBSaver_DeleteFromSeparator + sInsertCommon + Resource.DBSaver_DeleteFromSeparator2 + sInsertCustomUsers;
                sWhere = sInsertCommon + Resource.DBSaver_ColumnSeparator + aFieldsForCommonInsertion[2] + "=" + m_iCurrentSnapshotId.ToString() +
                         Resource.DBSaver_ConditionSeparator + sInsertCommon + Resource.DBSaver_ColumnSeparator + aFieldsForCommonInsertion[0] + "=" +
                         sInsertCustomUsers + Resource.DBSaver_ColumnSeparator + aFieldsForCustomUsersInsertion[1] +
                         Resource.DBSaver_ConditionSeparator + sInsertCustomUsers + Resource.DBSaver_ColumnSeparator + aFieldsForCustomUsersInsertion[0] + "=" +
                         sInsertCustomRights + Resource.DBSaver_ColumnSeparator + aFieldsForCustomRightsInsertion[1];
                adoCmd.CommandText = string.Format(sInsertSQLDel, sFrom, sWhere);
                iChecker = adoCmd.ExecuteNonQuery();

                Trace.TraceInformation(Resource.DBSaver_RemoveRowsFrom + sInsertCustomRights + Resource.DBSaver_RemoveOldRowsFrom + iChecker.ToString() + Resource.DBSaver_RemoveOldRowsForSnapshot + m_iCurrentSnapshotId.ToString());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// For a value that starts with the resource prefix, takes the head up to and including the
        /// first delimiter, if that delimiter sits at index 1 to 7. When the same head appears
        /// again later in the value, every copy of it is removed, the first one included. Values
        /// without the prefix, or without a delimiter in that range, are left unchanged.
        /// </summary>
        private void CleanupGPValue(ref string sValue)
        {
            if (!string.IsNullOrEmpty(sValue) && sValue.StartsWith(Resource.DBSaver_GPValuePrefix))
            {
                int ix = 0;
                string sHead = string.Empty;
                string sTail = string.Empty;

                ix = sValue.IndexOf(Resource.DBSaver_GPValueDelimiter, 0);
                if (ix > 0)
                {
                    if (ix < 8)
                    {
                        // The head is the first ix + 1 characters and the tail is everything after
                        // them; both are built only when the delimiter sits at index 1 to 7.
                        sHead = sValue.Remove(ix + 1, sValue.Length - (ix + 1));
                        sTail = sValue.Remove(0, ix + 1);
                    }
                }

                if (!string.IsNullOrEmpty(sHead) && !string.IsNullOrEmpty(sTail) && sTail.Contains(sHead))
                    sValue = sValue.Replace(sHead, string.Empty);
            }
        }

        /// <summary>
        /// Polled inside the save loops. On a stop, it deletes the rows of the current snapshot in
        /// child-before-parent order for the active flag, then throws through the overload below.
        /// Without a progress window, no cleanup happens and the overload does not throw.
        /// </summary>
        private void CheckDBandExit(SqlConnection cnn)
        {
            if (pbar != null)
            {
                if (isCanceled || pbar.doCancel)
                {
                    if (m_DataSaveflg == DataSaveflg.SQLCR)
                    {
                        VmResetDataTable(cnn);
                        GPResetDataTable(cnn);
                        VmCleanupOldChanges(cnn);
                    }

                    if (m_DataSaveflg == DataSaveflg.FS)
                    {
                        VmResetDataTable(cnn);
                        GPResetDataTable(cnn);
                        VmCleanupOldChanges(cnn);
                    }

                    // AD and ECR also clear AdditionalServers first, since only those paths write
                    // object-property rows.
                    if (m_DataSaveflg == DataSaveflg.AD)
                    {
                        DeleteVMArch(cnn);
                        VmResetDataTable(cnn);
                        GPResetDataTable(cnn);
                        VmCleanupOldChanges(cnn);
                    }

                    // GP clears from the bottom up: properties, then containers, then changes,
                    // then the snapshot row. Each child delete joins through rows that the later
                    // steps remove.
                    if (m_DataSaveflg == DataSaveflg.GP)
                    {
                        DeelGPProp(cnn);
                        DeleteGPOArch(cnn);
                        GPResetDataTable(cnn);
                        VmCleanupOldChanges(cnn);
                    }

                    if (m_DataSaveflg == DataSaveflg.CRVM)
                    {
                        VmResetDataTable(cnn);
                        GPResetDataTable(cnn);
                        VmCleanupOldChanges(cnn);
                    }

                    if (m_DataSaveflg == DataSaveflg.ECR)
                    {
                        DeleteVMArch(cnn);
                        VmResetDataTable(cnn);
                        GPResetDataTable(cnn);
                        VmCleanupOldChanges(cnn);
                    }

                    if (m_DataSaveflg == DataSaveflg.SCCR)
                    {
                        VmResetDataTable(cnn);
                        GPResetDataTable(cnn);
                        VmCleanupOldChanges(cnn);
                    }

                    if (m_DataSaveflg == DataSaveflg.SPCR)
                    {
                        VmResetDataTable(cnn);
                        GPResetDataTable(cnn);
                        VmCleanupOldChanges(cnn);
                    }
                }
            }

            // Always runs, so the exception is thrown after cleanup whenever a stop is requested
            // and a window is attached.
            CheckDBandExit();
        }

        /// <summary>
        /// Throws the cancellation ApplicationException that the Save methods recognize by its
        /// message; it does nothing when no progress window is attached.
        /// </summary>
        private void CheckDBandExit()
        {
            if (pbar != null)
            {
                if (isCanceled || pbar.doCancel)
                {
                    Trace.TraceInformation("Stop Save Data.");
                    throw new ApplicationException(sTaskCanceled);
                }
            }
        }

        /// <summary>
        /// Writes one AdditionalServers row per entry of the change's property table, and one row
        /// per name for a servicePrincipalName list, each pointing to the given change id. Keys are
        /// cut to 255 characters and values to 3072. Errors in the servicePrincipalName branch are
        /// traced and skipped, while errors in the other branch reach the caller.
        /// </summary>
        private void SaveADChangeObjProperties(int iChangeId, Hashtable oHashtable, SqlConnection cnn)
        {
            SqlDataAdapter adapter;
            DataSet ds;
            DataTable table;
            DataRow newRow;

            foreach (DictionaryEntry hel in oHashtable)
            {
                adapter = new SqlDataAdapter();
                sSelectSQL = string.Format(sInsertSQLV, sInsertServers) + Resource.DBSaver_SelectSQLSuffix;
                adapter.SelectCommand = new SqlCommand(sSelectSQL, cnn);
                adapter.SelectCommand.CommandTimeout = timeoutManager.OperationTimeout;

                ds = new DataSet();
                adapter.Fill(ds, sInsertServers);

                table = ds.Tables[sInsertServers];

                // Matched without regard to case. Its value must be a List<string>; any other type
                // makes the cast throw, and that entry is traced and skipped.
                if (string.Compare(hel.Key.ToString(), "servicePrincipalName", true) == 0)
                {
                    try
                    {
                        var spns = (List<string>)hel.Value;
                        SqlCommand adoCmdDetails = null;

                        // All names go into one DataTable. Each Update inserts only the newly
                        // added row, because rows already inserted were accepted and no longer
                        // count as Added.
                        foreach (var spn in spns)
                        {
                            newRow = table.NewRow();
                            newRow[aFieldsForServersInsertion[1]] = 0;
                            newRow[aFieldsForServersInsertion[2]] = 0;
                            newRow[aFieldsForServersInsertion[3]] = 0;
                            table.Rows.Add(newRow);

                            GetFieldsAndParametersLists(ref sFieldsList, ref sParamsList, aFieldsForServersInsertion);
                            sInsertCommandSQL = string.Format(sInsertSQLNoOutput, sInsertServers, sFieldsList, sParamsList);
                            adoCmdDetails = new SqlCommand(sInsertCommandSQL, cnn);
                            adoCmdDetails.CommandTimeout = timeoutManager.OperationTimeout;

                            adoCmdDetails.Parameters.Add(string.Concat("@", aFieldsForServersInsertion[1]), aTypesServers[1]).Value = iChangeId;
                            adoCmdDetails.Parameters.Add(string.Concat("@", aFieldsForServersInsertion[2]), aTypesServers[2]).Value = FitsLength(hel.Key.ToString(), aLengthesServers[2]) ? hel.Key.ToString() : Substring(hel.Key.ToString(), aLengthesServers[2]);
                            adoCmdDetails.Parameters.Add(string.Concat("@", aFieldsForServersInsertion[3]), aTypesServers[3]).Value = FitsLength(spn, aLengthesServers[3]) ? spn : Substring(spn, aLengthesServers[3]);

                            adapter.InsertCommand = adoCmdDetails;
                            adapter.Update(ds, sInsertServers);
                        }
                    }
                    catch (Exception exObjProps)
                    {
                        Trace.TraceError(Resource.DBSaver_ErrorExceptionStr + exObjProps.ToString());
                    }
                }
                else
                {
                    newRow = table.NewRow();
                    newRow[aFieldsForServersInsertion[1]] = 0;
                    newRow[aFieldsForServersInsertion[2]] = 0;
                    newRow[aFieldsForServersInsertion[3]] = 0;
                    table.Rows.Add(newRow);

                    GetFieldsAndParametersLists(ref sFieldsList, ref sParamsList, aFieldsForServersInsertion);
                    sInsertCommandSQL = string.Format(sInsertSQLNoOutput, sInsertServers, sFieldsList, sParamsList);
                    SqlCommand adoCmdDetails = new SqlCommand(sInsertCommandSQL, cnn);

                    adoCmdDetails.Parameters.Add(string.Concat("@", aFieldsForServersInsertion[1]), aTypesServers[1]).Value = iChangeId;
                    adoCmdDetails.Parameters.Add(string.Concat("@", aFieldsForServersInsertion[2]), aTypesServers[2]).Value = FitsLength(hel.Key.ToString(), aLengthesServers[2]) ? hel.Key.ToString() : Substring(hel.Key.ToString(), aLengthesServers[2]);
                    // Other values are converted with ToString, unescaped and cut to 3072
                    // characters. This command keeps the default timeout rather than the reader's
                    // value.
                    adoCmdDetails.Parameters.Add(string.Concat("@", aFieldsForServersInsertion[3]), aTypesServers[3]).Value = FitsLength(AD_Utils.UnescapeString(hel.Value.ToString()), aLengthesServers[3]) ? AD_Utils.UnescapeString(hel.Value.ToString()) : Substring(AD_Utils.UnescapeString(hel.Value.ToString()), aLengthesServers[3]);

                    adapter.InsertCommand = adoCmdDetails;
                    adapter.Update(ds, sInsertServers);
                }
            }
        }
    }
}
