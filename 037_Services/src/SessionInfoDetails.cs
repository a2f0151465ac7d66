/*
 * Detail record read from a WTSSessionInfo query. TerminalSessionReader uses its names and four of
 * its timestamps, turning a zero FILETIME into DateTime.MinValue and any other value into UTC.
 */
using System.Runtime.InteropServices;
using SessionState = Ellavan.ALE.Services.API.TerminalServicing.ConnectionState;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
internal struct SessionInfoDetails
{
    public SessionState State;
    public int SessionId;
    public int IncomingBytes;
    public int OutgoingBytes;
    public int IncomingFrames;
    public int OutgoingFrames;
    public int IncomingCompressedBytes;
    public int OutgoingCompressedBytes;

    /// <summary>
    /// These are inline character buffers, and CharSet.Auto makes them Unicode on Windows NT. Each
    /// SizeConst sets a fixed width, so changing one moves every field after it.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
    public string WinStationName;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 17)]
    public string DomainName;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)]
    public string UserName;

    /// <summary>
    /// Raw FILETIME ticks. The reader treats zero as unset instead of converting it.
    /// </summary>
    [MarshalAs(UnmanagedType.I8)]
    public long ConnectTime;

    [MarshalAs(UnmanagedType.I8)]
    public long DisconnectTime;

    [MarshalAs(UnmanagedType.I8)]
    public long LastInputTime;

    [MarshalAs(UnmanagedType.I8)]
    public long LogonTime;

    [MarshalAs(UnmanagedType.I8)]
    public long CurrentTime;
}
