/*
 * Base for logon events: wraps one event record and a computer name, and builds user and logon
 * info through subclass hooks on first request, caching each result for later calls.
 */
using LogonSessionManagement.Events;
using LogonSessionManagement.Interfaces.Events;
using System;


internal abstract class LogonEventModel : ILogonEventData
{
	private string computerNode;
	protected EventLogRecord eventRecord;
	private LogonUserInfo eventParams;
	private LogonInfo securityParams;

	public LogonEventModel(string computerNode, EventLogRecord eventRecord)
	{
		this.eventRecord = eventRecord;
		this.SetComputerNode(computerNode);
	}

	public string GetComputerName()
	{
		return this.computerNode;
	}

	private void SetComputerNode(string value)
	{
		this.computerNode = value;
	}

	public int EventCode()
	{
		return (int)this.eventRecord.EventID;
	}

	public DateTime GetTimeWritten()
	{
		// TimeGenereted counts seconds from the BaseLine value, so 86400 lands exactly one day
		// after it; the result has DateTimeKind.Unspecified.
		return LogonEventModel.DateTimeFromSecs(this.eventRecord.TimeGenereted);
	}

	private static DateTime BaseLine()
	{
		return new DateTime(1970, 1, 1);
	}

	private static DateTime DateTimeFromSecs(uint secs)
	{
		return LogonEventModel.BaseLine().AddSeconds(secs);
	}

	public LogonUserInfo GetUserInfo()
	{
		// The cache tests for null, so a hook that returns null is called again on every request.
		if (this.eventParams == null)
		{
			this.eventParams = this.BuildUserInfo();
		}

		return this.eventParams;
	}

	public LogonInfo GetLogonInfo()
	{
		if (this.securityParams == null)
		{
			this.securityParams = this.BuildLogonInfo();
		}

		return this.securityParams;
	}

	protected abstract LogonUserInfo BuildUserInfo();

	protected abstract LogonInfo BuildLogonInfo();
}
