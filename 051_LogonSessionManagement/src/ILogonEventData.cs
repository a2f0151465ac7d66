/*
 * Getters for a logon event's write time, computer, logon details and user.
 */
using System;
using LogonSessionManagement.Interfaces.Events;

internal interface ILogonEventData
{
	DateTime GetTimeWritten();
	string GetComputerName();
	LogonInfo GetLogonInfo();
	LogonUserInfo GetUserInfo();
}
