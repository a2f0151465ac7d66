/*
 * Copies a rendered report file into a subscription's file server folder and writes it under the
 * audit archive account. UploadReport reads the local file first, then impersonates that account
 * only for the write step, and returns the path it actually wrote. The file name comes from the
 * helper and gets a numeric suffix when that name is already taken.
 */
using System.IO;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.CommonHelper;

namespace EllaVan.SQLReportViewer
{
    public class ReportToFileServerUploader : IReportToFileServerUploader
    {
        private AuditArchiveAccount _auditArchiveAccount;

        public ReportToFileServerUploader(AuditArchiveAccount auditArchiveAccount)
        {
            SetAuditArchiveAccount(auditArchiveAccount);
        }

        private AuditArchiveAccount AuditArchiveAccount
        {
            get { return _auditArchiveAccount; }
        }

        private void SetAuditArchiveAccount(AuditArchiveAccount value)
        {
            _auditArchiveAccount = value;
        }

        public string UploadReport(string reportFile, SubscriptionModel subscription, IReportUploadNameHelper uploadNameHelper)
        {
            // The source file is read before impersonation starts, so it is opened under the
            // process's own identity, not the archive account's.
            var reportData = ReadReportFile(reportFile);
            // Path.GetExtension keeps the leading dot, so the result can be appended directly to
            // the base name.
            var extension = Path.GetExtension(reportFile);
            // UseCustomAccount is passed through so the factory decides whether to switch
            // identity. The password is converted to a SecureString for the factory.
            var impersonator = new ELMLib.Impersonation.ImpersonatorFactory()
                                .CreateDataBaseImpersonator(
                                    AuditArchiveAccount.UseCustomAccount,
                                    AuditArchiveAccount.AccountName,
                                    ELMLib.SecureStringServices.StringToSecureString(AuditArchiveAccount.AccountPassword));
            impersonator.Impersonate();
            try
            {
                return UploadReport(reportData, extension, subscription, uploadNameHelper);
            }
            finally
            {
                // Undo runs in finally so the thread returns to its own identity even when the
                // write throws.
                impersonator.Undo();
            }
        }

        private static byte[] ReadReportFile(string reportFile)
        {
            var filePath = reportFile;
            var result = File.ReadAllBytes(filePath);
            return result;
        }

        /// <summary>
        /// Uploads the specified report file to file server for the specified subscription.
        /// </summary>
        /// <param name="reportData">The report data as byte array.</param>
        /// <param name="reportExtension">The report extension.</param>
        /// <param name="subscription">The MonitoringPlan object.</param>
        /// <param name="uploadNameHelper">Formatter of file name to upload the report.</param>
        /// <returns>Returns uploaded file path.</returns>
        private static string UploadReport(byte[] reportData, string reportExtension, SubscriptionModel subscription, IReportUploadNameHelper uploadNameHelper)
        {
            var fileServerPath = subscription.Delivery.FileServerPath;
            var reportName = uploadNameHelper.GetUploadFileName();
            var fileName = Path.Combine(fileServerPath, reportName + reportExtension);
            var fileExists = File.Exists(fileName);
            // Suffixes start at 1 and grow until a free name is found. For example, if Report.pdf
            // and Report - 1.pdf both exist, the file is written as Report - 2.pdf.
            var idx = 1;
            while (fileExists)
            {
                fileName = Path.Combine(fileServerPath, reportName + " - " + idx.ToString() + reportExtension);
                fileExists = File.Exists(fileName);
                idx++;
            }
            File.WriteAllBytes(fileName, reportData);
            return fileName;
        }
    }
}
