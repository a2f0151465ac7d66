/*
 * Reads restore history rows from msdb and maps each one to a ctModify SQLChange keyed by the
 * destination database's path. The flow matches the backup reader: GetHistoryChanges wraps
 * SQLHistoryCollection between Connect and Close. A row is kept only when CheckDb accepts the
 * database and IsOmitStoreByPath returns false for \server\db.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Common.Utils;
using Ellavan.SQLA.Library.Common;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.SQLSnapshot.Common;
using Ellavan.SQLA.Library.TxtConfig;

namespace Ellavan.SQLA.Library.SQLHistory
{
    /// <summary>
    /// SQLRestoreBackup
    /// </summary>
    public sealed class SQLRestoreBackup : SQLHistory
    {
        #region public
        public SQLRestoreBackup(IServer server, OmitStoreList omitStore, ConnectionFactory connectionFactory)
            : base(server, omitStore, connectionFactory)
        {
        }

        public sealed override System.Collections.Generic.List<Common.SQLChange> GetHistoryChanges(DateTime dateFrom)
        {
            var changes = new System.Collections.Generic.List<Common.SQLChange>();
            try
            {
                Connect();
                // Close runs in finally, so the connection is released even when reading throws,
                // while the exception still reaches the caller.
                changes = SQLHistoryCollection(dateFrom);
            }
            finally
            {
                Close();
            }

            return changes;
        }

        #endregion

        #region private

        /// <summary>
        /// Holds the most recently built restore query and is reassigned on every
        /// SQLHistoryCollection call.
        /// </summary>
        string _queryString = string.Empty;
        /// <summary>
        /// Получить все позиции истории
        /// </summary>
        private System.Collections.Generic.List<Common.SQLChange> SQLHistoryCollection(DateTime dateFrom)
        {
            var changes = new System.Collections.Generic.List<Common.SQLChange>();

            string objectPath, db;
            var path = string.Format(@"\{0}\", server.Name);

            db = "msdb";
            _queryString = HistoryScriptsDB.GetRestoreHistory(db);
            ExecuteReader(_queryString, db, dateFrom);

            while (SqlDataReader.Read())
            {
                // The path comes from destination_database_name. For example, destination Sales on
                // server SRV1 gives \SRV1\Sales.
                db = (string)SqlDataReader["destination_database_name"];
                if (CheckDb(db))
                {
                    objectPath = path + db;
                    if (!IsOmitStoreByPath(objectPath))
                    {
                        var change = new Common.SQLChange();
                        change.arrDetails = new System.Collections.Generic.List<SQLChangeDetail>();
                        change.ctChangeType = Common.ChangeType.ctModify;
                        change.strObjectGuid = objectPath;
                        change.strObjectPath = objectPath;
                        change.strObjectType = Messages.Restore_Object_Type;
                        change.ObjectId = string.Empty;
                        // restore_date is cast directly to DateTime rather than parsed from text,
                        // so the column must hold a date value.
                        change.when = (DateTime)SqlDataReader["restore_date"];
                        change.WhenChanged = Repository_Utils.DateTimeToString(change.when);
                        change.ChangedBy = SqlDataReader["namefull"].ToString();
                        // Only the Server detail is attached here, fewer than the five entries the
                        // backup reader adds.
                        change.arrDetails.Add(CreateDetails("Server", SqlDataReader["machine_name"].ToString()));

                        changes.Add(change);
                    }
                }
            }

            return changes;
        }


        #endregion
        
    }

}
