/// <summary>
/// The WTS_INFO_CLASS values that WTSQuerySessionInformation is asked for here; the numbering is
/// Windows' own.
/// </summary>
internal enum SessionInfoClass
{
    WTSClientName = 10,
    WTSClientAddress = 14,
    WTSClientProtocolType = 16,
    WTSSessionInfo = 24
}
