/*
 * Runs one snapshot collection pass over several servers at once. Execute starts a
 * SnapshotCollector for each DataSaver on the thread pool, each paired with its own
 * ManualResetEvent, then blocks until every event is signaled before cleaning up the savers. All
 * collectors share one PathsToTraceLogs instance, the event writer, the connection factory and the
 * cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Library;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.ServerSessions.Version2;
using Ellavan.SQLA.Library.SQLSnapshot;
using Ellavan.SQLA.Library.TxtConfig;
using CancellationToken = Ellavan.Spa.Common.CancellationToken;

public sealed class SnapshotCollectionJob
{
    private readonly TaskInfo taskInfo;
    private readonly EventWriter eventWriter;
    private readonly List<DataSaver> dataSavers;
    private readonly ConnectionFactory connectionFactory;
    private readonly CancellationToken cancellationToken;

    public SnapshotCollectionJob(TaskInfo taskInfo, List<DataSaver> dataSavers, EventWriter eventWriter, ConnectionFactory connectionFactory, CancellationToken cancellationToken)
    {
        this.taskInfo = taskInfo;
        this.eventWriter = eventWriter;
        this.dataSavers = dataSavers;
        this.connectionFactory = connectionFactory;
        this.cancellationToken = cancellationToken;
    }

    public void Execute()
    {
        Trace.TraceInformation(StringTable.jk(-128500002));
        try
        {
            PathsToTraceLogs traceLogPaths = new PathsToTraceLogs();
            // The token is checked here only once, before any collector is queued; after that it
            // is up to each collector that receives it.
            cancellationToken.ThrowIfCancellationRequested();
            Trace.TraceInformation(StringTable.jk(-128500039), Globals.RegistryConfiguration.LSSEnabled);

            Dictionary<ManualResetEvent, SnapshotCollector> collectors = new Dictionary<ManualResetEvent, SnapshotCollector>();
            foreach (DataSaver saver in dataSavers)
            {
                Trace.TraceInformation(StringTable.jk(-128499859) + saver.Server.Id + StringTable.jk(-128499890)
                    + DateTime.Now.ToLongTimeString() + StringTable.jk(-128499882));
                SnapshotCollector collector = new SnapshotCollector(saver, taskInfo, eventWriter, connectionFactory, cancellationToken);
                ManualResetEvent doneEvent = new ManualResetEvent(false);
                collectors.Add(doneEvent, collector);
                // collector and doneEvent are declared inside the loop body, so each queued lambda
                // captures its own pair, not the last iteration's.
                ThreadPool.QueueUserWorkItem(state => collector.Collect(traceLogPaths, doneEvent));
            }

            // Waiting on every key in turn means cleanup runs only after all collectors have
            // signaled their events.
            foreach (ManualResetEvent doneEvent in collectors.Keys)
            {
                doneEvent.WaitOne();
            }

            Trace.TraceInformation(StringTable.jk(-128499874) + DateTime.Now.ToLongTimeString());
            CleanupDataSavers();
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown without logging; like any other failure it skips cleanup
            // and the closing trace.
            throw;
        }
        catch (Exception ex)
        {
            Trace.TraceInformation(StringTable.jk(-128499912) + ex.ToString());
            throw;
        }
        Trace.TraceInformation(StringTable.jk(-128499715));
    }

    private void CleanupDataSavers()
    {
        // Each saver is handled on its own, and a failure is swallowed, so the remaining savers
        // still get their error file and temp-file cleanup.
        foreach (DataSaver saver in dataSavers)
        {
            try
            {
                // A saver with no error file gets an empty one: opening with append false creates
                // the file, and it is closed at once.
                if (!File.Exists(saver.ErrorFullName))
                {
                    StreamWriter writer = new StreamWriter(saver.ErrorFullName, false, Globals.DumpErrorFileEncoding);
                    writer.Close();
                }
                saver.RemoveTempFiles();
            }
            catch
            {
            }
        }
    }
}
