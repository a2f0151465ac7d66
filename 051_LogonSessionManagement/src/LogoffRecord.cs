internal sealed partial class LogoffRecord : LogonEventModel, EventRecord, ILogonEventData {
    /// <summary>
    /// Reads a logoff event whose insertion strings hold SID, account, domain, logon ID and logon
    /// type at indexes 0 to 4; the getters read eventRecord on demand.
    /// </summary>
    public LogoffRecord(string computerNode, LogonSessionManagement.Events.EventLogRecord eventRecord) : base(computerNode, eventRecord) {
    }
    private LogonSessionManagement.Interfaces.Events.LogonType GetLogonType() {
        // Enum.Parse accepts a member name or a numeric string and throws ArgumentException for
        // anything else; Strings must hold at least five entries.
        return (LogonSessionManagement.Interfaces.Events.LogonType)System.Enum.Parse(typeof(LogonSessionManagement.Interfaces.Events.LogonType), eventRecord.Strings[4]);
    }
    private long GetLogonId() {
        // Index 3 is turned into a number by LogonIdParser.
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
    /// <summary>
    /// Fills SID, domain and account from indexes 0, 2 and 1.
    /// </summary>
    protected override LogonSessionManagement.Interfaces.Events.LogonUserInfo BuildUserInfo() {
        LogonSessionManagement.Interfaces.Events.LogonUserInfo userInfo = new LogonSessionManagement.Interfaces.Events.LogonUserInfo();
        userInfo.SID = GetUserSid();
        userInfo.UserDomain = GetUserDomain();
        userInfo.UserAccount = GetUserAccount();
        return userInfo;
    }
    protected override LogonSessionManagement.Interfaces.Events.LogonInfo BuildLogonInfo() {
        LogonSessionManagement.Interfaces.Events.LogonInfo logonInfo = new LogonSessionManagement.Interfaces.Events.LogonInfo();
        logonInfo.LogonID = GetLogonId();
        logonInfo.LogonType = GetLogonType();
        return logonInfo;
    }
}
