/*
 * Maps an event record into user and logon details from fixed insertion-string positions: index 0
 * is the account, 2 the logon ID and 3 the logon type. The domain and SID are always left empty.
 */
using System;
using LogonSessionManagement.Interfaces.Events;

internal sealed class SimpleLogonEvent : LogonEventModel, EventRecord, ILogonEventData
{
  public SimpleLogonEvent(string computerNode, LogonSessionManagement.Events.EventLogRecord eventRecord)
    : base(computerNode, eventRecord)
  {
  }

  private LogonType GetLogonType()
  {
    // Enum.Parse accepts either a member name or a numeric string, and throws when the text
    // matches neither.
    return (LogonType) Enum.Parse(typeof (LogonType), this.eventRecord.Strings[3]);
  }

  private long GetLogonId()
  {
    return LogonIdParser.ParseLogonId(this.eventRecord.Strings[2]);
  }

  private string GetUserAccount()
  {
    return this.eventRecord.Strings[0];
  }

  protected override LogonUserInfo BuildUserInfo()
  {
    LogonUserInfo userInfo = new LogonUserInfo()
    {
      SID = string.Empty
    };
    userInfo.UserAccount = this.GetUserAccount();
    userInfo.UserDomain = string.Empty;
    return userInfo;
  }

  protected override LogonInfo BuildLogonInfo()
  {
    LogonInfo logonInfo = new LogonInfo();
    logonInfo.LogonID = this.GetLogonId();
    logonInfo.LogonType = this.GetLogonType();
    return logonInfo;
  }
}
