/*
 * Builds a file-backed data set accessor from a file name, serializer and traits.
 */
namespace Ellavan.Spa.Common.Data
{
	public interface IDataSetAccessorFactory
	{
		IFileDataSetAccessor<T> GetDataSet<T>(string fileName, IObjectSerializer<T> serializer, DataSetTraits traits);
	}
}
