/*
 * Coordinates history collection for one server. Callers register history kinds with Add. Collect
 * then measures the server's local-versus-UTC offset, shifts the start date by it and asks a fresh
 * reader per registered kind for its changes. Backup maps to SQLHistoryBackup and Restore to
 * SQLRestoreBackup. Every reader shares this object's server, its connection factory and its
 * single OmitStoreList. Collect also reports the latest change time it saw, which the caller can
 * use as the next start date.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Library.Common;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.TxtConfig;

namespace Ellavan.SQLA.Library.SQLHistory
{
    /// <summary>
    /// Получение изменений истории
    /// </summary>
    public class SQLHistoryChanges
    {
        /// <summary>
        /// Коллекция зарегистрированных типов истории
        /// </summary>
        private readonly List<SQLHistoryTypes> registeredHistoryTypes = new List<SQLHistoryTypes>();

        private readonly IServer _server;
        private readonly ConnectionFactory _connectionFactory;
        private readonly OmitStoreList _omitStoreList;
 
        public SQLHistoryChanges(IServer server, ConnectionFactory connectionFactory)
        {
            _server = server;
            _connectionFactory = connectionFactory;
            _omitStoreList = new OmitStoreList();
        }

        /// <summary>
        /// Собрать изменения
        /// </summary>
        public SQLChangeCollection Collect(DateTime dateFrom, out DateTime lastTime)
        {
            TimeSpan offsetDate = OffsetDate();
            // The readers receive the shifted date, not dateFrom. With an offset of +3h, a
            // dateFrom of 10:00 becomes 13:00.
            DateTime utcdateTo = dateFrom + offsetDate;

            Trace.TraceInformation(string.Format("Server ID: {0} Offset : {1}", _server.Id, offsetDate));
            Trace.TraceInformation(string.Format("Server ID: {0} processing is started. Last saved date: {1} UTC date: {2}", _server.Id, dateFrom, utcdateTo));

            // lastTime starts at dateFrom and only moves forward to the largest change.when, so it
            // comes back unchanged when no changes are found.
            lastTime = dateFrom;

            SQLChangeCollection changes = CollectChanges(utcdateTo);

            foreach (SQLChange change in changes.sql_changes)
            {
                if (change.when > lastTime)
                    lastTime = change.when;
            }

            Trace.TraceInformation(string.Format("Server ID: {0}  processing is done. Last run: {1}", _server.Id, lastTime));

            return changes;
        }

        /// <summary>
        /// Получить смещение даты GetDate - GetUTCDate
        /// </summary>
        private TimeSpan OffsetDate()
        {
            SqlDataReader sdr;

            DateTime serverDate = new DateTime();
            DateTime utcDate = new DateTime();

            string queryString = CommonResources.SelectGETUTCDATEAsDateutsGETDATEAsDate;

            using (var oConn = _connectionFactory.CreateConnection(_server))
            {
                oConn.Open();

                // The offset query runs on its own connection, separate from the history readers'
                // connections, with a 600-second timeout.
                var cmd = new SqlCommand(queryString, oConn.SqlConnection) { CommandTimeout = 600 };
                sdr = cmd.ExecuteReader(CommandBehavior.Default);

                // If several rows come back, the last one wins. If none do, both dates keep
                // DateTime's default value and the offset is zero.
                while (sdr.Read())
                {
                    string strServerDate = sdr["getdateas"].ToString();
                    string strUtcDate = sdr["getutcdateas"].ToString();

                    Trace.TraceInformation("Server ID: " + _server.Id + " Get " + strServerDate + " " +
                                           strUtcDate + " from SQL Server");
 
                    serverDate = DateTime.Parse(strServerDate);
                    utcDate = DateTime.Parse(strUtcDate);

                }

                sdr.Close();
                sdr.Dispose();
            }

            // This is server local time minus UTC. For example, 15:00 minus 12:00 gives +03:00.
            return serverDate - utcDate;
        }

        /// <summary>
        /// Собрать изменения
        /// </summary>
        private SQLChangeCollection CollectChanges(DateTime dateTo)
        {
            var list = new SQLChangeCollection(new List<SQLChange>());

            // Types are collected in registration order and their lists are concatenated. With
            // nothing registered, the collection is empty.
            for (var i = 0; i < registeredHistoryTypes.Count; i++)
                   list.sql_changes.AddRange(CollectHistoryChanges(SelectHistory(registeredHistoryTypes[i]), dateTo));

            return list;
        }

        /// <summary>
        /// Создать историю
        /// </summary>
        private SQLHistory SelectHistory(SQLHistoryTypes HistoryType)
        {
            SQLHistory history = null;

            // Any type other than Backup and Restore leaves history null, and
            // CollectHistoryChanges turns that into an empty list.
            switch (HistoryType)
            {
                case SQLHistoryTypes.Backup:
                    history = new SQLHistoryBackup(_server, _omitStoreList, _connectionFactory);
                    break;
                case SQLHistoryTypes.Restore:
                    history = new SQLRestoreBackup(_server, _omitStoreList, _connectionFactory);
                    break;
            }

            return history;
        }

        /// <summary>
        /// Собрать записи истории
        /// </summary>
        private List<SQLChange> CollectHistoryChanges(SQLHistory history, DateTime dateFrom)
        {
            if (history != null)
               return history.GetHistoryChanges(dateFrom);

            return new List<SQLChange>();
        }


        /// <summary>
        /// Добавить
        /// </summary>
        public void Add(SQLHistoryTypes HistoryType)
        {
            // Duplicates are ignored, so each type is collected at most once per Collect call.
            if (!registeredHistoryTypes.Contains(HistoryType))
                this.registeredHistoryTypes.Add(HistoryType);
        }

        /// <summary>
        /// Удалить тип истории
        /// </summary>
        /// <param name="HistoryType">Тип истории</param>
        public void Remove(SQLHistoryTypes HistoryType)
        {
            // Removing a type that was never registered does nothing.
            if (registeredHistoryTypes.Contains(HistoryType))
                registeredHistoryTypes.Remove(HistoryType);
        }
    }
}
