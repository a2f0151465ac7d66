/*
 * Storage of data set files keyed by TKey, with record positions of type TPosition. Accessors come
 * back as DataStorageItem values, either for one related path or as a sequence matching a file
 * template, and files can be added to the storage.
 */
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Data
{
	/// <summary>
	/// Represents storage of data set files
	/// </summary>
	public interface IDataStorage<TKey, TPosition>
	{
		IEnumerable<DataStorageItem<TKey, T, TPosition>> GetDataAccessors<T>(FileSystemObjectNameGenerator.FileParameters fileTemplate, IObjectSerializer<T> serializer, DataSetTraits traits);

		DataStorageItem<TKey, T, TPosition> GetDataAccessor<T>(string relatedFilePath, IObjectSerializer<T> serializer, DataSetTraits traits);

		void AddFileToStorage(string file, bool move);

		void Create();

		bool Exists
		{
			get;
		}

		void Delete();

		/// <summary>
		/// Double dispatch: the visitor has one Visit overload per storage kind, directory or
		/// compressed.
		/// </summary>
		void Accept(IDataStorageVisitor visitor);

		IKeyConverter<TKey> KeyConverter
		{
			get;
		}
	}
}
