/*
 * Log severity levels from None (0) to Fatal (6), with UnreachableService set apart at 8.
 */
namespace Ellavan.Spa.Services.Interfaces
{
	public enum LogEventLevel
	{
		None,
		Trace,
		Debug,
		Info,
		Warn,
		Error,
		Fatal,
		UnreachableService = 8,
	}
}
