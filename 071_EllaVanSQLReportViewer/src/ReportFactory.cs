/*
 * Builds Report objects from report definition files on disk. The public Create turns the absolute
 * file path into a slash-separated path relative to baseDirectory, without its extension. The
 * private Create then fills the Report from three sources: file metadata, that path converted to
 * server form under SrsRelativePathPrefix, and custom properties read through ReportXML. Linked
 * reports named in a custom property are resolved to .rdl files and created the same way, but
 * without following their own links, so only one level is loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using EllaVan.CommonHelper.Tracing;
namespace EllaVan.SQLReportViewer
{    
    internal static class ReportFactory
    {
        // Fields
        public const string REPORT_EXTENSION = ".rdl";

        public const string SrsRelativePathPrefix = "Ellavan Auditor";

        // Methods
        public static Report Create(string baseDirectory, string path)
        {
            // Example: with base "C:\Reports" and path "C:\Reports\Sales\Daily.rdl", text becomes
            // "/Sales/Daily".
            string text = ReportFactory.GetRelativeDrivePath(baseDirectory, path);
            return ReportFactory.Create(baseDirectory, text, path, true);
        }

        /// <summary>
        /// text is the report's server-style path and path is the file on disk. includeLinks is
        /// false for linked reports, which stops loading from recursing.
        /// </summary>
        private static Report Create(string baseDirectory, string text, string path, bool includeLinks)
        {
            string format = "Report file has been loaded. Path {0}.";
            object[] array1 = new object[]{
            text};
            TraceHelper.TraceDebug(format, array1);
            FileInfo info = new FileInfo(path);
            Report report = new Report();
            report.ReportDate = info.LastWriteTime;
            // The name is the file name with its extension cut out, so "Daily.rdl" gives "Daily".
            report.Name = info.Name.Remove(info.Name.IndexOf(info.Extension), info.Extension.Length);
            report.Extension = info.Extension;
            report.SourcePath = path;
            report.SrsRelativePath = ReportFactory.CreateReportPathInSrsFormat(text);
            report.BaseDirectory = baseDirectory;
            Report report2 = report;
            // The comparison is case-sensitive, so a file ending in ".RDL" is marked Other.
            report2.Source = (info.Extension == ".rdl") ? ReportSource.Rdl : ReportSource.Other;
            ReportXML reportXml = new ReportXML(report);
            report.Type = reportXml.ReportType;
            // IsOnTop and UseTimeFrame throw if their property holds text other than a boolean.
            // GetReportId throws on a malformed GUID, whereas HasAuditedSystem just returns false.
            report.IsOnTop = ReportFactory.IsOnTop(reportXml);
            report.ReportId = ReportFactory.GetReportId(reportXml);
            report.UseTimeFrame = ReportFactory.UseTimeFrame(reportXml);
            System.Version reportVersion;
            report.HasReportVersion = ReportFactory.HasReportVersion(reportXml, out reportVersion);
            report.ReportVersion = reportVersion;
            Guid? guid;
            report.HasAuditedSystem = ReportFactory.HasAuditedSystem(reportXml, out guid);
            report.AuditedSystemId = guid;
            if (includeLinks)
            {
                report.LinkedReports = GetLinkedReports(baseDirectory, reportXml);
            }
            return report;
        }

        private static string GetRelativeDrivePath(string baseDirectory, string basedPath)
        {
            string text = basedPath;
            return ReportFactory.DeleteExtension(text.Replace(baseDirectory, string.Empty).Replace('\\', '/'));
        }

        /// <summary>
        /// Appends .rdl when the path has no extension, then maps it under baseDirectory with
        /// backslashes. For example, "/Sales/Daily/" becomes "Sales\Daily.rdl" inside
        /// baseDirectory.
        /// </summary>
        private static string GetAbsoluteDrivePath(string baseDirectory, string path)
        {
            if (string.IsNullOrEmpty(Path.GetExtension(path)))
            {
                path = string.Concat(path.TrimEnd(new[]
                {
                    '/'
                }), ".rdl");
            }
            return Path.Combine(baseDirectory, path.TrimStart("/".ToCharArray()).Replace('/', '\\'));
        }

        /// <summary>
        /// Prefixes the path with a folder named by SrsRelativePathPrefix unless its first segment
        /// already is that folder (case-insensitive); in that case the path is returned as given.
        /// For example, "/Sales/Daily" gets the folder inserted in front of "/Sales/Daily".
        /// </summary>
        private static string CreateReportPathInSrsFormat(string path)
        {
            string text = string.Empty;
            if (!string.Equals(path.TrimStart(new char[]
            {
                '/'
            }).Split(new char[]
            {
                '/'
            })[0], "Ellavan Auditor", StringComparison.OrdinalIgnoreCase))
            {
                text = "/Ellavan Auditor/" + path.TrimStart(new char[]
                {
                    '/'
                });
            }
            else
            {
                text = path;
            }
            return text;
        }

        /// <summary>
        /// Cuts from the extension that Path.GetExtension finds; a path without one is returned
        /// unchanged.
        /// </summary>
        private static string DeleteExtension(string path)
        {
            string extension = Path.GetExtension(path);
            if (!string.IsNullOrEmpty(extension))
            {
                return path.Remove(path.Length - extension.Length);
            }
            return path;
        }

        private static bool IsOnTop(ReportXML reportXml)
        {
            string customProperty = reportXml.GetCustomProperty(ReportingConstants.IsOnTopCustomPropertyName);
            if (string.IsNullOrEmpty(customProperty))
            {
                return false;
            }
            return bool.Parse(customProperty);
        }

        private static bool UseTimeFrame(ReportXML reportXml)
        {
            string customProperty = reportXml.GetCustomProperty(ReportingConstants.UseTimeFrameInSubscriptionParameterName);
            if (string.IsNullOrEmpty(customProperty))
            {
                return false;
            }
            return bool.Parse(customProperty);
        }

        /// <summary>
        /// version stays 0.0 when the property is absent; a malformed value makes the Version
        /// constructor throw.
        /// </summary>
        private static bool HasReportVersion(ReportXML reportXml, out Version version)
        {
            version = new Version(0, 0);
            string customProperty = reportXml.GetCustomProperty(ReportingConstants.ReportVersionPropertyName);
            if (string.IsNullOrEmpty(customProperty))
            {
                return false;
            }
            version = new Version(customProperty);
            return true;
        }

        private static bool HasAuditedSystem(ReportXML reportXml, out Guid? auditedSystemId)
        {
            auditedSystemId = default(Guid?);
            string customProperty = reportXml.GetCustomProperty(ReportingConstants.AuditedSystemIdPropertyName);
            if (string.IsNullOrEmpty(customProperty))
            {
                return false;
            }
            Guid value;
            if (Guid.TryParse(customProperty, out value))
            {
                auditedSystemId = value;
                return true;
            }
            return false;
        }

        private static Guid? GetReportId(ReportXML xml)
        {
            string customProperty = xml.GetCustomProperty(ReportingConstants.ReportIdPropertyName);
            if (string.IsNullOrEmpty(customProperty))
            {
                return default(Guid?);
            }
            return new Guid(customProperty);
        }

        /// <summary>
        /// Link definitions are parsed by LinkedReportsController.Load. Entries whose file does not
        /// exist are skipped instead of causing a failure.
        /// </summary>
        private static List<IReport> GetLinkedReports(string baseDirectory, ReportXML xml)
        {
            var list = new List<IReport>();
            string customProperty = xml.GetCustomProperty(ReportingConstants.LinkedReportsCustomPropertyName);
            if (string.IsNullOrEmpty(customProperty))
            {
                return list;
            }
            LinkedReportsConfiguration linkedReportsController = LinkedReportsController.Load(customProperty);
            foreach (LinkedReport linkedReport in linkedReportsController.LinkedReports)
            {
                Report report = GetLinkedReport(baseDirectory, linkedReport.Path);
                if (report != null)
                {
                    list.Add(report);
                }
            }
            return list;
        }

        private static Report GetLinkedReport(string baseDirectory, string path)
        {
            string path2 = CombineLinkedReport(baseDirectory, path);
            if (!File.Exists(path2))
            {
                return null;
            }
            // The link path itself is passed as the server-style path, so the linked report's
            // SrsRelativePath comes from the link.
            return ReportFactory.Create(baseDirectory, path, path2, false);
        }

        /// <summary>
        /// The directory comes from SRSReporting.SRSToDrivePath. The file name is the last segment
        /// of the link path with .rdl as its extension, so "/Folder/Daily" gives "Daily.rdl".
        /// </summary>
        private static string CombineLinkedReport(string baseDirectory, string path)
        {
            string text;
            string directory = SRSReporting.SRSToDrivePath(baseDirectory, path);
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(path);
            text = fileNameWithoutExtension;
            string str = Path.ChangeExtension(text, ".rdl");
            return Path.Combine(directory, str);
        }
    }
}
