/*
 * Builds a PersistentDictionary backed by a file data set, loads it under an AutoLock and returns
 * it. When the caller passes null, it falls back to UTF-8 without a byte-order mark for the
 * encoding and a shared NoLockPolicy instance for the lock policy.
 */
using System.Text;

using Common.Logging;

namespace Ellavan.Spa.Common.Data.PersistentCollections
{
	public static class Factory
	{
		#region Fields

		private static readonly ILog _log = LogManager.GetCurrentClassLogger();

		private static readonly Encoding _defaultEncoding =
			new UTF8Encoding(false);

		private static readonly ILockPolicy _defaultLockPolicy = new NoLockPolicy();

		#endregion

		private static PersistentDictionary<TKey, TItem> GetPersistentDictionary<TKey, TItem>(
			string path,
			System.Version version,
			bool saveOnClose,
			ILockPolicy lockPolicy,
			Encoding encoding)
		{
			// Version and encoding configure the accessor factory, and saveOnClose is passed both
			// to the data set and to the dictionary.
			IFileDataSetAccessor<SerializableKeyValuePair<TKey, TItem>> accessor =
				new DataSetAccessorFactory(
					version,
					encoding ?? DefaultEncoding
					)
					.GetDataSet<SerializableKeyValuePair<TKey, TItem>>(path, saveOnClose);

			var mainCollection = new PersistentDictionary<TKey, TItem>(
				lockPolicy ?? DefaultLockPolicy,
				accessor,
				saveOnClose,
				null);

			// Load runs inside the using block, so the AutoLock is disposed even if loading
			// throws.
			using (new AutoLock(mainCollection))
			{
				mainCollection.Load();
			}

			return mainCollection;
		}

		private static Encoding DefaultEncoding
		{
			get { return _defaultEncoding; }
		}

		private static ILockPolicy DefaultLockPolicy
		{
			get { return _defaultLockPolicy; }
		}
	}
}
