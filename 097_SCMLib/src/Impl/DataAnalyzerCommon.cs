namespace SCMLib.Impl;

/// <summary>
/// What the data analyzer process and the process that starts it share.
/// </summary>
public static class DataAnalyzerCommon
{
    /// <summary>
    /// The process environment variable that holds the numeric handle of the event signalled to
    /// stop the analysis.
    /// </summary>
    public const string StopEventVariableName = "SCMLIB_STOP_EVENT";
}
