/*
 * Session connection states with explicit numeric values, from Active at 0 to Initializing at 9.
 */
namespace Ellavan.ALE.Services.API.TerminalServicing
{
	public enum ConnectionState
	{
		Active = 0,

		Connected = 1,

		ConnectQuery = 2,

		Shadowing = 3,

		Disconnected = 4,

		Idle = 5,

		Listening = 6,

		Reset = 7,

		Down = 8,

		Initializing = 9
	}
}
