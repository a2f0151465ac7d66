/*
 * Navigable reader with long positions that also reports its backing file name.
 */
namespace Ellavan.Spa.Common.Data
{
	public interface IFileDataSetReader<out T>:INavigableDataSetReader<T, long>
	{
		string GetFileName();
	}
}
