/*
 * Navigable accessor with long positions over one file, returning file-specific readers and
 * writers, or a combined file set.
 */
namespace Ellavan.Spa.Common.Data
{
	public interface IFileDataSetAccessor<T>:INavigableDataSetAccessor<T, long>
	{
		IFileDataSetWriter<T> CreateFile();

		IFileDataSetWriter<T> OpenFileForWrite();

		IFileDataSetReader<T> OpenFileForRead();
		
		IFileDataSet<T> OpenOrCreateFile();

		string GetFileName();
	}
}
