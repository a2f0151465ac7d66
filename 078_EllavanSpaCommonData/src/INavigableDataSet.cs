namespace Ellavan.Spa.Common.Data
{
	/// <summary>
	/// Reads and writes the same data set, with one position for both.
	/// </summary>
	public interface INavigableDataSet<T, TPosition>:INavigableDataSetReader<T, TPosition>, INavigableDataSetWriter<T, TPosition>
	{
	}
}
