/*
 * Value type that pairs a domain controller name with two integer values.
 */
namespace Ellavan.IUT.Library
{
	public struct DCStruct
	{
		public string DCName;
		public int DCIndex;
		public int DCCount;
	}
}
