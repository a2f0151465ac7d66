/*
 * Extends the plain accessor with navigable variants positioned by TPosition: create, open for
 * writing, open for reading, or open-or-create a combined navigable set.
 */
namespace Ellavan.Spa.Common.Data
{
	public interface INavigableDataSetAccessor<T, TPosition>:IDataSetAccessor<T>
	{
		INavigableDataSetWriter<T, TPosition> CreateNavigable();

		INavigableDataSetWriter<T, TPosition> OpenNavigableWriter();

		INavigableDataSetReader<T, TPosition> OpenNavigableReader();

		INavigableDataSet<T, TPosition> OpenOrCreateNavigable();
	}
}
