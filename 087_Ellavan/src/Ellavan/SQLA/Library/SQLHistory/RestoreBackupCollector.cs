/*
 * Collects backup and restore history for one server and keeps a saved time position between runs.
 * HistoryCollect runs first: it loads the stored position, reads history since then, and keeps the
 * changes in sqlCollection and the new position in dtLastHist. GetHistoryChanges then hands those
 * changes out, and SavePosition writes dtLastHist back through the collect-info provider. Each
 * step traces and reports its failures through the event writer instead of throwing, except
 * cancellation in GetHistoryChanges.
 */
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Library.CollectConfig;
using Ellavan.SQLA.Library.Common;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.Properties;
using Ellavan.SQLA.Library.ServerSessions.Version2;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.SQLA.Library.SQLHistory
{
    public class RestoreBackupCollector
    {
        private readonly Ellavan.SQLA.Common.ScopeProvider.IServer server;

        private readonly TaskInfo taskInfo;

        private readonly EventWriter eventWriter;

        private readonly Ellavan.SQLA.Library.DatabaseManagment.ConnectionFactory connectionFactory;

        private readonly Ellavan.Spa.Common.CancellationToken cancellationToken;

        private readonly string serverName;

        private readonly ICollectInfoProvider<HistoryCollectInfo> collectInfoProvider;

        /// <summary>
        /// Null until a HistoryCollect run with a stored position succeeds; while null,
        /// GetHistoryChanges returns an empty list.
        /// </summary>
        private SQLChangeCollection sqlCollection;

        /// <summary>
        /// Position shared by the three public methods; it starts at DateTime.MinValue, which
        /// SavePosition treats as nothing to save.
        /// </summary>
        private DateTime dtLastHist;

        private HistoryCollectInfo historyCollectInfo;

        public RestoreBackupCollector(Ellavan.SQLA.Common.ScopeProvider.IServer server, TaskInfo taskInfo, Ellavan.SQLA.Library.CollectConfig.ICollectInfoProvider<HistoryCollectInfo> collectInfoProvider, EventWriter eventWriter, Ellavan.SQLA.Library.DatabaseManagment.ConnectionFactory connectionFactory, Ellavan.Spa.Common.CancellationToken cancellationToken)
        {
            this.server = server;
            this.taskInfo = taskInfo;
            this.collectInfoProvider = collectInfoProvider;
            this.eventWriter = eventWriter;
            this.connectionFactory = connectionFactory;
            this.cancellationToken = cancellationToken;
            // Trace messages use server.Id, while reported errors use server.Name.
            serverName = server.Id;
        }

        private void LoadHistoryCollectInfo()
        {
            historyCollectInfo = collectInfoProvider.Load(server);
        }

        public void HistoryCollect()
        {
            SQLHistoryChanges history = default;
            try
            {
                LoadHistoryCollectInfo();

                string timeStampParameter = string.Format(("\uF538\u6B58".DS()), this.serverName, historyCollectInfo.LastTime);
                Trace.TraceInformation(timeStampParameter);
                history = new SQLHistoryChanges(server, connectionFactory);

                history.Add(SQLHistoryTypes.Backup);
                history.Add(SQLHistoryTypes.Restore);
                dtLastHist = this.historyCollectInfo.LastTime;
                // No stored position means a first run: history is not read, and the position
                // jumps to the current UTC time so the next run starts from now.
                if (dtLastHist == DateTime.MinValue)
                {
                    dtLastHist = DateTime.UtcNow;
                }
                else
                {
                    // Collect returns the changes after dtLastHist and overwrites it through the
                    // out argument with the position it reports.
                    sqlCollection = history.Collect(dtLastHist, out dtLastHist);
                }
                Trace.TraceInformation($"Server was processed: {serverName}");
            }
            catch (Exception ex)
            {
                // The error is reported and swallowed; dtLastHist keeps whatever value it had when
                // the failure happened, so SavePosition may still store it.
                eventWriter.WriteTargetErrorEvent(server, string.Format(EventLogResources.UNEXPECTED_HISTORY_ERROR, server.Name), ex);
            }
        }

        public IEnumerable<SQLChange> GetHistoryChanges()
        {
            // Cancellation is checked before any work and rethrown below, unlike other errors,
            // which are reported and yield the list built so far.
            cancellationToken.ThrowIfCancellationRequested();
            List<SQLChange> list = new List<SQLChange>();
            try
            {
                Trace.TraceInformation(string.Format("Getting history data for server {0} from {1}", serverName, dtLastHist));
                if (sqlCollection != null)
                {
                    list.AddRange(sqlCollection.sql_changes);
                }
                Trace.TraceInformation($"History data ({list.Count}) from server {serverName} were get from {this.dtLastHist}");
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Failed to collect server files change history for server '{0}'. Error'{1}'.", serverName, ex);
                eventWriter.WriteTargetErrorEvent(server, string.Format(EventLogResources.UNEXPECTED_HISTORY_ERROR, server.Name), ex);
            }
            return list;
        }

        public void SavePosition()
        {
            try
            {
                // MinValue means HistoryCollect never set a position, so nothing is stored.
                if (dtLastHist != DateTime.MinValue)
                {
                    collectInfoProvider.UpdateLastTime(server, dtLastHist);
                    string message = $"Sql History collect position for server '{serverName}' changed to {dtLastHist}";
                    Trace.TraceInformation(message);
                }
            }
            catch (Exception ex)
            {
                string message = string.Format("Sql History collect position for server '{0}' failed to change. Error '{1}'", serverName, ex);
                Trace.TraceError(message);
                eventWriter.WriteTargetErrorEvent(server, string.Format(EventLogResources.UNEXPECTED_HISTORY_ERROR, server.Name), ex);
            }
        }
    }
}
