namespace EllaVan.SQLReportViewer
{
    /// <summary>
    /// The state a report tree entry is shown in.
    /// </summary>
    public enum Status
    {
        Normal,
        Hidden
    }
}
