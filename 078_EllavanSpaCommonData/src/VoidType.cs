namespace Ellavan.Spa.Common.Data
{
	/// <summary>
	/// Record type of data sets that hold no data, only separators (see VoidSerializer).
	/// </summary>
	public struct VoidType
	{
	}
}
