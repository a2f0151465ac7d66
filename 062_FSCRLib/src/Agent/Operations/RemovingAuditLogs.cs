/*
 * Long operation that deletes archived audit files in a date range on a background thread. The
 * parameter list gives the start at index 0 and the end at index 1, and the files are found by
 * searching the zipped audit data folder for that range. A file that cannot be deleted is only
 * traced, so the operation still reports Success. The ServerSession result value is never assigned
 * and keeps its default.
 */
using System;
using System.Collections.Generic;



namespace FSCRLib.Agent.Operations
{
    internal class RemovingAuditLogs : SimpleLongOperation<List<DateTime>, ServerSessions.Version1.ServerSession>
    {

        public override ReturnedValueType ReturnedValueType
        {
            get
            {
                return ReturnedValueType.XmlSerializable;
            }
        }

        protected override OperationThreadBase<ServerSessions.Version1.ServerSession> GetImpl()
        {
            return new OperationThread(this);
       }

        sealed class OperationThread : OperationThread<RemovingAuditLogs>
        {
            public OperationThread(RemovingAuditLogs operation)
                : base(operation)
            {
            }

            protected override void ThreadRun()
            {
                DateTime start;
                DateTime end;
                try
                {
                    // A list with fewer than two entries, or no list, throws here and ends as
                    // Failure; entries past index 1 are ignored.
                    start = operation.Param[0];
                    end = operation.Param[1];
                }
                catch (Exception ex)
                {
                    this.OperationResult.ResultStatus = ResultType.Failure;
                    this.OperationResult.ResultException = new AgentOperationException(ex);
                    return;
                }
                // The found paths are copied into a list before any deletion starts.
                List<string> list = new List<string>(Impl.FSAuditDriverHelper.SearchAuditDataByDate(AgentConfigurator.ZipAuditDataPath, start, end));
                try
                {
                    foreach (string s in list)
                    {
                        try
                        {
                            System.IO.File.Delete(s);
                        }
                        catch (Exception ex)
                        {
                            /*Error in removing Audit logs*/
                            Tracer.TraceFormatInfo(Properties.Resources.AuditLogDeleteError, s, ex);
                            // A file that cannot be deleted is logged and skipped; the rest of the
                            // list is still processed.
                            continue;
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.OperationResult.ResultStatus = ResultType.Failure;
                    this.OperationResult.ResultException = new AgentOperationException(ex);
                    return;

                }
                this.OperationResult.ResultStatus = ResultType.Success;
            }
        }
    }
}
