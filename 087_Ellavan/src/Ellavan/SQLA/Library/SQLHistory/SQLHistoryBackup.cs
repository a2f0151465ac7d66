/*
 * Reads backup history rows from msdb on one server and turns each row into a SQLChange of type
 * ctModify with a short list of detail entries. GetHistoryChanges connects, hands off to
 * SQLHistoryCollection and closes the connection in a finally block. Connect must therefore run
 * before any read of the base class's SqlDataReader. A row becomes a change only when CheckDb
 * accepts its database name and IsOmitStoreByPath returns false for the object path built from it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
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
    /// SQLHistoryBackup
    /// </summary>
    public sealed class SQLHistoryBackup : SQLHistory
    {
        public SQLHistoryBackup(IServer server, OmitStoreList omitStore, ConnectionFactory connectionFactory)
            : base(server, omitStore, connectionFactory)
        {
        }

        #region public
        public sealed override System.Collections.Generic.List<Common.SQLChange> GetHistoryChanges(DateTime dateFrom)
        {
            var changes = new System.Collections.Generic.List<Common.SQLChange>();
            // There is no catch here, so a failure in Connect or during the read reaches the
            // caller, and the finally block still runs Close.
            try
            {
                Connect();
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
        /// Получить все позиции истории
        /// </summary>
        private System.Collections.Generic.List<Common.SQLChange> SQLHistoryCollection(DateTime dateFrom)
        {
            var changes = new System.Collections.Generic.List<Common.SQLChange>();

            string objectPath, db;
            // Object paths have the form \server\db. For server SRV1 and database Sales, both the
            // path and the GUID become \SRV1\Sales.
            var path = string.Format(@"\{0}\", server.Name);

            // The query is built for msdb and run there, with dateFrom passed on to ExecuteReader.
            // After that, db is reused to hold each row's database name.
            db = "msdb";
            var queryString = HistoryScriptsDB.GetBackupHistory(db);
            ExecuteReader(queryString, db, dateFrom);

            while (SqlDataReader.Read())
            {
                db = (string)SqlDataReader["database_name"];
                if (CheckDb(db))
                {
                    objectPath = path + db;
                    if (!IsOmitStoreByPath(objectPath))
                    {
                        var change = new Common.SQLChange()
                        {
                            arrDetails = new System.Collections.Generic.List<SQLChangeDetail>(),
                            ctChangeType = Common.ChangeType.ctModify,
                            strObjectGuid = objectPath,
                            strObjectPath = objectPath,
                            strObjectType = Messages.Backup_Object_Type,
                            ObjectId = string.Empty,
                            when = DateTime.Parse(SqlDataReader["backup_finish_date"].ToString())

                        };

                        // WhenChanged is the string form of the parsed backup_finish_date, so when
                        // must already be set in the initializer above.
                        change.WhenChanged = Repository_Utils.DateTimeToString(change.when);

                        change.ChangedBy = SqlDataReader[@"namefull"] == null
                            ? string.Empty
                            : SqlDataReader[@"namefull"].ToString();

                        change.arrDetails.Add(CreateDetails("Server", SqlDataReader["machine_name"].ToString()));
                        change.arrDetails.Add(CreateDetails("Login", SqlDataReader["user_name"].ToString()));
                        // Action prefers filedescription and falls back to description when that
                        // text is empty. For example, an empty filedescription with description
                        // "Full" gives "Full".
                        change.arrDetails.Add(CreateDetails("Action", string.IsNullOrEmpty(SqlDataReader["filedescription"].ToString()) ? SqlDataReader["description"].ToString() : SqlDataReader["filedescription"].ToString()));
                        change.arrDetails.Add(CreateDetails("Logical Path", SqlDataReader["logicalname"].ToString()));
                        change.arrDetails.Add(CreateDetails("Physical Path", SqlDataReader["physicalname"].ToString()));

                        changes.Add(change);
                    }
                }
            }

            return changes;
        }


        #endregion
    }

}
