/*
 * Session protocols with explicit values; Console is 0, Rdp is 2, and 1 has no member.
 */
namespace Ellavan.ALE.Services.API.TerminalServicing
{
	public enum ProtocolType
	{
		Console = 0,

		Rdp = 2
	}
}
