using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.EventsLibrary.Event.Processors;
using Ellavan.SQLA.EventsLibrary.TraceConfig;
using Ellavan.SQLA.Helper.CS.ChangeProcessing;
using Ellavan.SQLA.Helper.CS.ChangeProcessing.Common;
using Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.ServerSessions.Version2;

namespace Ellavan.SQLA.EventsLibrary.Trace
{
    public interface ITraceCollector : IEventCollector
    {
        void RegisterTrace(IServer server, IEventProcessor processor, ConnectionFactory connectionFactory);

        void ReadTraces();
    }

    /// <summary>
    /// Keeps a server-side SQL trace per event processor (in the folder tracelogpaths.txt names for
    /// the server) and reads the rows written since the last saved position: each row goes through
    /// its processor, each activity record it makes is raised as CompleteEvent, and the end of each
    /// source's reading is raised once for all in CompleteCollect.
    /// </summary>
    public sealed class TraceCollector : ITraceCollector
    {
        private const long MaxFileSizeMb = 100;

        private static readonly int[] Columns = { 3, 6, 7, 8, 10, 11, 14, 19, 23, 34, 35, 37 };

        private readonly EventWriter eventWriter;
        private readonly TaskInfo taskInfo;
        private readonly ITraceConfigRw config;
        private readonly Ellavan.Spa.Common.CancellationToken cancellationToken;
        private readonly List<Registration> registrations = new List<Registration>();

        public TraceCollector(EventWriter eventWriter, TaskInfo taskInfo, ITraceConfigRw config, Ellavan.Spa.Common.CancellationToken cancellationToken)
        {
            this.eventWriter = eventWriter;
            this.taskInfo = taskInfo;
            this.config = config;
            this.cancellationToken = cancellationToken;
        }

        /// <summary>
        /// The notifier the collector reads for: the task its event writer reports for.
        /// </summary>
        private string NotifierId => eventWriter?.TaskId ?? config.SessionName;

        public event EventHandler<ProcessEventArgs> CompleteEvent;

        public event EventHandler<CompleteCollectEventArgs> CompleteCollect;

        public void RegisterTrace(IServer server, IEventProcessor processor, ConnectionFactory connectionFactory)
        {
            var registration = new Registration(server, processor, connectionFactory);
            registrations.Add(registration);
            if (!processor.Enabled)
                return;
            var entry = config.GetEntry(registration.Source.GetSourceString());
            using (var connection = connectionFactory.CreateConnection(server))
            {
                if (entry != null && IsRunning(connection.SqlConnection, entry))
                    return;
                string folder = new PathsToTraceLogs().GetPathByServer(server.Name)
                    ?? throw new InvalidOperationException("No trace log folder is set for " + server.Name + " in " + PathsToTraceLogs.PathsToTraceLogsName);
                string file = Path.Combine(folder, taskInfo.ManagedObjectGuid + "_" + processor.Name + "_" + DateTime.UtcNow.Ticks);
                int traceId = CreateTrace(connection.SqlConnection, file, processor.EventClasses);
                config.SetEntry(new TraceSessionEntry
                {
                    Source = registration.Source.GetSourceString(),
                    TraceId = traceId,
                    Path = file + ".trc",
                    Position = 0
                });
            }
        }

        public void ReadTraces()
        {
            var results = new List<SourceCollectResult>();
            foreach (var registration in registrations)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (!registration.Processor.Enabled)
                    continue;
                var result = new SourceCollectResult { Server = registration.Server, SourceInfo = registration.Source };
                try
                {
                    result.PositionInfo = Read(registration);
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    result.Error = ex;
                }
                results.Add(result);
            }
            CompleteCollect?.Invoke(this, new CompleteCollectEventArgs { NotifierId = NotifierId, CollectResults = results });
        }

        private TracePosition Read(Registration registration)
        {
            var entry = config.GetEntry(registration.Source.GetSourceString())
                ?? throw new InvalidOperationException("No trace is registered for " + registration.Source.GetSourceString());
            long row = 0;
            using (var connection = registration.ConnectionFactory.CreateConnection(registration.Server))
            using (var command = new SqlCommand(
                "SELECT EventClass, StartTime, DatabaseID, DatabaseName, ParentName, ObjectName, LoginName, NTUserName, NTDomainName, " +
                "HostName, ApplicationName, Permissions, Success FROM fn_trace_gettable(@path, default)", connection.SqlConnection))
            {
                command.Parameters.Add("@path", SqlDbType.NVarChar, 260).Value = entry.Path;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        if (++row <= entry.Position)
                            continue;
                        registration.Processor.Process(ToEvent(reader, row));
                    }
                }
            }
            var position = new TracePosition(entry.Path, row);
            foreach (var record in registration.Processor.TakeRecords())
                CompleteEvent?.Invoke(this, new ProcessEventArgs
                {
                    HotifierId = NotifierId,
                    SourceInfo = registration.Source,
                    PositionInfo = position,
                    Change = record
                });
            return position;
        }

        private static SqlEvent ToEvent(IDataRecord reader, long row)
        {
            return new SqlEvent
            {
                RowNumber = row,
                EventClass = Convert.ToInt32(reader["EventClass"]),
                StartTime = reader["StartTime"] is DateTime time ? time : DateTime.Now,
                DatabaseId = reader["DatabaseID"] is DBNull ? 0 : Convert.ToInt32(reader["DatabaseID"]),
                DatabaseName = reader["DatabaseName"] as string,
                SchemaName = reader["ParentName"] as string,
                ObjectName = reader["ObjectName"] as string,
                LoginName = reader["LoginName"] as string,
                NTUserName = reader["NTUserName"] as string,
                NTDomainName = reader["NTDomainName"] as string,
                HostName = reader["HostName"] as string,
                ApplicationName = reader["ApplicationName"] as string,
                Permissions = reader["Permissions"] is DBNull ? 0 : Convert.ToInt64(reader["Permissions"]),
                Success = !(reader["Success"] is DBNull) && Convert.ToInt32(reader["Success"]) != 0
            };
        }

        private static bool IsRunning(SqlConnection connection, TraceSessionEntry entry)
        {
            using (var command = new SqlCommand("SELECT status FROM sys.traces WHERE id = @id AND path = @path", connection))
            {
                command.Parameters.Add("@id", SqlDbType.Int).Value = entry.TraceId;
                command.Parameters.Add("@path", SqlDbType.NVarChar, 260).Value = entry.Path;
                return Equals(command.ExecuteScalar(), 1);
            }
        }

        private static int CreateTrace(SqlConnection connection, string file, IEnumerable<int> eventClasses)
        {
            int traceId;
            using (var create = new SqlCommand("sp_trace_create", connection) { CommandType = CommandType.StoredProcedure })
            {
                var id = create.Parameters.Add("@traceid", SqlDbType.Int);
                id.Direction = ParameterDirection.Output;
                create.Parameters.Add("@options", SqlDbType.Int).Value = 2;
                create.Parameters.Add("@tracefile", SqlDbType.NVarChar, 245).Value = file;
                create.Parameters.Add("@maxfilesize", SqlDbType.BigInt).Value = MaxFileSizeMb;
                create.ExecuteNonQuery();
                traceId = (int)id.Value;
            }
            foreach (int eventClass in eventClasses)
            {
                foreach (int column in Columns)
                {
                    using (var setEvent = new SqlCommand("sp_trace_setevent", connection) { CommandType = CommandType.StoredProcedure })
                    {
                        setEvent.Parameters.Add("@traceid", SqlDbType.Int).Value = traceId;
                        setEvent.Parameters.Add("@eventid", SqlDbType.Int).Value = eventClass;
                        setEvent.Parameters.Add("@columnid", SqlDbType.Int).Value = column;
                        setEvent.Parameters.Add("@on", SqlDbType.Bit).Value = true;
                        setEvent.ExecuteNonQuery();
                    }
                }
            }
            TraceReaderHelper.SetStatus(connection, traceId, 1);
            return traceId;
        }

        private sealed class Registration
        {
            public Registration(IServer server, IEventProcessor processor, ConnectionFactory connectionFactory)
            {
                Server = server;
                Processor = processor;
                ConnectionFactory = connectionFactory;
                Source = new TraceSource(server.Name, processor.Name);
            }

            public IServer Server { get; }

            public IEventProcessor Processor { get; }

            public ConnectionFactory ConnectionFactory { get; }

            public TraceSource Source { get; }
        }
    }

    public static class TraceReaderHelper
    {
        /// <summary>
        /// Stops and deletes the task's traces (those whose file names start with its managed object
        /// id in the server's trace log folder) on each server.
        /// </summary>
        public static void DeteleTraces(IEnumerable<IServer> servers, TaskInfo taskInfo, ConnectionFactory connectionFactory)
        {
            var paths = new PathsToTraceLogs();
            foreach (var server in servers)
            {
                string folder = paths.GetPathByServer(server.Name);
                if (folder == null)
                    continue;
                var ids = new List<int>();
                using (var connection = connectionFactory.CreateConnection(server))
                {
                    using (var command = new SqlCommand("SELECT id FROM sys.traces WHERE path LIKE @prefix", connection.SqlConnection))
                    {
                        command.Parameters.Add("@prefix", SqlDbType.NVarChar, 260).Value = Path.Combine(folder, taskInfo.ManagedObjectGuid) + "%";
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                                ids.Add(reader.GetInt32(0));
                        }
                    }
                    foreach (int id in ids)
                    {
                        SetStatus(connection.SqlConnection, id, 0);
                        SetStatus(connection.SqlConnection, id, 2);
                    }
                }
            }
        }

        internal static void SetStatus(SqlConnection connection, int traceId, int status)
        {
            using (var command = new SqlCommand("sp_trace_setstatus", connection) { CommandType = CommandType.StoredProcedure })
            {
                command.Parameters.Add("@traceid", SqlDbType.Int).Value = traceId;
                command.Parameters.Add("@status", SqlDbType.Int).Value = status;
                command.ExecuteNonQuery();
            }
        }
    }
}
