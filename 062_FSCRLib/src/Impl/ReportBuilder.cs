/*
 * Builds the emailed audit report from per-server saved sessions, and converts older change and
 * access records into FsEvent objects. BuildReport2 opens one event reader for each DataSaver
 * session and merges the readers by event time. It then sorts the result externally in a new
 * temporary folder and renders an HTML body from the sorted stream. When the task asks for a CSV
 * attachment, it also writes a CSV file from that same reader. A session that fails to open
 * becomes an error on its DataSaver and is left out of the merge. The two static ConvertToV2
 * overloads copy fields, who/when data and property details from the older record types.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text;
using FSCRLib.Reporting;
using FSCRLib.ServerAnalysis;
using FSCRLib.ServerSessions;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Readers;
using FSCRLib.DatabaseManagement;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.TaskInfo;
using FSCRLib.TaskInfo.Version2;

namespace FSCRLib.Impl
{
    internal class ReportBuilder
    {
        private CTaskInfo taskInfo;
        private EditionType editionType;
        /// <summary>
        /// Parent folder for the randomly named sort directory that each BuildReport2 call creates;
        /// the constructor stores it without checking or creating it.
        /// </summary>
        private string TempDir;

        public ReportBuilder(CTaskInfo taskInfo, string existedFolder, EditionType editionType)
        {
            this.taskInfo = taskInfo;
            TempDir = existedFolder;
            this.editionType = editionType;
        }


        #region New Reports

        /// <summary>
        /// Returns a list holding exactly one report, even when some sessions could not be opened.
        /// dataSavers is enumerated twice, once to open readers and once by
        /// DataProcessor.ComputeStatus, so it must yield the same items both times.
        /// </summary>
        public ICollection<EmailReport> BuildReport2(IEnumerable<DataSaver> dataSavers, ReadOnlyCollection<Error> errors, bool activityReport, bool fileListReport)
        {
            bool auditAutoConfigFound = false;

            List<EmailReport> emailReports = new List<EmailReport>();
            List<IInputProvider<FsEvent>> readers = new List<IInputProvider<FsEvent>>();

            ServerSessionHelper serverSessionHelper = new ServerSessionHelper(true, new ErrorTracer());

            foreach (DataSaver dataSaver in dataSavers)
            {
                // OR-accumulated, so a single DataSaver with auto-configuration running is enough
                // to pass true to the HTML builder.
                auditAutoConfigFound |= dataSaver.AuditAutoConfigRunning;
                string serverName = dataSaver.ServerName;
                // The session folder is resolved from the task's local save path, profile id,
                // server name and edition, so the same server can map to different folders under
                // different profiles or editions.
                string sessionDir = serverSessionHelper.GetServerSessionDir(taskInfo.LocalSavePath, taskInfo.ProfileIdString, serverName, editionType);

                ServerSessions.Version2.ServerSession session = dataSaver.Session;
                Tracer.TraceFormatInfo("Adding session {0}", new object[] { Funcs.Combine(sessionDir, new string[] { session.FileName }) });
                try
                {
                    // Each session reader is wrapped as a conveyer because ConveyerMerger takes
                    // conveyer inputs, not plain enumerables.
                    readers.Add(new ReaderToConveyer<FsEvent>(this.SessionToReader(session, sessionDir)));
                }
                catch (Exception ex)
                {
                    // A broken session only adds a ReportError to its own DataSaver, and the loop
                    // goes on with the remaining servers.
                    Tracer.TraceFormatInfo("Error processing session for server {0}. {1}", new object[] { dataSaver.ServerName, ex });
                    dataSaver.AddError(new ReportError(SeverityLevel.Error, dataSaver.ServerName, ex.Message));
                }
            }

            EmailReport emailReport = new EmailReport();
            // The option set is fixed: successful and failed changes plus successful and failed
            // access are always requested.
            emailReport.ReportOptions = ReportOptions.Changes |
                                            ReportOptions.FailedChanges |
                                            ReportOptions.Access |
                                            ReportOptions.FailedAccess;
            ExternalSorter<FsEvent>.ISortedInput inputProvider = null;
            try
            {
                // A random subfolder keeps this run's sort files and CSV apart from other runs
                // that use the same TempDir.
                string externalSortDir = Funcs.Combine(this.TempDir, new string[] { Path.GetRandomFileName() });
                Funcs.CreateDirectory(externalSortDir);

                HtmlReport3 htmlReport = new HtmlReport3(externalSortDir);
                SeverityLevel status = DataProcessor.ComputeStatus(dataSavers, errors);
                // Events are ordered by time in two stages: the merger interleaves the per-session
                // streams, and the external sorter, working in externalSortDir, produces the
                // time-ordered input that both report builders read.
                ExternalSorter<FsEvent> externalSorter = new ExternalSorter<FsEvent>(3000, new EventAnalysis.IComparerImplementation.FsEventByTimeComparer());

                inputProvider = externalSorter.GetSortedInput(externalSortDir, new ConveyerMerger<FsEvent>(readers,
                        new EventAnalysis.IComparerImplementation.FsEventByTimeComparer()));
                var reader = new ConveyerToReader<FsEvent>(inputProvider);
                emailReport.ReportDisposition = this.taskInfo.ReportDisposition;
                emailReport.ReportBody = new StringBuilder(htmlReport.Build(reader, status, this.taskInfo.ReportDisposition, activityReport, auditAutoConfigFound, fileListReport));

                if (this.taskInfo.ReportDisposition == EmailReportDisposition.CsvAttachment)
                {
                    emailReport.ReportDisposition = EmailReportDisposition.CsvAttachment;
                    FileStream fileStream = null;
                    CsvBuilder csvBuilder = null;
                    string resultedfileName = null;
                    // In this finally block, disposing the CsvBuilder is the only cleanup once the
                    // builder exists; the stream is disposed directly only when the builder was
                    // never created.
                    try
                    {
                        resultedfileName = Funcs.Combine(externalSortDir, new string[] { Properties.TechnicalResources.FileServerChangesCsv });
                        // FileMode.CreateNew throws if the file already exists, which the freshly
                        // created random folder normally rules out.
                        fileStream = new FileStream(resultedfileName, FileMode.CreateNew);
                        csvBuilder = new CsvBuilder(fileStream, CultureInfo.CurrentCulture);
                        CsvReport3 csvReport = new CsvReport3();
                        csvReport.Build(csvBuilder, reader);
                    }
                    finally
                    {
                        if (csvBuilder != null)
                        {
                            csvBuilder.Dispose();
                        }
                        else if (fileStream != null)
                        {
                            fileStream.Dispose();
                        }
                    }
                    // The attachment is set only for more than one written line; a file with 0 or
                    // 1 lines is built but not attached.
                    if (csvBuilder.LineCount > 1)
                    {
                        emailReport.AttachFileName = resultedfileName;
                    }
                }
                emailReports.Add(emailReport);
            }
            finally
            {
                // The sorted input is disposed on success and on any exception once it has been
                // obtained; if failure happens earlier it is still null and is skipped.
                if (inputProvider != null)
                {
                    inputProvider.Dispose();
                }
            }
            return emailReports;
        }

        /// <summary>
        /// Reads FsEvents lazily from the session's changes file inside sessionDir; opening errors
        /// surface to the caller, which BuildReport2 catches.
        /// </summary>
        public IEnumerable<FsEvent> SessionToReader(ServerSessions.Version2.ServerSession session, string sessionDir)
        {
            return new ChangesFileReader(session.Changes, sessionDir);
        }

        #endregion


        #region Migrate

        /// <summary>
        /// Converts a change record: the change type is copied, and a failure event turns it into
        /// its failed variant through FsEvent.ConvertToFailed. hWhoChanged is read as user name to
        /// DateTime, and each WhoData gets null as its third argument.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "False alarm.")]
        public static FsEvent ConvertToV2(FSChangeElem record)
        {
            if (record == null)
            {
                throw new ArgumentNullException("record");
            }

            FsEvent changeElem = new FsEvent();
            changeElem.ChangeType = record.ctChangeType;
            if (record.ctEventType == EventType.etFailure)
            {
                changeElem.ChangeType = FsEvent.ConvertToFailed(changeElem.ChangeType);
            }

            changeElem.ObjectPath = record.strObjectPath;
            changeElem.ObjectPathLocal = record.strObjectPath_Local;
            changeElem.ObjectType = record.strObjectType;

            foreach (System.Collections.DictionaryEntry item in record.hWhoChanged)
            {
                changeElem.WhoData.Add(new WhoData(item.Key.ToString(), (DateTime)item.Value, null));
            }

            #region Details

            // Each detail is copied field by field into a new FsDetail, keeping the record's
            // order.
            foreach (FSChangeDetails detail in record.arrDetails)
            {
                FsDetail fsDetail = new FsDetail();
                fsDetail.PropName = detail.strPropName;
                fsDetail.NewVal = detail.strNewVal;
                fsDetail.OldVal = detail.strOldVal;
                fsDetail.IsMulti = detail.bMulti;
                changeElem.Details.Add(fsDetail);
            }
            #endregion
            return changeElem;
        }


        /// <summary>
        /// Converts an access record: the type is always Read, or failed Read for failure events.
        /// Unlike the change record, hWhenChanged is keyed by DateTime with the user as its value,
        /// so key and value swap roles in the WhoData constructor.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "False alarm.")]
        public static FsEvent ConvertToV2(FSAccessElem record)
        {
            if (record == null)
            {
                throw new ArgumentNullException("record");
            }

            FsEvent readElem = new FsEvent();
            readElem.ChangeType = ChangeType.Read;
            if (record.etEventType == EventType.etFailure)
            {
                readElem.ChangeType = FsEvent.ConvertToFailed(readElem.ChangeType);
            }

            readElem.ObjectPath = record.strObjectPath;
            readElem.ObjectPathLocal = record.strObjectPath_Local;
            readElem.ObjectType = record.strObjectType;

            //Convert
            foreach (System.Collections.DictionaryEntry item in record.hWhenChanged)
            {
                readElem.WhoData.Add(new WhoData(item.Value.ToString(), (DateTime)item.Key, null));
            }

            #region Details
            foreach (FSChangeDetails detail in record.arrDetails)
            {
                FsDetail fsDetail = new FsDetail();
                fsDetail.PropName = detail.strPropName;
                fsDetail.NewVal = detail.strNewVal;
                fsDetail.OldVal = detail.strOldVal;
                fsDetail.IsMulti = detail.bMulti;
                readElem.Details.Add(fsDetail);
            }
            #endregion

            return readElem;
        }
        #endregion

    }
}
