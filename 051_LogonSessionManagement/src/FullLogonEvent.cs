/*
 * Turns an event log record into user and logon details by reading fixed positions of its
 * insertion strings: index 0 is the account, 1 the domain and 2 the logon ID. It supplies both
 * Build overrides of LogonEventModel, and the SID is always left empty.
 */
using LogonSessionManagement.Interfaces.Events;

internal sealed class FullLogonEvent : LogonEventModel, EventRecord, ILogonEventData
{
  public FullLogonEvent(string computerNode, LogonSessionManagement.Events.EventLogRecord eventRecord)
    : base(computerNode, eventRecord)
  {
  }

  private long GetLogonId()
  {
    // Index 2 is read as hexadecimal text through LogonIdParser, which throws when the text is not
    // valid hex.
    return LogonIdParser.ParseLogonId(this.eventRecord.Strings[2]);
  }

  private string GetUserAccount()
  {
    return this.eventRecord.Strings[0];
  }

  private string GetUserDomain()
  {
    return this.eventRecord.Strings[1];
  }

  protected override LogonUserInfo BuildUserInfo()
  {
    LogonUserInfo userInfo = new LogonUserInfo()
    {
      SID = string.Empty
    };
    userInfo.UserAccount = this.GetUserAccount();
    userInfo.UserDomain = this.GetUserDomain();
    return userInfo;
  }

  protected override LogonInfo BuildLogonInfo()
  {
    LogonInfo logonInfo = new LogonInfo();
    logonInfo.LogonID = this.GetLogonId();
    return logonInfo;
  }
}
