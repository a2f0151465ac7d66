/*
 * Enumeration record holding the session id, a name read through a string pointer, and the
 * connection state.
 */
using System.Runtime.InteropServices;
using SessionState = Ellavan.ALE.Services.API.TerminalServicing.ConnectionState;

internal struct SessionInfo
{
    public uint SessionId;

    [MarshalAs(UnmanagedType.LPTStr)]
    public string SessionName;

    public SessionState State;
}
