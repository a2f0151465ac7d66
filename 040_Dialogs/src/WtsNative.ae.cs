internal sealed partial class WtsNative
{
    /// <summary>
    /// WTS_INFO_CLASS: what WTSQuerySessionInformation returns for a session.
    /// </summary>
    internal enum ae
    {
        WTSInitialProgram = 0,
        WTSApplicationName = 1,
        WTSWorkingDirectory = 2,
        WTSOEMId = 3,
        WTSSessionId = 4,
        WTSUserName = 5,
        WTSWinStationName = 6,
        WTSDomainName = 7,
    }
}
