namespace EllaVan.SQLReportViewer
{
    /// <summary>
    /// How a report is built: from the audit data of a period, or from a state snapshot.
    /// </summary>
    public enum ReportType
    {
        Regular,
        Snapshot
    }
}
