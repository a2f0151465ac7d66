/*
 * Maps a record with a wider Strings layout (SID at index 4, account 5, domain 6, logon id 7,
 * logon type 8) into the logon and user info objects its base class asks for.
 */
using System;


internal sealed class LogonEventDetailedMapper : LogonEventBase
{
	public LogonEventDetailedMapper(string computerNode, LogonSessionManagement.Events.EventLogRecord eventRecord)
		: base(computerNode, eventRecord)
	{
	}

	private LogonSessionManagement.Interfaces.Events.LogonType ParseLogonType()
	{
		Type enumType = typeof(LogonSessionManagement.Interfaces.Events.LogonType);

		// Index 8 must hold a LogonType member name or a number; any other text makes Enum.Parse
		// throw.
		return (LogonSessionManagement.Interfaces.Events.LogonType)Enum.Parse(enumType, this.eventRecord.Strings[8]);
	}

	private long getLogonId()
	{
		return LogonIdParser.ParseLogonId(this.eventRecord.Strings[7]);
	}

	private string getSecurityID()
	{
		return this.eventRecord.Strings[4];
	}


	private string getUserAccount()
	{
		return this.eventRecord.Strings[5];
	}

	private string getUserDomain()
	{
		return this.eventRecord.Strings[6];
	}

	private string getWorkstation()
	{
		return this.eventRecord.Strings[11];
	}

	private string getLogonProcess()
	{
		return this.eventRecord.Strings[18];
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
		// Unlike the basic mapper, SID here is taken from the record rather than set empty.
		return new LogonSessionManagement.Interfaces.Events.LogonUserInfo
		{
			SID = this.getSecurityID()
			, UserAccount = this.getUserAccount()
			, UserDomain = this.getUserDomain()
		};
	}
}
