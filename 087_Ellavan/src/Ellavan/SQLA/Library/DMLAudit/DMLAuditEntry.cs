/*
 * Represents one audited SQL Server data change as an immutable DMLAuditEntry. The entry can be
 * written to and read back from a thirteen-field semicolon-separated line, and mapped onto the
 * SQLChange and SQLChangeDetail report types. DMLAuditError holds one audit error record and has a
 * short format for display and a longer one for tracing. DMLAuditHelper removes auditing from
 * servers that are no longer audited: using the newest saved server session, it drops table
 * triggers, database triggers, stored procedures, error tables and then the server trigger, and
 * only after that marks the session as removed and saves it. Every drop command is built by
 * CreateCommand, which passes on the connection configuration's deadlock retry settings and the
 * cancellation token.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.Utils;
using Ellavan.SQLA.Library.Common;
using Ellavan.SQLA.Library.DatabaseManagment;
using CancellationToken = Ellavan.Spa.Common.CancellationToken;
using AD_Utils = PrivaLio.AD_Utils;


namespace Ellavan.SQLA.Library.DMLAudit
{
    /// <summary>
    /// Every field is readonly and set only in the constructor, so an entry never changes after
    /// creation, and Clone can rebuild it from its text form.
    /// </summary>
    public class DMLAuditEntry : ICloneable
    {
        private readonly DateTime changeTime;
        private readonly ChangeType changeType;
        private readonly Guid modificationID;
        private readonly string who;
        private readonly string workstation;
        private readonly string application;
        private readonly string dataBaseName;
        private readonly string tableName;
        private readonly string columnName;
        private readonly string primaryKeyName;
        private readonly string beforeValue;
        private readonly string afterValue;
        private readonly int rowsCount;


        /// <summary>
        /// Stores the arguments as given, with no validation. Null or empty strings are accepted;
        /// the mapping methods later treat them the same way through IsNullOrEmpty checks.
        /// </summary>
        public DMLAuditEntry(DateTime changeTime, ChangeType changeType, Guid modificationID, string who, string workstation, string application, string dataBaseName, string tableName, string columnName, string primaryKeyName, string beforeValue, string afterValue, int rowsCount)
        {
            this.changeTime = changeTime;
            this.changeType = changeType;
            this.modificationID = modificationID;
            this.who = who;
            this.workstation = workstation;
            this.application = application;
            this.dataBaseName = dataBaseName;
            this.tableName = tableName;
            this.columnName = columnName;
            this.primaryKeyName = primaryKeyName;
            this.beforeValue = beforeValue;
            this.afterValue = afterValue;
            this.rowsCount = rowsCount;
        }

        public DateTime ChangeTime { get { return changeTime; } }
        public ChangeType ChangeType { get { return changeType; } }
        public Guid ModificationID { get { return modificationID; } }
        public string Who { get { return who; } }
        public string Workstation { get { return workstation; } }
        public string Application { get { return application; } }
        public string DataBaseName { get { return dataBaseName; } }
        public string TableName { get { return tableName; } }
        public string ColumnName { get { return columnName; } }
        public string PrimaryKeyName { get { return primaryKeyName; } }
        public string BeforeValue { get { return beforeValue; } }
        public string AfterValue { get { return afterValue; } }
        public int RowsCount { get { return rowsCount; } }

            /// <summary>
            /// Field order here must match the indexes read back by the string-to-entry operator.
            /// ChangeType is written as its integer value. The time, GUID and row count are written
            /// with plain ToString. Every string field goes through AD_Utils.EscapeString, paired
            /// with UnescapeString on the way back in.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9};{10};{11};{12}", ChangeTime.ToString(), (int)ChangeType, ModificationID.ToString(), AD_Utils.EscapeString(Who), AD_Utils.EscapeString(Workstation), AD_Utils.EscapeString(Application), AD_Utils.EscapeString(DataBaseName), AD_Utils.EscapeString(TableName), AD_Utils.EscapeString(ColumnName), AD_Utils.EscapeString(PrimaryKeyName), AD_Utils.EscapeString(BeforeValue), AD_Utils.EscapeString(AfterValue), RowsCount.ToString());
            }


            /// <summary>
            /// Only delegates to ToString, so casting a null entry throws NullReferenceException.
            /// </summary>
            public static explicit operator string (DMLAuditEntry obj)
            {
                return obj.ToString();
            }

            /// <summary>
            /// Trims the line, splits it on ';' and requires exactly 13 parts, otherwise it throws
            /// a generic Exception that quotes the input. For example, a line with 12 separators
            /// gives 13 parts and is accepted, while 11 or 13 separators throw. Part 0 is read with
            /// Convert.ToDateTime and part 1 as an int cast to ChangeType. Both Convert.ToDateTime
            /// and DateTime.ToString use the current culture, so a line should be read under the
            /// culture it was written with.
            /// </summary>
            public static explicit operator DMLAuditEntry(string obj)
            {
                var splitted = obj.Trim().Split(';');
                if (splitted.Length != 13)
                    throw new Exception(string.Format("wrong DMLAudit Entry '{0}'", obj));

                return new DMLAuditEntry(Convert.ToDateTime(splitted[0]), (ChangeType)Convert.ToInt32(splitted[1]), new Guid(splitted[2]),
                    AD_Utils.UnescapeString(splitted[3]), AD_Utils.UnescapeString(splitted[4]), AD_Utils.UnescapeString(splitted[5]), AD_Utils.UnescapeString(splitted[6]), AD_Utils.UnescapeString(splitted[7]), AD_Utils.UnescapeString(splitted[8]), AD_Utils.UnescapeString(splitted[9]), AD_Utils.UnescapeString(splitted[10]), AD_Utils.UnescapeString(splitted[11]), Convert.ToInt32(splitted[12]));
            }

            /// <summary>
            /// The arrDetails collection initializer calls Add on the collection the new SQLChange
            /// already holds; it does not assign a new one, so that collection must be non-null
            /// after construction. The object path from GetObjectPath fills both the GUID and the
            /// path fields, and the object type is always "SQLServer".
            /// </summary>
            public SQLChange ToSQLChangeElem()
            {
                SQLChange sqlChange = new SQLChange()
                {
                    ctChangeType = ChangeType,
                    arrDetails = { ToSQLChangeDetails() },
                    strObjectGuid = GetObjectPath(),
                    strObjectPath = GetObjectPath(),
                    strObjectType = "SQLServer",
                    when = ChangeTime,
                    ChangedBy = Who,
                    Workstation = Workstation,
                    ApplicationName =Application
                };

                return sqlChange;
            }

            /// <summary>
            /// A non-empty ColumnName marks a column-level change. In that case the old and new
            /// values are BeforeValue and AfterValue, and the property name is the column name.
            /// SetTo is chosen when the change is ctModify or when both values are non-empty;
            /// otherwise Is. Example: column "Price" with a change other than ctModify, Before ""
            /// and After "5" gives Is; with Before "4" it gives SetTo. An empty ColumnName marks a
            /// row-level change: both values become the RowsCount text, the property is "rows
            /// count", and the type is Is.
            /// </summary>
            public SQLChangeDetail ToSQLChangeDetails()
            {
                SQLChangeDetail details = new SQLChangeDetail();
                details.bMulti = false;
                details.ReportChangeType = !string.IsNullOrEmpty(ColumnName) && (ChangeType == ChangeType.ctModify || (!string.IsNullOrEmpty(BeforeValue) && !string.IsNullOrEmpty(AfterValue))) ? ReportChangeType.SetTo : ReportChangeType.Is;
                details.strNewVal = !string.IsNullOrEmpty(ColumnName) ? AfterValue : RowsCount.ToString();
                details.strOldVal = !string.IsNullOrEmpty(ColumnName) ? BeforeValue : RowsCount.ToString();
                details.strPropName = string.IsNullOrEmpty(ColumnName) ? ("rows count") : (string.Format("{0}", ColumnName));
                return details;
            }

            private string GetObjectPath()
            {
                if (!string.IsNullOrEmpty(PrimaryKeyName))
                    return string.Format(@"SQLjobs://{0}/{1}#{2}", DataBaseName, TableName, PrimaryKeyName);
                else
                    return string.Format(@"SQLjobs://{0}/{1}", DataBaseName, TableName);
            }


            /// <summary>
            /// Copies by writing the entry to its line format and parsing it back. The copy
            /// therefore holds only what ToString writes and the string operator reads, and it
            /// throws wherever that parse would throw.
            /// </summary>
            public object Clone()
            {
                return (DMLAuditEntry)string.Copy(ToString());
            }

    }//DMLauditEntry

        /// <summary>
        /// Immutable record of one audit error, with every field set once in the constructor.
        /// </summary>
        public class DMLAuditError
        {
            private readonly string serverName;
            private readonly DateTime errorTime;
            private readonly string workstation;
            private readonly string application;
            private readonly string dataBaseName;
            private readonly string tableName;
            private readonly int messageID;
            private readonly string message;

            public DMLAuditError(string serverName, DateTime errorTime, string workstation, string application, string dataBaseName, string tableName, int messageID, string message)
            {
                this.serverName = serverName;
                this.errorTime = errorTime;
                this.workstation = workstation;
                this.application = application;
                this.dataBaseName = dataBaseName;
                this.tableName = tableName;
                this.messageID = messageID;
                this.message = message;
            }

            public string ServerName { get { return serverName; } }
            public DateTime ErrorTime { get { return errorTime; } }
            public string Workstation { get { return workstation; } }
            public string Application { get { return application; } }
            public string DataBaseName { get { return dataBaseName; } }
            public string TableName { get { return tableName; } }
            public int MessageID { get { return messageID; } }
            public string Message { get { return message; } }

            /// <summary>
            /// Short form with time, server, database and message only; ToTrace adds the table,
            /// message ID, workstation and application.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0} - {1} - {2}: {3}", ErrorTime.ToString(), ServerName, DataBaseName, Message);
            }
            public string ToTrace()
            {
                return string.Format("{0} - {1} - {2} - {3} - {4}: {5}, Workstation: {6}, Application {7}", ErrorTime.ToString(), ServerName, DataBaseName, TableName, MessageID,  Message,Workstation,Application);
            }
        }

        public static partial class DMLAuditHelper
        {
            /// <summary>
            /// Failures for a single server are caught and logged inside
            /// RemoveFromSingleNonAuditedServer, so one bad server does not stop the loop. The
            /// outer catch only sees exceptions that escape that call, such as ones raised while
            /// enumerating oldServers, and logs them as warnings.
            /// </summary>
            public static void RemoveFromNoneAuditedServers(IEnumerable<string> oldServers, string moId, ConnectionFactory connectionFactory, Library.ServerSessions.Version2.TaskInfo taskInfo, CancellationToken cancellationToken)
            {
                try
                {
                    foreach (var server in oldServers)
                    {
                        var connectionPool = new SimpleSqlConnectionPool(server, connectionFactory);
                        RemoveFromSingleNonAuditedServer(server, moId, connectionFactory, taskInfo, cancellationToken);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning(string.Format("{0}", ex.ToString()));
                }
            }

            /// <summary>
            /// Works only on the last session returned for this server and module ID. It returns
            /// early when there is none or when that session is already marked as removed, so
            /// repeating the call after a full success does nothing.
            /// </summary>
            private static void RemoveFromSingleNonAuditedServer(string server, string moId, ConnectionFactory connectionFactory, Library.ServerSessions.Version2.TaskInfo taskInfo, CancellationToken cancellationToken)
            {
                try
                {
                    var secLogFolder = taskInfo.LocalSavePath;
                    var timeout = taskInfo.ConnectionConfiguration.DmlManageCommandTimeout;
                    var cConfig = taskInfo.ConnectionConfiguration;
                    var connectionPool = new SimpleSqlConnectionPool(server, connectionFactory);
                    var serverSessions = Library.ServerSessions.ServerSessionFunctions.GetExistingServerSessions(secLogFolder, moId, server);
                    if (serverSessions.Count == 0 || serverSessions[serverSessions.Count - 1].DMLAuditInfo.IsAuditRemoved)
                        return;

                    var serverSession = serverSessions[serverSessions.Count - 1];

                    // The list of installed triggers and databases is loaded from the session
                    // directory, using the file name recorded in the session's DMLAuditInfo.
                    var dmlInfo = Load(Path.Combine(ServerSessions.ServerSessionFunctions.GetAndCreateServerSessionDir(secLogFolder, moId, server), serverSession.DMLAuditInfo.TriggersFileName));

                    // The steps run in a fixed order: table triggers, database triggers, stored
                    // procedures, error tables, then the server trigger. The first exception jumps
                    // to the catch below, skips every later step and skips the save.
                    // IsAuditRemoved then stays false, and the next call starts the whole sequence
                    // again.
                    foreach (var trigger in dmlInfo.DMLAuditTriggers)
                    {
                        RemoveTrigger(trigger, serverSession.ServerName, connectionFactory, timeout, cConfig, cancellationToken);
                    }
                    Trace.TraceInformation(string.Format("All triggers have been removed from '{0}'", server));

                    foreach (var db in dmlInfo.Databases)
                        RemoveDBTrigger(db, serverSession.ServerName, connectionFactory, timeout, cConfig, cancellationToken);
                    Trace.TraceInformation(string.Format("All DB triggers have been removed from '{0}'", server));

                    foreach (var db in dmlInfo.Databases)
                        RemoveSP(db, serverSession.ServerName, connectionFactory, timeout, cConfig, cancellationToken);
                    Trace.TraceInformation(string.Format("All DB triggers have been removed from '{0}'", server));

                    foreach (var db in dmlInfo.Databases)
                        RemoveErrorTable(db, serverSession.ServerName, connectionFactory, timeout, cConfig, cancellationToken);
                    Trace.TraceInformation(string.Format("All Error Tables have been removed from '{0}'", server));

                    // Unlike the per-database steps, this one uses the server-level pool created
                    // above instead of a pool opened on a specific database.
                    RemoveServerTrigger(serverSession.ServerName, connectionPool, timeout, cConfig, cancellationToken);
                    Trace.TraceInformation(string.Format("All Server triggers have been removed from '{0}'", server));

                    // Set only after every drop has succeeded, then written back to the session
                    // file so later calls take the early return.
                    serverSession.DMLAuditInfo.IsAuditRemoved = true;
                    ServerSessions.ServerSessionLoader.SaveToFile(serverSession, Funcs.Combine(Library.ServerSessions.ServerSessionFunctions.GetServerSessionDir(secLogFolder, moId, server), serverSession.FileName));
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning(string.Format("cannot remove audit from server '{0}': {1}", server, ex.ToString()));
                }
            }

            /// <summary>
            /// Opens a pool on the trigger's own database and drops the trigger for its schema and
            /// table. The timeout from DmlManageCommandTimeout replaces the command default.
            /// Exceptions are not caught here and reach the caller.
            /// </summary>
            public static void RemoveTrigger(ServerSessions.Version2.DMLAuditTrigger trigger, string server, ConnectionFactory connectionFactory, int timeout, ServerSessions.Version2.ConnectionConfiguration cConfig, CancellationToken cancellationToken)
            {
                var connectionPool = new SimpleDbSqlConnectionPool(server, trigger.DatabaseName, connectionFactory);
                var dropTriggerString = DMLScriptsDB.DropTrigger(trigger.DatabaseName, trigger.TableSchemaName, trigger.TableName);

                using (var comm = CreateCommand(dropTriggerString, connectionPool, cConfig, cancellationToken))
                {
                    comm.CommandTimeout = timeout;
                    comm.ExecuteNonQuery();
                }
            }

            /// <summary>
            /// Same pattern as RemoveTrigger, but for the database-level trigger whose name comes
            /// from ResourceStrings.
            /// </summary>
            public static void RemoveDBTrigger(string dbName, string server, ConnectionFactory connectionFactory, int timeout, ServerSessions.Version2.ConnectionConfiguration cConfig, CancellationToken cancellationToken)
            {
                var connectionPool = new SimpleDbSqlConnectionPool(server, dbName, connectionFactory);
                var dropTriggerString = DMLScriptsDB.DropDBTrigger(ResourceStrings.ResourceText22());

                using (var comm = CreateCommand(dropTriggerString, connectionPool, cConfig, cancellationToken))
                {
                    comm.CommandTimeout = timeout;
                    comm.ExecuteNonQuery();
                }
            }

            /// <summary>
            /// Drops, in the given database, the stored procedure whose name comes from
            /// ResourceStrings. Errors go to the caller.
            /// </summary>
            public static void RemoveSP(string dbName, string server, ConnectionFactory connectionFactory, int timeout, ServerSessions.Version2.ConnectionConfiguration cConfig, CancellationToken cancellationToken)
            {
                var connectionPool = new SimpleDbSqlConnectionPool(server, dbName, connectionFactory);
                var dropTriggerString = DMLScriptsDB.DropSP(dbName, ResourceStrings.ResourceText25());

                using (var comm = CreateCommand(dropTriggerString, connectionPool, cConfig, cancellationToken))
                {
                    comm.CommandTimeout = timeout;
                    comm.ExecuteNonQuery();
                }
            }

            /// <summary>
            /// The table name is built as "dbo." plus a resource string plus "_". The command runs
            /// on a pool opened on that database.
            /// </summary>
            public static void RemoveErrorTable(string dbName, string server, ConnectionFactory connectionFactory, int timeout, ServerSessions.Version2.ConnectionConfiguration cConfig, CancellationToken cancellationToken)
            {
                var connectionPool = new SimpleDbSqlConnectionPool(server, dbName, connectionFactory);
                var dropTriggerString = DMLScriptsDB.DropTable(dbName, "dbo." + ResourceStrings.ResourceText20() + "_");

                using (var comm = CreateCommand(dropTriggerString, connectionPool, cConfig, cancellationToken))
                {
                    comm.CommandTimeout = timeout;
                    comm.ExecuteNonQuery();
                }
            }

            /// <summary>
            /// Takes a ready pool instead of a connection factory, so the caller chooses which
            /// connection the server-level drop runs on.
            /// </summary>
            public static void RemoveServerTrigger(string server, ISqlConnectionPool connectionPool, int timeout, ServerSessions.Version2.ConnectionConfiguration cConfig, CancellationToken cancellationToken)
            {

                var dropString = DMLScriptsDB.DropServerTrigger(ResourceStrings.ResourceText23());

                using (var comm = CreateCommand(dropString, connectionPool, cConfig, cancellationToken))
                {
                    comm.CommandTimeout = timeout;
                    comm.ExecuteNonQuery();
                }
            }

            /// <summary>
            /// Runs a resource script through ExecuteReader without reading any rows, and leaves
            /// CommandTimeout at whatever SqlCommandEx sets. Unlike the other Remove methods, it
            /// catches every exception and logs it as an error, so it never throws.
            /// </summary>
            public static void RemoveTriggerFromDb(string serverName, string dbName, ISqlConnectionPool pool, ServerSessions.Version2.ConnectionConfiguration cConfig, CancellationToken cancellationToken)
            {
                try
                {
                    using (var comm = CreateCommand(ResourceStrings.ResourceText37(), pool, cConfig, cancellationToken))
                    using (var dr = comm.ExecuteReader())
                    {
                        string msg = "None-target table triggers have been removed from '" + serverName + "\\" + dbName;
                        Trace.TraceInformation(msg);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError(string.Format("Cannot remove triggers from none target tables on '{0}\\{1}': {2}      --RemoveTriggerFromDb", serverName, dbName, ex));
                }
            }

            /// <summary>
            /// Every command in this helper is built here, so they all get the configured deadlock
            /// retry count, the retry timeout and the cancellation token. Callers own the returned
            /// command and dispose it.
            /// </summary>
            public static SqlCommandEx CreateCommand(string commandText, ISqlConnectionPool connectionPool, ServerSessions.Version2.ConnectionConfiguration cConfig, CancellationToken cancellationToken)
            {
                return new SqlCommandEx(commandText, connectionPool, cConfig.DeadlockRetryCount, cConfig.DeadlockRetryTimeout, cancellationToken);
            }

        }

}
