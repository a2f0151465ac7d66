using EllaVan.ChangeReporterConfigurator;

namespace EllaVan.SQLReportViewer
{
    /// <summary>
    /// Loads the report names configured for a monitoring plan whose reports name an audited
    /// system; the same lists as ReportItemsLoader.
    /// </summary>
    internal class ReportWithAuditedSystemItemsLoader : ReportItemsLoader
    {
        public ReportWithAuditedSystemItemsLoader(SQLReportingSettings sqlSettings)
            : base(sqlSettings)
        {
        }
    }
}
