/*
 * Holds the settings and content of an email report: the disposition, the report options, a body
 * built up in a StringBuilder and an attachment file name. It has no logic; callers set and read
 * the four properties.
 */
using System.Text;
using FSCRLib.Reporting;
using FSCRLib.TaskInfo;

namespace FSCRLib.Reporting
{
    /// <summary>
    /// EmailReport type for send email message
    /// </summary>
    public class EmailReport
    {
        private EmailReportDisposition reportDisposition;
        /// <summary>
        /// The body starts as an empty StringBuilder, so callers can append to it at once; the
        /// other fields keep their default values until they are set.
        /// </summary>
        private StringBuilder reportBody = new StringBuilder();
        private ReportOptions reportOptions;
        private string attachFileName;

        /// <summary>
        /// Report Disposition EmailReportDisposition
        /// </summary>
        public EmailReportDisposition ReportDisposition 
        {
            get
            {
                return reportDisposition;
            }
            set
            {
                reportDisposition = value;
            }
        }

        /// <summary>
        /// Report Options [FSCRLib.TaskInfo.ReportOptions]
        /// </summary>
        public ReportOptions ReportOptions 
        {
            get
            {
                return reportOptions;
            }
            set
            {
                reportOptions = value;
            } 
        }
        /// <summary>
        /// Body of Email message
        /// </summary>
        public StringBuilder ReportBody 
        {
            get
            {
                return reportBody;
            }
            set
            {
                reportBody = value;
            }
        }

        /// <summary>
        /// Name of the file to attach; it stays null until it is set.
        /// </summary>
        public string AttachFileName
        {
            get
            {
                return attachFileName;
            }
            set
            {
                attachFileName = value;
            }
        }
    }    // class EmailReport
}
