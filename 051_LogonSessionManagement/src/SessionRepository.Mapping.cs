using System;
using System.Collections.Generic;
using System.Data.Common;
using LogonSessionManagement.Interfaces.Events;
using LogonSessionManagement.Interfaces.LogonSession;

/// <summary>
/// The half of SessionRepository that was not shipped: its table and the mapping of a row back
/// to a session, through the column keys and parse helpers of the other half.
/// </summary>
internal sealed partial class SessionRepository
{
    public SessionRepository(DbHelper executor, DbConnection conn)
        : base(executor, StringTable.Get(342291333), conn)
    {
    }

    private static IUserLogonSession MapValue(IDictionary<string, object> row)
    {
        UserLogonSession session = new UserLogonSession();
        session.SetId(ParseValue(row, SessionKeys.RecordIdKey, 0L));
        session.SetLogonEventId(ParseValue(row, SessionKeys.LogonEventIdKey, 0L));
        session.SetComputer(ParseValue<string>(row, SessionKeys.ComputerKey, null));
        session.SetSessionStartDate(ParseValue<DateTime?>(row, SessionKeys.SessionStartDateKey, null));
        session.SetSessionEndDate(ParseValue<DateTime?>(row, SessionKeys.SessionEndDateKey, null));
        session.SetSessionState(ParseSessionState(row, SessionKeys.SessionStateKey));
        session.SetLogonInfo(new LogonInfo { LogonID = ParseValue(row, SessionKeys.LogonIdKey, 0L) });
        session.SetUserInfo(new LogonUserInfo
        {
            SID = ParseValue<string>(row, SessionKeys.SidKey, null),
            UserAccount = ParseValue<string>(row, SessionKeys.UserAccountKey, null),
            UserDomain = ParseValue<string>(row, SessionKeys.UserDomainKey, null)
        });
        session.SetFrom(new NetworkSourceInfo
        {
            FromAddress = ParseValue<string>(row, SessionKeys.FromAddressKey, null),
            MAC = ParseValue<string>(row, SessionKeys.MacKey, null)
        });
        return session;
    }
}
