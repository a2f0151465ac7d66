internal sealed partial class ReportBuilder2
{
    /// <summary>
    /// What an HTML report is built for: a report (to mail or save), its preview, or an error report.
    /// </summary>
    public enum OutputMode
    {
        Default,
        Report,
        Preview,
        Error
    }
}
