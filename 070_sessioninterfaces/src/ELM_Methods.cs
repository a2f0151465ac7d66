using System.Diagnostics;

namespace sessioninterfaces
{
    /// <summary>
    /// Helpers of the event log manager provider (ELM).
    /// </summary>
    public static class ELM_Methods
    {
        /// <summary>
        /// Where a report made without showing the viewer is written.
        /// </summary>
        public class QuietReporingFile
        {
            public string ReportPath { get; set; }

            /// <summary>
            /// The event log the report is made of.
            /// </summary>
            public string eventlog { get; set; }
        }

        /// <summary>
        /// Opens an ELM report file (.srf). The ELM viewer program is not among the shipped
        /// parts, so the file is opened by its file association.
        /// </summary>
        public static void RunELMReportFileViewer(string reportFileName)
        {
            Process.Start(new ProcessStartInfo(reportFileName) { UseShellExecute = true });
        }
    }
}
