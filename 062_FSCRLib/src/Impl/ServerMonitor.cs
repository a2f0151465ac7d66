/*
 * Monitors ServerProcessor threads for the ThreadMonitor base class and reacts when a processor
 * runs over its time limit or ends. Overtime is read from each processor's TimeTracker. In both
 * cases the processor's DataSaver, if it has one, is added to the shared dataSavers collection and
 * its session is saved. An overtime processor also gets an error, or, without a DataSaver, a
 * connection-failure error through the error listener. It is then aborted, and a failure to abort
 * is only traced.
 */
using System;
using System.Collections.Generic;
using FSCRLib.ServerSessions;

namespace FSCRLib.Impl
{
    internal class ServerMonitor : ThreadMonitor<ServerProcessor>
    {
        /// <summary>
        /// Supplied by the caller and appended to by OnOvertime and OnEnd, so the caller sees every
        /// saver that reached either handler.
        /// </summary>
        private ICollection<DataSaver> dataSavers;
        private IErrorListener errorListener;

        public ServerMonitor(int quoantum, ICollection<DataSaver> dataSavers, IErrorListener errorListener)
            : base(quoantum)
        {
            this.dataSavers = dataSavers;
            this.errorListener = errorListener;
        }

        public ServerMonitor(ThreadManagement.ICancellationToken cancellationToken, int quoantum,
            ICollection<DataSaver> dataSavers, IErrorListener errorListener)
            : base(cancellationToken, quoantum)
        {
            this.dataSavers = dataSavers;
            this.errorListener = errorListener;
        }

        protected override bool CheckOvertime(ServerProcessor proc)
        {
            if (proc == null)
            {
                throw new ArgumentNullException("proc");
            }
            // Overtime depends only on the processor's TimeTracker; the monitor keeps no clock of
            // its own.
            return proc.TimeTracker.Overtime;
        }

        protected override void OnOvertime(ServerProcessor proc)
        {
            if(proc == null)
            {
                throw new ArgumentNullException("proc");
            }
            Tracer.TraceFormatInfo("Timeout for server {0}. Time limit {1}", new object[] { proc.ServerName, proc.TimeTracker.CurrentTimeLimit });
            if(proc.DataSaver != null)
            {
                //we could read the log to this moment
                proc.DataSaver.AddError(new Error(SeverityLevel.Error,
                        proc.ServerName, Properties.Resources.AuditDataProcessingIsTakingTooLong));
                // The saver is added to the collection before its session is saved, so it is
                // collected even if SaveSession throws.
                this.dataSavers.Add(proc.DataSaver);
                proc.DataSaver.SaveSession(true);
            }
            else
            {
                //we could not even connect
                Tracer.TraceFormatInfo(Properties.Resources.STR_ERR_UNABLE_CONN_SERVER, new object[] { proc.ServerName, new TimeoutException().Message });
                // The message uses the connection-failure resource, with a TimeoutException's
                // default message as the reason.
                errorListener.Add(new Error(SeverityLevel.Error, proc.ServerName, 
                    string.Format(Properties.Resources.STR_ERR_UNABLE_CONN_SERVER,
                    proc.ServerName, 
                    new TimeoutException().Message)));
            }
            // Abort runs inside HangingMethodWrapper, and any exception from Execute is caught and
            // traced, so OnOvertime does not throw after the error has been recorded.
            HangingMethodWrapper wrapper = new HangingMethodWrapper(() =>
                    {
                        proc.Abort();
                    }
                , 5u);
            try
            {
                wrapper.Execute();
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("Failed to shut down a thread after server {0} reached its time limit. {1}", new object[] { proc.ServerName, ex });
            }
        }

        /// <summary>
        /// Normal completion: only a processor with a DataSaver adds it and saves its session; one
        /// without a saver gets no error here.
        /// </summary>
        protected override void OnEnd(ServerProcessor entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            if (entity.DataSaver != null)
            {
                this.dataSavers.Add(entity.DataSaver);
                entity.DataSaver.SaveSession(true);
            }
            // Logs the wall-clock time when processing ended, not a measured duration.
            Tracer.TraceFormatInfo("Server {0} processing takes {1}", 
                new object[] { entity.ServerName, DateTime.Now.ToLongTimeString() });
        }
    }
}
