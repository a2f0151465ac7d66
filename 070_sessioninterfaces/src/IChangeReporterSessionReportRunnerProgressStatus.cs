namespace sessioninterfaces
{
    /// <summary>
    /// Progress of a running report, given as a status and a percentage.
    /// </summary>
    public interface IChangeReporterSessionReportRunnerProgressStatus
    {
        SessionReportRunnerStatus RunningReportStatus { get;}
        int RunningReportPercentStatus { get;}
    }
}
