/*
 * Reads a data set stored as a single entry inside a zip archive, through a reader that can seek
 * by long positions. Nothing is opened at construction; each call opens the archive again from its
 * path. OpenNavigableReader asks the DataSetAccessorFactory for an accessor over the named entry
 * and returns a nested reader that holds both the open archive and the inner reader. That reader
 * forwards every navigation call to the inner reader, and its Dispose closes the inner reader
 * first and then the archive.
 */
using System;
using Ellavan.Common.Compression;
using Ellavan.Spa.Common;

namespace Ellavan.Spa.Common.Data
{
	internal sealed class CompressedNavigableDataSetAccessor<T> : INavigableDataSetAccessor<T, long>, IDataSetAccessor<T>
	{
		public CompressedNavigableDataSetAccessor
			(
			string archiveFilePath,
			string entryFilePath,
			DataSetAccessorFactory dataSetAccessorFactory,
			IObjectSerializer<T> objectSerializer,
			DataSetTraits traits
			)
		{
			_archiveFilePath = archiveFilePath;
			_entryFilePath = entryFilePath;
			_dataSetAccessorFactory = dataSetAccessorFactory;
			_objectSerializer = objectSerializer;
			_traits = traits;
		}

		//
		// IDataSetAccessor<>
		//
		#region IDataSetAccessor<>

		public IDataSetWriter<T> Create()
		{
			throw new NotImplementedException();
		}

		public IDataSetWriter<T> OpenWriter()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// The plain reader is the navigable reader, so it also keeps the archive open until it is
		/// disposed.
		/// </summary>
		public IDataSetReader<T> OpenReader()
		{
			return OpenNavigableReader();
		}

		#endregion

		//
		// INavigableDataSetAccessor<>
		//
		#region INavigableDataSetAccessor<>

		public INavigableDataSetWriter<T, long> CreateNavigable()
		{
			throw new NotImplementedException();
		}

		public INavigableDataSetWriter<T, long> OpenNavigableWriter()
		{
			throw new NotImplementedException();
		}

		public INavigableDataSet<T, long> OpenOrCreateNavigable()
		{
			throw new NotImplementedException();
		}

		public INavigableDataSetReader<T, long> OpenNavigableReader()
		{
			// The archive must stay open for the reader's whole lifetime: it is detached from the
			// wrapper and handed to the returned reader, whose Dispose closes it.
			using (var archive = WrappersHelper.CreateResourceWrapper(CreateZipArchive(), true))
			{
				// The accessor reads the entry at _entryFilePath inside the open archive, decoding
				// records with the given serializer and traits.
				var dataAccessor = _dataSetAccessorFactory.GetCompressedDataSet(archive.Get(), _entryFilePath, _objectSerializer, _traits);

				return new CompressedNavigableDataSetReader(archive.Detach(), dataAccessor.OpenNavigableReader());
			}
		}

		#endregion

		//
		// Properties
		//
		#region Properties

		public Boolean Exists 
		{
			get
			{
				// Opened and closed on every read, so the answer reflects the archive at that
				// moment; an archive without the entry gives false.
				using (var archive = CreateZipArchive())
				{
					return ZipUtils.GetFileEntry(archive, _entryFilePath) != null;
				}
			}
		}

		#endregion

		public void Delete()
		{
			throw new NotImplementedException();
		}

		//
		// Privates
		//
		#region Privates

		private ZipArchiveFile CreateZipArchive()
		{
			return new ZipArchiveFile(_archiveFilePath);
		}

		/// <summary>
		/// Positions come straight from the inner reader, so values from GetPosition are only
		/// meaningful for SetPosition on a reader over the same entry.
		/// </summary>
		private sealed class CompressedNavigableDataSetReader : CompressedNavigableDataSetReaderBase, INavigableDataSetReader<T, long>
		{
			public CompressedNavigableDataSetReader(ZipArchiveFile archive, INavigableDataSetReader<T, long> dataReader)
				: base(archive)
			{
				_dataReader = dataReader;
			}

			public T GetNextRecord()
			{
				return _dataReader.GetNextRecord();
			}

			public Boolean IsEof()
			{
				return _dataReader.IsEof();
			}

			public Int64 GetPosition()
			{
				return _dataReader.GetPosition();
			}

			public void SetPosition(Int64 position)
			{
				_dataReader.SetPosition(position);
			}

			public void MoveToBegin()
			{
				_dataReader.MoveToBegin();
			}

			public void MoveToEnd()
			{
				_dataReader.MoveToEnd();
			}

			/// <summary>
			/// The inner reader is disposed before the base closes the archive it reads from.
			/// </summary>
			protected override void DisposeCore(Boolean disposing)
			{
				if (disposing)
					_dataReader.Dispose();

				base.DisposeCore(disposing);
			}

			private readonly INavigableDataSetReader<T, long> _dataReader;
		}
		
		/// <summary>
		/// Owns the zip archive and closes it only when disposing is true.
		/// </summary>
		private class CompressedNavigableDataSetReaderBase : IDisposable
		{
			protected CompressedNavigableDataSetReaderBase(ZipArchiveFile archive)
			{
				_archive = archive;
			}

			public void Dispose()
			{
				DisposeCore(true);
				GC.SuppressFinalize(this);
			}

			protected virtual void DisposeCore(Boolean disposing)
			{
				if (disposing)
					_archive.Dispose();
			}

			private readonly ZipArchiveFile _archive;
		}

		#endregion

		/// <summary>
		/// Captured at construction and used for every archive opening; no file is touched until a
		/// method runs.
		/// </summary>
		private readonly String _archiveFilePath;
		private readonly String _entryFilePath;
		private readonly DataSetAccessorFactory _dataSetAccessorFactory;
		private readonly IObjectSerializer<T> _objectSerializer;
		private readonly DataSetTraits _traits;
	}
}
