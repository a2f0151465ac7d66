/*
 * Snapshot change kinds; their implicit values are 0, 1 and 2.
 */
namespace Ellavan.Spa.Common.Data.Snapshot
{
	public enum ChangeType
	{
		Added,
		Removed,
		Modified
	}
}
