/*
 * Abstract base for history readers of one server. A subclass implements GetHistoryChanges with
 * these helpers: it calls Connect first, then ExecuteReader with a date parameter, reads rows from
 * SqlDataReader, and finally calls Close. The connection, command and reader live in fields shared
 * by these calls, so one instance handles one query sequence at a time.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Library.Common;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.TxtConfig;

namespace Ellavan.SQLA.Library.SQLHistory
{
    public abstract class SQLHistory
    {
        private ISqlConnectionWrapper conn;

        private SqlCommand cmd;

        private SqlDataReader reader;

        protected readonly IServer server;

        private readonly OmitStoreList omitStore;

        private readonly ConnectionFactory connectionFactory;

        public SQLHistory(IServer server, OmitStoreList omitStore, ConnectionFactory connectionFactory)
        {
            this.server = server;
            this.omitStore = omitStore;
            this.connectionFactory = connectionFactory;
        }

        protected void Connect()
        {
            conn = connectionFactory.CreateConnection(server);
            conn.Open();
            cmd = null;
            SqlDataReader = null;
        }

        protected void Close()
        {
            // The null checks let Close run even when Connect failed or no query was executed;
            // conn is handled null-safely for the same reason.
            if (SqlDataReader != null)
            {
                SqlDataReader.Close();
            }
            if (SqlDataReader != null)
            {
                SqlDataReader.Dispose();
            }
            conn?.Close();
            conn?.Dispose();
        }

        protected SqlDataReader SqlDataReader
        {
            get { return reader; }
            set { reader = value; }
        }

        protected void ExecuteReader(string query, string dateParam, DateTime dateFrom)
        {
            // A connection without MARS allows only one open reader, so the previous reader is
            // closed before the next command runs.
            if (reader != null)
            {
                reader.Close();
            }
            cmd = new SqlCommand(query, conn.SqlConnection);
            cmd.CommandTimeout = 600;
            // AddWithValue infers the SQL parameter type from the DateTime value.
            cmd.Parameters.AddWithValue(dateParam, dateFrom);
            reader = cmd.ExecuteReader();
        }

        protected bool CheckDb(string dbName)
        {
            return server.Databases.Contains(dbName);
        }

        protected bool IsOmitStoreByPath(string path)
        {
            return omitStore.PathOmit(path);
        }

        protected SQLChangeDetail CreateDetails(string prop, string val)
        {
            // The detail records only the new value; the old value is always empty.
            return new SQLChangeDetail
            {
                strOldVal = string.Empty,
                strNewVal = val,
                strPropName = prop,
                ReportChangeType = ReportChangeType.Is
            };
        }

        public abstract List<SQLChange> GetHistoryChanges(DateTime dateFrom);
    }
}
