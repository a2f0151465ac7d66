/*
 * Builds a navigable data set with long positions over a given stream and encoding, taking a
 * stream-ownership flag.
 */
using System.IO;
using System.Text;

namespace Ellavan.Spa.Common.Data
{
	public interface IDataSetFactory<T, in TParameter>
	{
		INavigableDataSet<T, long> Create(TParameter parameter, Stream stream, Encoding encoding, DataSetTraits traits, bool ownsStream);
	}
}
