/*
 * Internal codes for object changes and logon events, with explicit, non-contiguous values.
 */
namespace Ellavan.SQLA.Collector.Mail
{
	internal enum ChangeType
	{
		Unknown = 0,
		Added = 1,
		Removed = 2,
		Modified = 3,

		/// <summary>
		/// Object accessed.
		/// </summary>
		View = 7,
		Logon = 17,
		FailedLogon = 18,
	}
}
