/*
 * Turns an event record whose Strings carry account, domain, logon id and logon type at indexes 0
 * to 3 into the logon and user info objects its base class asks for.
 */
using System;


internal sealed class LogonEventBasicMapper : LogonEventBase
{
	public LogonEventBasicMapper(string computerNode, LogonSessionManagement.Events.EventLogRecord eventRecord)
		: base(computerNode, eventRecord)
	{
	}

	private LogonSessionManagement.Interfaces.Events.LogonType ParseLogonType()
	{
		Type enumType = typeof(LogonSessionManagement.Interfaces.Events.LogonType);

		// Enum.Parse accepts a member name or a numeric string, so "2" becomes the value 2; any
		// other text throws.
		return (LogonSessionManagement.Interfaces.Events.LogonType)Enum.Parse(enumType, this.eventRecord.Strings[3]);
	}

	private long getLogonId()
	{
		return LogonIdParser.ParseLogonId(this.eventRecord.Strings[2]);
	}

	private string getUserAccount()
	{
		return this.eventRecord.Strings[0];
	}

	private string getUserDomain()
	{
		return this.eventRecord.Strings[1];
	}

	protected override LogonSessionManagement.Interfaces.Events.LogonInfo BuildLogonInfo()
	{
		return new LogonSessionManagement.Interfaces.Events.LogonInfo
		{
			LogonID = this.getLogonId()
			, LogonType = this.ParseLogonType()
		};
	}

	protected override LogonSessionManagement.Interfaces.Events.LogonUserInfo BuildUserInfo()
	{
		// No SID is read from this record layout, so SID is set to an empty string instead of
		// being left null.
		return new LogonSessionManagement.Interfaces.Events.LogonUserInfo
		{
			UserAccount = this.getUserAccount()
			, UserDomain = this.getUserDomain()
			, SID = string.Empty
		};
	}
}
