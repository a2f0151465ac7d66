namespace sessioninterfaces
{
    public enum SessionReportRunnerStatus
    {
        /// <summary>
        /// Running is the first member, so a runner in its default state reads as running.
        /// </summary>
        rsRunning, rsStopped, rsCompleted, rsFailed
    }
}
