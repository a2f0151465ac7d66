/// <summary>
/// Matches events whose network source address is not null, not empty, and not equal to one fixed
/// StringTable value.
/// </summary>
internal sealed class RemoteAddressFilter : IEventMatcher
{
	public bool Matches(ILogonEvent item)
	{
		ILogonEvent o = item;
		if (!string.IsNullOrEmpty(o.GetNetworkSource().FromAddress) && o.GetNetworkSource().FromAddress != StringTable.lo(342294442))
		{
			return true;
		}

		return false;
	}
}
