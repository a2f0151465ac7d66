/*
 * Ordered authentication levels with explicit values from Default 0 to PacketPrivacy 6; Unchanged
 * is -1.
 */
namespace Ellavan.ALE.Services.API.Wmi
{
	public enum AuthenticationLevel
	{
		Unchanged = -1,

		Default = 0,

		None = 1,

		Connect = 2,

		Call = 3,

		Packet = 4,

		PacketIntegrity = 5,

		PacketPrivacy = 6
	}
}
