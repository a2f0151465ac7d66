/*
 * Builds report file paths, opens finished reports and picks a report extension per provider.
 * ReportFilePath puts each report in a subfolder named for the provider.
 * GetReportFileNameExtension gives .srf only to the event manager provider.
 * ReportViewApplicationRun sends .srf files to the ELM viewer and starts a process for any other
 * file.
 */
using System.IO;
using System.Diagnostics;
using Ellavan.PELVEVO;
using Ellavan.Common;

namespace sessioninterfaces
{
    public class Reporting
    {
        /// <summary>
        /// Same as the four-argument overload with createIfNotExists true, so the provider
        /// subfolder exists on return.
        /// </summary>
        public static string ReportFilePath(string _EllaVanChangeReporterReportFolderPath,
                                                             string providerDisplayName,
                                                             string reportFileName)
        {
            return ReportFilePath(_EllaVanChangeReporterReportFolderPath, providerDisplayName, reportFileName, true);
        }

        public static string ReportFilePath(string _EllaVanChangeReporterReportFolderPath,
                                                             string providerDisplayName,
                                                             string reportFileName,
                                                             bool createIfNotExists)
        {
            // Example: folder C:\Reports, provider Sales and file a.csv give
            // C:\Reports\Sales\a.csv; only folders are created, never the file itself.
            string reportFullPath = Path.Combine(_EllaVanChangeReporterReportFolderPath, providerDisplayName);
            if (createIfNotExists)
                if (!Directory.Exists(reportFullPath))
                    Directory.CreateDirectory(reportFullPath);
            reportFullPath = Path.Combine(reportFullPath, reportFileName);

            return reportFullPath;

        }

        public static void ReportViewApplicationRun(string ReportFileName)
        {
            // The comparison is case-sensitive, so a name ending in .SRF skips the viewer and goes
            // to the process branch.
            if (Path.GetExtension(ReportFileName) == ".srf")
            {
                ELM_Methods.RunELMReportFileViewer(ReportFileName);
                return;
            }
            var rvProcess = new Process { StartInfo = { FileName = ReportFileName } };
            rvProcess.Start();
        }

        public static string GetReportFileNameExtension(eSessionProvider prov_enum)
        {
            string reportExtension = null;

            if (prov_enum == eSessionProvider.espEventManager)
                reportExtension = ".srf";
            else
                reportExtension = ".csv";

            return reportExtension;
        }
    }
}
