namespace EllaVan.SQLReportViewer
{
    /// <summary>
    /// What a report is defined by: a report definition (.rdl) file or another file.
    /// </summary>
    public enum ReportSource
    {
        Rdl,
        Other
    }
}
