internal sealed partial class UserLogoffRecord : LogonEventModel, EventRecord, ILogonEventData {
    /// <summary>
    /// Reads a logoff record whose insertion strings hold SID, account, domain and logon ID at
    /// indexes 0 to 3, so at least four entries are required.
    /// </summary>
    public UserLogoffRecord(string computerNode, LogonSessionManagement.Events.EventLogRecord eventRecord) : base(computerNode, eventRecord) {
    }
    private long GetLogonId() {
        // Index 3 goes through the same LogonIdParser as in LogoffRecord.
        return LogonIdParser.ParseLogonId(eventRecord.Strings[3]);
    }
    private string GetUserSid() {
        return eventRecord.Strings[0];
    }
    private string GetUserAccount() {
        return eventRecord.Strings[1];
    }
    private string GetUserDomain() {
        return eventRecord.Strings[2];
    }
    protected override LogonSessionManagement.Interfaces.Events.LogonUserInfo BuildUserInfo() {
        LogonSessionManagement.Interfaces.Events.LogonUserInfo userInfo = new LogonSessionManagement.Interfaces.Events.LogonUserInfo();
        userInfo.SID = GetUserSid();
        userInfo.UserAccount = GetUserAccount();
        userInfo.UserDomain = GetUserDomain();
        return userInfo;
    }
    protected override LogonSessionManagement.Interfaces.Events.LogonInfo BuildLogonInfo() {
        LogonSessionManagement.Interfaces.Events.LogonInfo logonInfo = new LogonSessionManagement.Interfaces.Events.LogonInfo();
        // Unlike LogoffRecord, no logon type is read, so LogonType stays at whatever LogonInfo
        // initialises it to.
        logonInfo.LogonID = GetLogonId();
        return logonInfo;
    }
}
