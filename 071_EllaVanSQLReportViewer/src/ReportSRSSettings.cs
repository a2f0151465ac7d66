using System;
using System.Security.AccessControl;

namespace EllaVan.SQLReportViewer
{
    public class ReportSRSSettings
    {
        private string _reportsFolderPath;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="reportsFolderPath">Path to the folder which contains all SRS reports</param>
        public ReportSRSSettings(string reportsFolderPath)
        {
            _reportsFolderPath = reportsFolderPath;
        }

        /// <summary>
        /// Returns path to the folder of the report file
        /// </summary>
        /// <param name="report"></param>
        /// <returns></returns>
        public string ReportPath(Report report)
        {
            // Cuts SourcePath at the first occurrence of name plus extension, for example
            // C:\R\Audit\Top.rdl becomes C:\R\Audit\. Throws when that text is not present.
            return
                report
                .SourcePath
                .Remove(
                    report.SourcePath.IndexOf(report.Name + report.Extension));
        }

        /// <summary>
        /// Returns path to the report folder within the reports folder
        /// </summary> 
        /// <param name="report"></param>
        /// <returns></returns>
        public string ReportRdlPath(Report report)
        {
            // Assumes _reportsFolderPath ends with a backslash.
            return _reportsFolderPath + ReportFolder(report) + @"\";
        }

        /// <summary>
        /// Returns full path to report
        /// </summary>
        /// <example>C|Foolder1/Folder2/Folder3</example>
        /// <param name="report"></param>
        /// <returns></returns>
        public string ReportFullPath(Report report)
        {
            return report.SourcePath;
        }

        /// <summary>
        /// Returns path to report in SRS (relative)
        /// </summary>
        /// <example>/NWCReport/TOP_200_RECENT_EVENTS_INTERACTIVE_FULL</example>
        /// <param name="report"></param>
        /// <returns></returns>
        public string ReportSRSPath(Report report)
        {
            var path = ReportPath(report);
            // Only an exact, case-sensitive substring of SourcePath counts as the root. If it is
            // absent, IndexOf returns -1 and the cut position is off by one.
            path = path.Substring(report.SourcePath.IndexOf(_reportsFolderPath) + _reportsFolderPath.Length);
            // With root C:\R\ and SourcePath C:\R\Audit\Top.rdl, this gives /Audit/Top.
            path = @"/" + path.Replace('\\', '/') + report.Name;
            return path;
        }

        /// <summary>
        /// Returns name of the top report folder within the reports folder
        /// </summary>
        /// <param name="report"></param>
        /// <returns></returns>
        public string ReportFolder(Report report)
        {
            var path = report.SourcePath
                            .Substring(report.SourcePath.IndexOf(_reportsFolderPath) + _reportsFolderPath.Length);
            // Keeps only the first segment below the root; throws when the report sits directly in
            // the root and there is no backslash.
            return path.Remove(path.IndexOf(@"\"));
        }

        /// <summary>
        /// Returns name of data source
        /// </summary>
        public string DataSourceName
        {
            get { return "NewData"; }
        }

        /// <summary>
        /// Returns path to data source in reportsfolder/folder/newsdatasource
        /// </summary>
        /// <param name="report"></param>
        /// <returns></returns>
        public string DataSource(Report report)
        {
            // Must stay in step with DataSourceName.
            string path = @"/" + ReportFolder(report) + @"/NewData";
            return path;
        }

        /// <summary>
        /// Gets parent folder name from  full path folder name
        /// /another/subreports returns /another
        /// /other/ returns /other
        /// /another/subreports/newsubreports returns /another/subreports
        /// </summary>
        /// <param name="url">
        /// relative folder name
        /// </param>
        /// <returns>
        /// relative parent name
        /// </returns>
        public static string GetParent(string url)
        {
            string parentFolder = String.Empty;
            if (!String.IsNullOrEmpty(url))
            {
                int index = url.LastIndexOf(@"/");
                // A url without a slash gives "/"; "/a" gives an empty string, not "/"; null or
                // empty input also gives an empty string.
                parentFolder = (index == -1) ? @"/" : url.Substring(0, index);
            }
            return parentFolder;
        }

        public string ReportsFolderPath
        {
            get { return _reportsFolderPath; }
        }
    }
}
