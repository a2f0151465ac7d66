using Ellavan.Common.Compression;

namespace Ellavan.Spa.Common.Data
{
	public partial class DataSetAccessorFactory
	{
		/// <summary>
		/// A data set file with the version header of this factory, records in JSON and text traits.
		/// </summary>
		public IFileDataSetAccessor<T> GetDataSet<T>(string fileName, bool isCreateByTemp) where T : class
		{
			return GetDataSet(fileName, CreateDefaultSerializer<T>(), DataSetUtils.GetDefaultTextTraits(), isCreateByTemp);
		}

		public IFileDataSetAccessor<T> GetDataSet<T>(string fileName, IObjectSerializer<T> serializer, DataSetTraits traits)
		{
			return GetDataSet(fileName, serializer, traits, false);
		}

		/// <summary>
		/// A data set stored as an entry of an open archive, read with the version header of this
		/// factory; the archive stays open while the data set is used.
		/// </summary>
		public INavigableDataSetAccessor<T, long> GetCompressedDataSet<T>(ZipArchiveFile zipFile, string entryName, IObjectSerializer<T> serializer, DataSetTraits traits)
		{
			return new CompressedDataSet<T, VersionHeader>(zipFile, entryName, Encoding, CreateVersionHeader(),
				CreateDefaultSerializer<VersionHeader>(), GetDefaultDataSetFactory(serializer), traits);
		}

		private IFileDataSetAccessor<T> GetDataSet<T>(string fileName, IObjectSerializer<T> serializer, DataSetTraits traits, bool isCreateByTemp)
		{
			return new FileDataSetAccessor<T, VersionHeader>(fileName, Encoding, CreateVersionHeader(),
				CreateDefaultSerializer<VersionHeader>(), GetDefaultDataSetFactory(serializer), traits, isCreateByTemp);
		}
	}
}
