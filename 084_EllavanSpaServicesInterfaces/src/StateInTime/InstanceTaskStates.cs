/*
 * Data-contract enum of collection task states. Each member carries EnumMember, so
 * DataContractSerializer sends it by name and not by number: renaming a member breaks the wire
 * format, while a member added without EnumMember cannot be serialized.
 */
namespace Ellavan.Spa.Services.Interfaces.StateInTime
{
	[System.Runtime.Serialization.DataContractAttribute()]
	public enum InstanceTaskStates
	{
		[System.Runtime.Serialization.EnumMemberAttribute]
		NotStarted = 0,
		[System.Runtime.Serialization.EnumMemberAttribute]
		Starting,
		[System.Runtime.Serialization.EnumMemberAttribute]
		InProcess,
		[System.Runtime.Serialization.EnumMemberAttribute]
		Failed,
		[System.Runtime.Serialization.EnumMemberAttribute]
		Finished,
		[System.Runtime.Serialization.EnumMemberAttribute]
		Cancelled,
		[System.Runtime.Serialization.EnumMemberAttribute]
		Cancelling,
		// The states 005's state-in-time instance manager keeps.
		[System.Runtime.Serialization.EnumMemberAttribute]
		Undefined,
		/// <summary>
		/// Undefined is 7, so Idle, Collecting, Processing and Interrupted take 8 to 11, after the
		/// earlier group that ends at Cancelling (6).
		/// </summary>
		[System.Runtime.Serialization.EnumMemberAttribute]
		Idle,
		[System.Runtime.Serialization.EnumMemberAttribute]
		Collecting,
		[System.Runtime.Serialization.EnumMemberAttribute]
		Processing,
		[System.Runtime.Serialization.EnumMemberAttribute]
		Interrupted,
	}
}
