/*
 * Builds CSV typed data sets over a caller's stream, each with its own serializer clone carrying
 * the separator from the given parameters.
 */
using System;
using System.IO;
using System.Text;

namespace Ellavan.Spa.Common.Data.Csv
{
	public class CsvDataSetFactory<T> : IDataSetFactory<T, CsvParameters>
	{
		private readonly ICsvDataSerializer<T> _contentSerializer;

		public CsvDataSetFactory(ICloneable<ICsvDataSerializer<T>> contentSerializer)
		{
			if (contentSerializer == null) { throw new ArgumentNullException("contentSerializer"); }

			// The factory keeps its own clone rather than the passed object.
			_contentSerializer = contentSerializer.Clone();
		}

		#region Implementation of IDataSetFactory<T,CsvParameters>

		public INavigableDataSet<T, long> Create(
			CsvParameters parameter,
			Stream stream,
			Encoding encoding,
			DataSetTraits traits,
			bool ownsStream)
		{
			if (parameter == null) { throw new ArgumentNullException("parameter"); }

			// Cloning again for each call means setting Separator here touches neither the
			// template nor serializers given to earlier data sets.
			ICsvDataSerializer<T> preparedSerializer = _contentSerializer.Clone();
			preparedSerializer.Separator = parameter.Separator;

			return new TypedDataSet<T>(stream, encoding, preparedSerializer, traits, ownsStream, true);
		}

		#endregion
	}
}
