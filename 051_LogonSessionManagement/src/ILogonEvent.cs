/*
 * Logon event data plus the network source the logon came from.
 */
using LogonSessionManagement.Interfaces.Events;

internal interface ILogonEvent : ILogonEventData
{
	NetworkSourceInfo GetNetworkSource();
}
