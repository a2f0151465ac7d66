/*
 * Flags data-contract enum of proxy task states. Idle is 0, the empty set, and Starting, Observing
 * and Cancelling are separate bits that can combine.
 */
using System;

namespace Ellavan.Spa.Services.Interfaces.StateInTime
{
	[Flags]
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum ProxyTaskStates
	{
		[System.Runtime.Serialization.EnumMemberAttribute] Idle = 0,
		[System.Runtime.Serialization.EnumMemberAttribute] Starting = 1,
		[System.Runtime.Serialization.EnumMemberAttribute] Observing = 2,
		[System.Runtime.Serialization.EnumMemberAttribute] Cancelling = 4
	}
}
