using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.ServerSessions.Version2;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;
using Ellavan.SQLA.Library.SQLSnapshot.Interfaces;
using CancellationToken = Ellavan.Spa.Common.CancellationToken;

namespace Ellavan.SQLA.Library.DMLAudit
{
    /// <summary>
    /// Builds the DML audit triggers of one server from the tables and columns of its snapshot and
    /// the DML rules of the task, saves them with the session and installs them on the server.
    /// A table is audited when an Include rule names it (an empty or "any" rule field matches any) and no
    /// Exclude rule without a column names it; an Exclude rule with a column leaves that column out.
    /// </summary>
    public class DMLAuditManager : ISnapshotDetailProcessor
    {
        private readonly DataSaver _dataSaver;
        private readonly TaskInfo _taskInfo;
        private readonly ConnectionFactory _connectionFactory;
        private readonly EventWriter _eventWriter;
        private readonly CancellationToken _cancellationToken;
        private readonly object _sync = new object();
        private readonly List<DBTableDetail> _tables = new List<DBTableDetail>();
        private readonly List<DBColumnsDetail> _columns = new List<DBColumnsDetail>();
        private List<DMLAuditTrigger> _triggers = new List<DMLAuditTrigger>();

        public DMLAuditManager(DataSaver dataSaver, TaskInfo taskInfo, ConnectionFactory connectionFactory, EventWriter eventWriter, CancellationToken cancellationToken)
        {
            _dataSaver = dataSaver;
            _taskInfo = taskInfo;
            _connectionFactory = connectionFactory;
            _eventWriter = eventWriter;
            _cancellationToken = cancellationToken;
        }

        public IList<DMLAuditTrigger> Triggers => _triggers;

        public void ProcessDetail(Detail detail)
        {
            lock (_sync)
            {
                if (detail is DBTableDetail table)
                    _tables.Add(table);
                else if (detail is DBColumnsDetail column)
                    _columns.Add(column);
            }
        }

        public void GenerateTriggers()
        {
            var config = _taskInfo.DmlConfig;
            var triggers = new List<DMLAuditTrigger>();
            if (config != null && config.Enabled)
            {
                var rules = config.Rules.ToList();
                foreach (var table in _tables.Where(t => IsAudited(rules, t.server, t.db, t.name)))
                {
                    var trigger = new DMLAuditTrigger(table.db, table.schema_name, table.name);
                    foreach (var column in _columns.Where(c => c.db == table.db && c.schema_name == table.schema_name && c.table_name == table.name))
                    {
                        if (column.primary_key)
                            trigger.PKeys.Add(column.name);
                        if (!rules.Any(r => r.Type == DMLRuleType.Exclude && !string.IsNullOrEmpty(r.ColumnName) && Matches(r, table.server, table.db, table.name) && Same(r.ColumnName, column.name)))
                            trigger.AuditColumns.Add(new DMLAuditColumn(column.name, column.name));
                    }
                    triggers.Add(trigger);
                }
            }
            _triggers = triggers;
            Trace.TraceInformation("DMLAuditManager for {0}: {1} triggers generated", _dataSaver.Server.Name, triggers.Count);
        }

        public void SaveServerTriggersInfo()
        {
            var info = new DMLTriggersInfo(_triggers, _triggers.Select(t => t.DatabaseName).Distinct(StringComparer.OrdinalIgnoreCase).ToList());
            string fileName = _dataSaver.TriggersFullName;
            new BinaryFileStore(Path.GetDirectoryName(fileName)).Save(info, Path.GetFileName(fileName));
        }

        public void ManageDMLAuditingOnServer()
        {
            var config = _taskInfo.DmlConfig;
            var cConfig = _taskInfo.ConnectionConfiguration;
            foreach (var trigger in _triggers)
            {
                _cancellationToken.ThrowIfCancellationRequested();
                var connectionPool = new SimpleDbSqlConnectionPool(_dataSaver.Server.Name, trigger.DatabaseName, _connectionFactory);
                try
                {
                    using (var command = DMLAuditHelper.CreateCommand(trigger.GetCreateScript(config.MaxRows, _taskInfo.UIOmit, config.UseTriggerOmit), connectionPool, cConfig, _cancellationToken))
                    {
                        command.CommandTimeout = cConfig.DmlManageCommandTimeout;
                        command.ExecuteNonQuery();
                    }
                }
                catch (SqlCommandException ex)
                {
                    _eventWriter.WriteTargetWarningEvent(_dataSaver.Server, trigger.Name, ex);
                }
            }
        }

        private static bool IsAudited(List<DMLRule> rules, string server, string db, string table)
        {
            return rules.Any(r => r.Type == DMLRuleType.Include && Matches(r, server, db, table))
                && !rules.Any(r => r.Type == DMLRuleType.Exclude && string.IsNullOrEmpty(r.ColumnName) && Matches(r, server, db, table));
        }

        private static bool Matches(DMLRule rule, string server, string db, string table)
        {
            return Same(rule.ServerName, server) && Same(rule.DatabaseName, db) && Same(rule.TableName, table);
        }

        private static bool Same(string ruleValue, string value)
        {
            return string.IsNullOrEmpty(ruleValue) || ruleValue == "any" || string.Equals(ruleValue, value, StringComparison.OrdinalIgnoreCase);
        }
    }
}
