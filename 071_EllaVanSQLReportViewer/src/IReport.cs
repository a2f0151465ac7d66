namespace EllaVan.SQLReportViewer
{
    /// <summary>
    /// An entry of the report tree: a report or a report folder.
    /// </summary>
    public interface IReport
    {
        string Name { get; set; }

        string DisplayName { get; }

        string FullPath { get; set; }

        string BaseDirectory { get; set; }

        Status Status { get; set; }
    }
}
