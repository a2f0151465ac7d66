/*
 * Navigable writer with long positions that reports its file name; Close also returns a string.
 */
namespace Ellavan.Spa.Common.Data
{
	public interface IFileDataSetWriter<in T>:INavigableDataSetWriter<T, long>
	{
		string GetFileName();

		string Close();
	}
}
