namespace WTS
{
    /// <summary>
    /// Answer that WTSSendMessage reports: the button pressed, or why there was none.
    /// </summary>
    public enum RemoteMessageBoxResult
    {
        Ok = 1,
        Cancel = 2,
        Abort = 3,
        Retry = 4,
        Ignore = 5,
        Yes = 6,
        No = 7,
        Timeout = 32000,
        AsyncSent = 32001
    }
}
