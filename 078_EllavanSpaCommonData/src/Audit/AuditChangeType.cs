/*
 * Audit change kinds; explicit values leave gaps, so Moved is 10.
 */
namespace Ellavan.Spa.Common.Data.Audit
{
	public enum AuditChangeType
	{
		Unknown,
		Added,
		Removed,
		Modified,
		View = 7,
		Renamed = 9,
		Moved,
		CheckedIn = 14,
		CheckedOut,
		UncheckedOut,
		Copied = 20
	}
}
