using System.Collections.Generic;
using System.IO;

namespace EllaVan.SQLReportViewer
{
    /// <summary>
    /// Reads every report definition (.rdl) below the reports folder.
    /// </summary>
    internal static class ReportsReader
    {
        public static IEnumerable<Report> Read(string reportsPath)
        {
            foreach (string file in Directory.GetFiles(reportsPath, "*" + ReportFactory.REPORT_EXTENSION, SearchOption.AllDirectories))
            {
                yield return ReportFactory.Create(reportsPath, file);
            }
        }
    }
}
