/*
 * Creates, opens, tests for and deletes a data set, returning record readers and writers.
 */
namespace Ellavan.Spa.Common.Data
{
	public interface IDataSetAccessor<T>
	{
		IDataSetWriter<T> Create();

		IDataSetWriter<T> OpenWriter();

		IDataSetReader<T> OpenReader();

		bool Exists
		{
			get;
		}

		void Delete();
	}
}
