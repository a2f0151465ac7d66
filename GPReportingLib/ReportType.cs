namespace GPReportingLib
{
    public enum ReportType
    {
        Html
    }
}
