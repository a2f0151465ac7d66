using System;
using System.Collections.Generic;
using System.Diagnostics;
using EllaVan.ChangeReporterConfigurator;

namespace EllaVan.SQLReportViewer
{
    /// <summary>
    /// Provides set of methods used to read reports information.
    /// </summary>
    public class ReportReader : IReportReader
    {
        private readonly string _reportsPath;

        public ReportReader(string reportsPath)
        {
            _reportsPath = reportsPath;
        }

        private Dictionary<Guid, Report> _cachedReports;
        /// <summary>
        /// Read runs once, on first access, and is then reused for the reader's lifetime, so later
        /// changes under the reports path are not seen. Not thread-safe.
        /// </summary>
        private Dictionary<Guid, Report> CachedReports
        {
            get
            {
                if (_cachedReports == null)
                {
                    _cachedReports = Read();
                }
                return _cachedReports;
            }
        }

        /// <summary>
        /// Reads report properties object.
        /// </summary>
        /// <param name="subscription">The subscription object used to read report properties.</param>
        /// <returns>Returns the report properties object for specified subscription.</returns>
        public Report TryRead(SubscriptionModel subscription)
        {
            // Returns null, not an exception, when the subscription's report is unknown.
            if (CachedReports.ContainsKey(subscription.ReportId))
                return CachedReports[subscription.ReportId];
            return null;
        }
        
        /// <summary>
        /// Reads reports properties for all reports in reports folder.
        /// </summary>
        /// <returns>Returns the dictionary of report properties for all reports. Report id is used as key value.</returns>
        private Dictionary<Guid, Report> Read()
        {
            var reports = new Dictionary<Guid, Report>();
            foreach (var report in ReportsReader.Read(_reportsPath))
            {
                if (!report.ReportId.HasValue) // Skip empty info reports configurations
                {
                    Trace.TraceError("Report has empty report info and will be skipped: " + report.Name);
                    continue;
                }

                var reportId = report.ReportId.Value;
                // When two reports share an id, the first one read wins and the later duplicates
                // are dropped without logging.
                if (!reports.ContainsKey(reportId))
                {
                    reports.Add(reportId, report);
                }
            }
            return reports;
        }
    }
}
