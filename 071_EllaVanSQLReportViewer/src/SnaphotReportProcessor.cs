using System;
using System.Collections.Generic;
using EllaVan.ChangeReporterConfigurator;

namespace EllaVan.SQLReportViewer
{
    /// <summary>
    /// A snapshot shows a state, not a period: it takes no date window.
    /// </summary>
    public class SnaphotReportProcessor : ReportProcessor
    {
        internal override void ProcessReportParameters(DateTime from, DateTime to, List<ReportParameter> rptParameters)
        {
        }
    }
}
