using System.IO;

namespace EllaVan.SQLReportViewer
{
    internal static class SRSReporting
    {
        /// <summary>
        /// The folder below the reports folder that a report server path names: "/Folder/Report"
        /// gives baseDirectory\Folder. The root folder prefix of the server paths is dropped.
        /// </summary>
        public static string SRSToDrivePath(string baseDirectory, string srsPath)
        {
            string relative = srsPath.TrimStart('/');
            if (relative.StartsWith(ReportFactory.SrsRelativePathPrefix + "/"))
            {
                relative = relative.Substring(ReportFactory.SrsRelativePathPrefix.Length + 1);
            }
            int index = relative.LastIndexOf('/');
            string folder = index == -1 ? string.Empty : relative.Substring(0, index);
            return Path.Combine(baseDirectory, folder.Replace('/', Path.DirectorySeparatorChar));
        }
    }
}
