/*
 * Visitor with one overload per storage kind: directory-based and compressed.
 */
namespace Ellavan.Spa.Common.Data
{
	public interface IDataStorageVisitor
	{
		void Visit(DirectoryDataStorage storage);

		void Visit(CompressedDataStorage storage);
	}
}
