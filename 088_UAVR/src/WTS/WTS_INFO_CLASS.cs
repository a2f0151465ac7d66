namespace WTS
{
    /// <summary>
    /// What WTSQuerySessionInformation reads: the session's user name (a string) or its WTSINFOEX
    /// with the lock state.
    /// </summary>
    public enum WTS_INFO_CLASS
    {
        WTSUserName = 5,
        WTSSessionInfoEx = 25
    }
}
