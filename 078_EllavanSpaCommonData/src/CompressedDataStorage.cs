/*
 * Stores data sets as entries of one zip archive on disk and hands them out as accessors keyed by
 * entry name. GetDataAccessors returns a lazy sequence that opens the archive only when it is
 * enumerated and keeps the entries that match a file template. GetDataAccessor looks up one entry
 * by path and passes the archive's file name, not the open archive, to a compressed accessor.
 * AddFileToStorage writes a file into the archive under its bare name. Create and Delete manage
 * the archive file itself, and MoveTo renames it so that later calls use the new path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Common.Logging;
using Ellavan.Common.Compression;

namespace Ellavan.Spa.Common.Data
{
	#region Usings

	#endregion

	public class CompressedDataStorage : IDataStorage<string, long>
	{
		/// <summary>
		/// Shared by every accessor this storage produces, both the single-entry ones and those
		/// yielded during enumeration.
		/// </summary>
		private readonly DataSetAccessorFactory _dataSetAccessorFactory;

		private IKeyConverter<string> _keyConverter;

		/// <summary>
		/// Not readonly because MoveTo replaces it. Methods read it at call time, while accessors
		/// already created keep the old path string they were given.
		/// </summary>
		private string _zipFileName;

		private static readonly ILog Logger = LogManager.GetCurrentClassLogger();

		public CompressedDataStorage(string fileName, DataSetAccessorFactory dataSetAccessorFactory)
		{
			_zipFileName = fileName;
			_dataSetAccessorFactory = dataSetAccessorFactory;
			// The converter is fixed here; the private setter leaves no other way to replace it.
			KeyConverter = new LocalKeyConverter();
		}

		public IEnumerable<DataStorageItem<string, T, long>> GetDataAccessors<T>(
			FileSystemObjectNameGenerator.FileParameters fileTemplate,
			IObjectSerializer<T> serializer,
			DataSetTraits traits)
		{
			// Nothing is opened here: each enumeration of the returned object reopens the archive
			// and lists the entries present at that moment.
			return new DataStorageItems<T>(this, fileTemplate, serializer, traits);
		}

		public DataStorageItem<string, T, long> GetDataAccessor<T>(
			string relatedFilePath,
			IObjectSerializer<T> serializer,
			DataSetTraits traits)
		{
			// The archive is opened only to confirm that the entry exists. The accessor receives
			// the file and entry names, so it does not depend on this instance, which is disposed
			// at the end of the block.
			using (var wrapper = WrappersHelper.CreateResourceWrapper(new ZipArchiveFile(_zipFileName), true))
			{
				ZipArchiveEntry item = ZipUtils.GetFileEntry(wrapper.Get(), relatedFilePath);
				if (item == null)
				{
					throw new ArgumentException(Messages.ArgumentExceptionMsg, "relatedFilePath");
				}

				// DataSetTraits is a struct, so this is a copy, and setting the flag leaves the
				// caller's value unchanged.
				DataSetTraits preparedTraits = traits;
				preparedTraits.NavigateToForwardByUsingRead = true;
				// The item is keyed by the entry's Name as found in the archive, not by the
				// relatedFilePath argument.
				return
					new DataStorageItem<string, T, long>(
						item.Name,
						new CompressedNavigableDataSetAccessor<T>(_zipFileName, item.Name, _dataSetAccessorFactory, serializer, preparedTraits));
			}
		}

		public void AddFileToStorage(string file, bool move)
		{
			// Both placeholders receive the same file argument.
			Logger.DebugFormat(
				CultureInfo.InvariantCulture, "AddFileToStorage. FullFile = {0}, RelatedFile = {1}", file, file);

			// Only the last path segment becomes the entry name: "C:\data\a.csv" gives "a.csv",
			// while a path ending in a separator gives an empty name and is rejected.
			string entryName = Path.GetFileName(file);

			if (string.IsNullOrEmpty(entryName))
			{
				throw new ArgumentException(Messages.ArgumentExceptionMsg1, "file");
			}

			string cleanedName = ZipArchiveEntry.CleanEntryName(entryName);
			// Names that CleanEntryName would alter are rejected, so the stored entry name differs
			// from the file name at most in letter case.
			if (string.Compare(entryName, cleanedName, StringComparison.OrdinalIgnoreCase) != 0)
			{
				throw new ArgumentException(Messages.ArgumentExceptionMsg2, "file");
			}

			using (ResourceWrapper<ZipArchiveStream> archiveStream = ZipUtils.OpenZipOutputStream(_zipFileName))
			{
				ZipUtils.AddFileToZip(file, cleanedName, archiveStream.Get());

				// The source is deleted only after AddFileToZip returns, so if adding throws, the
				// file is kept.
				if (move)
				{
					FileUtils.DeleteFile(file, true);
				}
			}
		}

		public void Create()
		{
			// The parent directory must exist before the zip can be created; CreateDirectory does
			// nothing if it is already there.
			Directory.CreateDirectory(Path.GetDirectoryName(_zipFileName));
			ZipUtils.CreateZip(_zipFileName);
		}

		public void Delete()
		{
			// Deleting a storage whose archive is absent does nothing.
			if (Exists) { FileUtils.DeleteFile(_zipFileName, true); }
		}

		public bool Exists
		{
			get { return File.Exists(_zipFileName); }
		}

		public string GetFileName()
		{
			return _zipFileName;
		}

		public void MoveTo(string newFileName)
		{
			// The field changes only after File.Move succeeds, so a failed move leaves the storage
			// pointing at the original file.
			File.Move(_zipFileName, newFileName);
			_zipFileName = newFileName;
		}

		public void Accept(IDataStorageVisitor visitor)
		{
			if (visitor == null) { throw new ArgumentNullException("visitor"); }

			visitor.Visit(this);
		}

		public IKeyConverter<string> KeyConverter
		{
			get { return _keyConverter; }
			private set { _keyConverter = value; }
		}

		private static IEnumerable<ZipArchiveEntry> GetEntries(
			ZipArchiveFile archive,
			FileSystemObjectNameGenerator.FileParameters fileTemplate,
			SearchOption searchOption)
		{
			if (fileTemplate == null) { throw new ArgumentNullException("fileTemplate"); }

			// ToList materializes the matches, so the caller iterates a fixed list rather than
			// re-running the filter against the archive.
			return archive.GetEntries().Where(entry => IsEntryMatched(fileTemplate, entry)).ToList();
		}

		private static bool IsEntryMatched(FileSystemObjectNameGenerator.FileParameters fileTemplate, ZipArchiveEntry entry)
		{
			// Directory entries never match, whatever the template.
			if (entry.IsDirectory) { return false; }

			return fileTemplate.IsFileMatched(entry.Name, StringComparison.OrdinalIgnoreCase);
		}

		#region Inner members

		#region Nested types: DataStorageItems

		/// <summary>
		/// Holds the parent rather than a file name, so each enumeration reads the parent's current
		/// path and factory.
		/// </summary>
		private sealed class DataStorageItems<T> : IEnumerable<DataStorageItem<string, T, long>>
		{
			private readonly CompressedDataStorage _parent;
			private readonly FileSystemObjectNameGenerator.FileParameters _fileTemplate;
			private readonly IObjectSerializer<T> _serializer;
			private readonly DataSetTraits _traits;

			public DataStorageItems(
				CompressedDataStorage parent,
				FileSystemObjectNameGenerator.FileParameters fileTemplate,
				IObjectSerializer<T> serializer,
				DataSetTraits traits)
			{
				_parent = parent;
				_fileTemplate = fileTemplate;
				_serializer = serializer;
				_traits = traits;
			}

			#region Implementation of IEnumerable

			IEnumerator<DataStorageItem<string, T, long>> IEnumerable<DataStorageItem<string, T, long>>.GetEnumerator()
			{
				// The archive stays open for the whole loop because every yielded item is built
				// from wrapper.Get(). The wrapper is disposed when the loop ends or when the
				// enumerator is disposed early, as foreach does on break.
				using (var wrapper = WrappersHelper.CreateResourceWrapper(new ZipArchiveFile(_parent._zipFileName), true))
				{
					IEnumerable<ZipArchiveEntry> entries = GetEntries(
						wrapper.Get(),
						_fileTemplate,
						SearchOption.TopDirectoryOnly);

					foreach (ZipArchiveEntry file in entries)
					{
						yield return
							new DataStorageItem<string, T, long>(
								file.Name,
								_parent._dataSetAccessorFactory.GetCompressedDataSet(
									wrapper.Get(),
									file.Name,
									_serializer,
									_traits));
					}
				}
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				// The non-generic enumerator delegates to the generic one, so both iterate
				// identically.
				return ((IEnumerable<DataStorageItem<string, T, long>>)this).GetEnumerator();
			}

			#endregion
		}

		#endregion

		#region Nested types: LocalKeyConverter

		private sealed class LocalKeyConverter : IKeyConverter<string>
		{
			#region IKeyConverter Members

			public string GetFileName(string related, string fileNameKey)
			{
				// Joins the related directory with the key; for example ("data", "a.csv") gives
				// "data\a.csv" on Windows.
				return Path.Combine(related, fileNameKey);
			}

			#endregion
		}

		#endregion

		#endregion
	}
}
