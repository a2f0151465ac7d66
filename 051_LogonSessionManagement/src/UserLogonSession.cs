/*
 * Holds one user logon session as a mutable record: each value is read through a get-only property
 * and changed only through its matching Set method, which stores the value without any check.
 * Until it is set, each field keeps its default: zero, null or default(SessionType).
 */
using LogonSessionManagement.Events;
using LogonSessionManagement.Interfaces;
using LogonSessionManagement.Interfaces.Events;
using LogonSessionManagement.Interfaces.LogonSession;
using System;

internal sealed class UserLogonSession : IUserLogonSession
{
    private long _id;
    private long _logonEventID;
    private string _computer;
    /// <summary>
    /// Null means no end date has been set; SessionRepository.GetSessionData writes it into the row
    /// data as it stands.
    /// </summary>
    private DateTime? _sessionEndDate;
    private DateTime? _sessionStartDate;
    /// <summary>
    /// May stay null, and then GetSessionData leaves out the address and MAC columns.
    /// </summary>
    private NetworkSourceInfo _from;
    private LogonUserInfo _userInfo;
    /// <summary>
    /// GetSessionData dereferences LogonInfo and UserInfo without a null check, so both must be set
    /// before the session is saved.
    /// </summary>
    private LogonInfo _logonInfo;
    private SessionType _sessionState;

    public long ID
    {
        get { return _id; }
    }

    public void SetId(long value)
    {
        _id = value;
    }

    public long LogonEventID
    {
        get { return _logonEventID; }
    }

    public void SetLogonEventId(long value)
    {
        _logonEventID = value;
    }

    public string Computer
    {
        get { return _computer; }
    }

    public void SetComputer(string value)
    {
        _computer = value;
    }

    public DateTime? SessionEndDate
    {
        get { return _sessionEndDate; }
    }

    public void SetSessionEndDate(DateTime? value)
    {
        _sessionEndDate = value;
    }

    public DateTime? SessionStartDate
    {
        get { return _sessionStartDate; }
    }

    public void SetSessionStartDate(DateTime? value)
    {
        _sessionStartDate = value;
    }

    public NetworkSourceInfo From
    {
        get { return _from; }
    }

    public void SetFrom(NetworkSourceInfo value)
    {
        _from = value;
    }

    public LogonUserInfo UserInfo
    {
        get { return _userInfo; }
    }

    public void SetUserInfo(LogonUserInfo value)
    {
        _userInfo = value;
    }

    public LogonInfo LogonInfo
    {
        get { return _logonInfo; }
    }

    public void SetLogonInfo(LogonInfo value)
    {
        _logonInfo = value;
    }

    public SessionType SessionState
    {
        get { return _sessionState; }
    }

    public void SetSessionState(SessionType value)
    {
        _sessionState = value;
    }
}
