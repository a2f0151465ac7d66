/*
 * Pairs a session event, which gives the start date, with a source event, which gives the end
 * date, and derives state and details from them. Each slot can be assigned once, though
 * ReplaceSourceInfo overwrites the source freely. The state is Pending with only the session
 * event, Completed with both, and Undefined otherwise.
 */
using System;
using LogonSessionManagement.Interfaces.Events;
using LogonSessionManagement.Interfaces.LogonSession;

internal sealed partial class UserLogonSession2 : IUserLogonSession
{
  private ILogonEventData m_sourceInfo;
  private ILogonEvent m_sessionInfo;

  public UserLogonSession2(ILogonEvent sessionInfo)
    : this()
  {
    this.AssignSessionInfo(sessionInfo);
  }

  internal ILogonEventData GetSourceInfo()
  {
    return this.m_sourceInfo;
  }

  internal void SetSourceInfo(ILogonEventData value)
  {
    this.m_sourceInfo = value;
  }

  internal ILogonEvent GetSessionInfo()
  {
    return this.m_sessionInfo;
  }

  internal void SetSessionInfo(ILogonEvent value)
  {
    this.m_sessionInfo = value;
  }

  public void AssignSessionInfo(ILogonEvent sessionInfo)
  {
    // A second assignment throws even for the same event, while assigning null leaves the slot
    // open for a later call.
    if (this.GetSessionInfo() != null)
      throw new ArgumentException(StringTable.lo(342294093));
    this.SetSessionInfo(sessionInfo);
  }

  public void AssignSourceInfo(ILogonEventData sourceInfo)
  {
    if (this.GetSourceInfo() != null)
      throw new ArgumentException(StringTable.lo(342294191));
    this.SetSourceInfo(sourceInfo);
  }

  public void ReplaceSourceInfo(ILogonEvent sourceInfo)
  {
    this.SetSourceInfo(sourceInfo);
  }

  public DateTime? SessionStartDate
  {
    get
    {
      if (this.GetSessionInfo() == null)
        return new DateTime?();
      return new DateTime?(this.GetSessionInfo().GetTimeWritten());
    }
  }

  public DateTime? SessionEndDate
  {
    get
    {
      if (this.GetSourceInfo() == null)
        return new DateTime?();
      return new DateTime?(this.GetSourceInfo().GetTimeWritten());
    }
  }

  public SessionType SessionState
  {
    get
    {
      if (this.GetSourceInfo() == null && this.GetSessionInfo() != null)
        return SessionType.Pending;
      if (this.GetSourceInfo() != null && this.GetSessionInfo() != null)
        return SessionType.Completed;
      return SessionType.Undefined;
    }
  }

  /// <summary>
  /// UserInfo, LogonInfo and Computer read from the source event once the session is completed and
  /// from the session event otherwise, so this returns null when neither is set.
  /// </summary>
  private ILogonEventData GetActiveEventData()
  {
    if (this.SessionState == SessionType.Completed)
      return this.GetSourceInfo();
    return (ILogonEventData) this.GetSessionInfo();
  }

  public long ID
  {
    get
    {
      return 0L;
    }
  }

  public long LogonEventID
  {
    get
    {
      return 0L;
    }
  }

  /// <summary>
  /// The network source always comes from the session event, even when the session is completed.
  /// </summary>
  public NetworkSourceInfo From
  {
    get
    {
      if (this.GetSessionInfo() == null)
        return (NetworkSourceInfo) null;
      return this.GetSessionInfo().GetNetworkSource();
    }
  }

  public LogonUserInfo UserInfo
  {
    get
    {
      return this.GetActiveEventData().GetUserInfo();
    }
  }

  public LogonInfo LogonInfo
  {
    get
    {
      return this.GetActiveEventData().GetLogonInfo();
    }
  }

  public string Computer
  {
    get
    {
      return this.GetActiveEventData().GetComputerName();
    }
  }
}
