/*
 * Combines a file reader, a file writer and a long-positioned navigable set, and reports its file
 * name.
 */
namespace Ellavan.Spa.Common.Data
{
	public interface IFileDataSet<T>:IFileDataSetReader<T>, IFileDataSetWriter<T>, INavigableDataSet<T, long>
	{
		string GetFileName();
	}
}
