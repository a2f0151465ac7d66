/*
 * Sends audit report emails to administrators, optionally zipping the CSV attachment first. Notify
 * walks the email reports and picks, for each one, whether to send a plain body or a body with an
 * attachment. It then calls one of two SendMail overloads, which build a Mailer from the stored
 * task info. Zip and send failures become warnings in the error listener instead of propagating,
 * so one failed report does not stop the rest. Only the Mailer constructor and AddAttachment run
 * outside those catch blocks.
 */
using System.Resources;
using FSCRLib.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using Lib;
using System.Net.Configuration;
using System.Net.Mail;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.RRF;
using GenToolsLib.Validation;
using FSCRLib.ServerSessions;

namespace FSCRLib.Impl
{
    class CNotifier
    {
        /// <summary>
        /// Task settings handed to every Mailer; the constructor also reads the CSV zipping flag
        /// from it.
        /// </summary>
        FSCRLib.TaskInfo.Version2.CTaskInfo taskInfo;
        EditionType editionType;
        // Flag to determine if csv files should be zipped
        private bool m_archiveCsvFile = true;

        #region Construction

        /// <summary>
        /// The archive flag is fixed here from taskInfo.IsArchiveCsvFile and overrides the field's
        /// default of true.
        /// </summary>
        public CNotifier(FSCRLib.TaskInfo.Version2.CTaskInfo taskInfo, EditionType editionType)
        {
            this.taskInfo = taskInfo;
            this.editionType = editionType;
            this.m_archiveCsvFile = taskInfo.IsArchiveCsvFile;
        }

        #endregion

        #region Public Methods
        
        /// <summary>
        /// Routine to send emails with attachments
        /// </summary>
        /// <param name="listDataSavers">List of DataSavers</param>
        /// <param name="emailReport">Reports to be sent</param>
        /// <param name="errListener">Errors</param>
        public void Notify(
            List<DataSaver> listDataSavers,
            ICollection<FSCRLib.Reporting.EmailReport> emailReport,
            IErrorListener errListener)
        {
            // We check here the following conditions:
            // 1. Report does contain changes
            // 2. Report does contain accesses
            foreach (FSCRLib.Reporting.EmailReport eml in emailReport)
            {
                // The access and change checks are independent ifs, not else-if. A report whose
                // options include both an access bit and a change bit sends two separate mails.
                // For example, if the options hold only Changes, the masked value here is 0, this
                // block is skipped, and only the changes block below sends.
                if ((eml.ReportOptions & (FSCRLib.TaskInfo.ReportOptions.Access | FSCRLib.TaskInfo.ReportOptions.FailedAccess)) > 0)
                {
                    // A disposition other than Body or CsvAttachment matches neither branch, so no
                    // access mail is sent for it.
                    if (eml.ReportDisposition == FSCRLib.TaskInfo.EmailReportDisposition.Body)
                    {
                        SendMail(listDataSavers,
                            eml.ReportBody.ToString(),
                            FSCRLib.TaskInfo.ReportOptions.Access | FSCRLib.TaskInfo.ReportOptions.FailedAccess,
                            errListener);
                    }
                    else if (eml.ReportDisposition == FSCRLib.TaskInfo.EmailReportDisposition.CsvAttachment)
                    {
                        // If the CSV file is missing, the report still goes out, but without an
                        // attachment.
                        if (File.Exists(eml.AttachFileName))
                        {
                            String fileName0 = eml.AttachFileName;
                            // With archiving off, the raw CSV path is attached unchanged.
                            if (m_archiveCsvFile)
                            {
                                // Change Summary/File Server Audit needs zip file, STR SQL Server needs simple csv file
                                try
                                {
                                    // The zip is written into the same directory as the CSV, under
                                    // a fixed name from TechnicalResources.
                                    String zipFile = Funcs.Combine(
                                        Directory.GetParent(eml.AttachFileName).FullName,
                                        TechnicalResources.FileServerAccessesZip);
                                    // ZipFile throws exception if it can't archive
                                    Zipper.ZipFile(fileName0, zipFile, TechnicalResources.FileServerAccessesCsv);
                                    // fileName0 is switched to the zip only after Zipper.ZipFile
                                    // returns. If zipping throws, the original CSV stays as the
                                    // attachment.
                                    fileName0 = zipFile;
                                }
                                catch (Exception ex)
                                {
                                    // A zip failure is traced and reported as a Warning, and
                                    // execution goes on to send the mail with the unzipped CSV.
                                    String sPattern = Resources.STR_ERR_ZIP_ARCHIVE;
                                    Tracer.TraceFormatInfo(sPattern, ex);
                                    errListener.Add(new Error(SeverityLevel.Warning, Funcs.MachineName,
                                        Funcs.CurrentCultureFormatter(sPattern, ex.Message)));
                                }
                            }

                            // The repOpt passed on is the fixed access mask, not the report's own
                            // options.
                            SendMail(listDataSavers,
                                eml.ReportBody.ToString(),
                                FSCRLib.TaskInfo.ReportOptions.Access | FSCRLib.TaskInfo.ReportOptions.FailedAccess,
                                fileName0,
                                errListener);
                        }
                        else
                        {
                            // Sent without an attachment, the same as the Body case.
                            SendMail(listDataSavers,
                                eml.ReportBody.ToString(),
                                FSCRLib.TaskInfo.ReportOptions.Access | FSCRLib.TaskInfo.ReportOptions.FailedAccess,
                                errListener);
                        }
                    }
                }

                // This mirrors the access block but uses the change bits and the changes zip and
                // CSV names. The attach, zip and fallback rules are the same.
                if ((eml.ReportOptions & (FSCRLib.TaskInfo.ReportOptions.Changes | FSCRLib.TaskInfo.ReportOptions.FailedChanges)) > 0)
                {
                    if (eml.ReportDisposition == FSCRLib.TaskInfo.EmailReportDisposition.Body)
                    {
                        SendMail(listDataSavers,
                            eml.ReportBody.ToString(),
                            FSCRLib.TaskInfo.ReportOptions.Changes |FSCRLib.TaskInfo.ReportOptions.FailedChanges,
                            errListener);
                    }
                    else if (eml.ReportDisposition == FSCRLib.TaskInfo.EmailReportDisposition.CsvAttachment)
                    {
                        // A missing file again falls back to a body-only mail.
                        if (File.Exists(eml.AttachFileName))
                        {
                            String fileName0 = eml.AttachFileName;
                            if (m_archiveCsvFile)
                            {
                                // Change Summary/File Server Audit needs zip file, STR SQL Server needs simple csv file
                                try
                                {
                                    String zipFile = Funcs.Combine(
                                        Directory.GetParent(eml.AttachFileName).FullName,
                                        TechnicalResources.FileServerChangesZip);
                                    // ZipFile throws exception if it can't archive
                                    Zipper.ZipFile(fileName0, zipFile, TechnicalResources.FileServerChangesCsv);
                                    // Only a successful zip replaces the CSV path.
                                    fileName0 = zipFile;
                                }
                                catch (Exception ex)
                                {
                                    String sPattern = Resources.STR_ERR_ZIP_ARCHIVE;
                                    Tracer.TraceFormatInfo(sPattern, ex);
                                    errListener.Add(new Error(SeverityLevel.Warning, Funcs.MachineName,
                                        Funcs.CurrentCultureFormatter(sPattern, ex.Message)));
                                }
                            }

                            SendMail(listDataSavers,
                                eml.ReportBody.ToString(),
                                FSCRLib.TaskInfo.ReportOptions.Changes | FSCRLib.TaskInfo.ReportOptions.FailedChanges,
                                fileName0,
                                errListener);
                        }
                        else
                        {
                            SendMail(listDataSavers,
                                eml.ReportBody.ToString(),
                                FSCRLib.TaskInfo.ReportOptions.Changes | FSCRLib.TaskInfo.ReportOptions.FailedChanges,
                                errListener);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Routine to send emails with attachments
        /// </summary>
        /// <param name="listDataSavers">List of DataSavers to be scanned for errors</param>
        /// <param name="msg">Email body</param>
        /// <param name="repOpt">Report option</param>
        private void SendMail(List<DataSaver> listDataSavers, string msg,
            FSCRLib.TaskInfo.ReportOptions repOpt, IErrorListener listErrors)
        {
            // The Mailer takes the edition from Globals.Edition. It is built outside the try, so
            // an exception from its constructor reaches the caller of Notify.
            Mailer mailer = new Mailer(taskInfo, Globals.Edition, msg);
            // Only the send itself is guarded. A failure becomes a Warning tagged with the machine
            // name, and Notify moves on to the next report.
            try
            {
                mailer.SendMailToAdmins(repOpt, listErrors);
            }
            catch (Exception ex)
            {
                // The message is STR_ERR_SEND_EMAIL formatted with the exception text. The
                // attachment overload records the bare exception message instead.
                listErrors.Add(
                    new Error(ServerSessions.SeverityLevel.Warning,
                        Environment.MachineName, String.Format(Resources.STR_ERR_SEND_EMAIL, ex.Message)
                    )
                );
                Tracer.TraceFormatInfo(Resources.STR_ERR_SEND_EMAIL, ex);
            }
        }

        /// <summary>
        /// Routine to send emails with attachments
        /// </summary>
        /// <param name="listDataSavers">List of DataSavers to be scanned for errors</param>
        /// <param name="msg">Email body</param>
        /// <param name="repOpt">Report option</param>
        /// <param name="attachFileName">File to attach</param>
        /// <param name="listErrors">Error list</param>
        private void SendMail(List<DataSaver> listDataSavers, string msg,
            FSCRLib.TaskInfo.ReportOptions repOpt, string attachFileName, IErrorListener listErrors)
        {
            // This overload differs from the one above only by attaching a file and by how it
            // words the error.
            Mailer mailer = new Mailer(taskInfo, Globals.Edition, msg);
            // AddAttachment runs before the try, so a failure while attaching propagates instead
            // of being recorded as a warning.
            mailer.AddAttachment(attachFileName);
            try
            {
                mailer.SendMailToAdmins(repOpt, listErrors);
            }
            catch (Exception ex)
            {
                listErrors.Add(new Error(ServerSessions.SeverityLevel.Warning,
                    Environment.MachineName, ex.Message));
                Tracer.TraceFormatInfo("CNotifier.SendMail() failed: {0}", ex);
            }
        }


        /// <summary>
        /// Concatenates the error text of each DataSaver into errFile and returns the sum of the
        /// written string lengths.
        /// </summary>
        private long WriteErrorFile(String errFile, List<DataSaver> listDataSavers)
        {
            // The file is created or overwritten using the StreamWriter default encoding.
            StreamWriter wr = new StreamWriter(errFile);
            long totalBytes = 0;
            foreach (DataSaver ds in listDataSavers)
            {
                String txt = ds.GetErrorText();
                // Text that is null, empty or made only of characters that TrimEmptyChars removes
                // is skipped, and adds nothing to the total.
                if (!String.IsNullOrEmpty(Funcs.TrimEmptyChars(txt)))
                {
                    wr.Write(txt);
                    wr.Flush();
                    // The count is in characters, not encoded bytes. For example, two savers with
                    // 10- and 5-character texts give 15, whatever the file's size on disk.
                    totalBytes += txt.Length;
                }
            }
            wr.Flush();
            wr.Close();
            return totalBytes;
        }

        #endregion
    }
}
