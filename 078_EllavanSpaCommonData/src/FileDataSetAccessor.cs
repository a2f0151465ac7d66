/*
 * Manages one header-prefixed file of records, keeping the path, encoding, default header,
 * serializers, factory and traits given at construction and passing them to DataSetUtils on each
 * create or open. Every opener wraps the new FileDataSet in a resource wrapper inside a using
 * block and returns it through Detach, writers first being moved to the end. With the temp flag
 * set, creation passes that flag on, and the read and open-or-create paths first call
 * MoveDataSetFromTemp to bring a temp file to the real name. The generic interface methods only
 * forward to the file-named ones.
 */
using System;
using System.Text;
using Common.Logging;

namespace Ellavan.Spa.Common.Data
{
	/// <summary>
	/// Файловый доступ к объектам данных.
	/// </summary>
	/// <typeparam name="T">Тип объекта данных.</typeparam>
	/// <typeparam name="THeader">Тип заголовка файла содержащего объекты данных.</typeparam>
	public class FileDataSetAccessor<T, THeader> : IFileDataSetAccessor<T>
		where THeader : class
	{
		/// <summary>
		/// Создает экземпляр <see cref="FileDataSetAccessor{T,THeader}"/>.
		/// </summary>
		/// <param name="fileName">Имя файла.</param>
		/// <param name="encoding">Кодировка текстового представления объекта данных.</param>
		/// <param name="defaultHeader">Заголовок файла по умолчанию.</param>
		/// <param name="headerSerializer">Сериализатор заголовка.</param>
		/// <param name="factory">Фабрика потока данных.</param>
		/// <param name="traits">Черты потока данных.</param>
		/// <param name="isCreateByTemp">Создавать новый файл во временном каталоге.</param>
		/// <exception cref="ArgumentNullException">Если <paramref name="fileName"/> - <c>null</c>.</exception>
		/// <exception cref="ArgumentNullException">Если <paramref name="encoding"/> - <c>null</c>.</exception>
		/// <exception cref="ArgumentNullException">Если <paramref name="headerSerializer"/> - <c>null</c>.</exception>
		/// <exception cref="ArgumentNullException">Если <paramref name="factory"/> - <c>null</c>.</exception>
		public FileDataSetAccessor(
			string fileName,
			Encoding encoding,
			THeader defaultHeader,
			IObjectSerializer<THeader> headerSerializer,
			IDataSetFactory<T, THeader> factory,
			DataSetTraits traits,
			bool isCreateByTemp = false)
		{
			// defaultHeader and traits are not checked; a null header reaches DataSetUtils as is.
			if (fileName == null) throw new ArgumentNullException("fileName");
			if (encoding == null) throw new ArgumentNullException("encoding");
			if (headerSerializer == null) throw new ArgumentNullException("headerSerializer");
			if (factory == null) throw new ArgumentNullException("factory");

			_fileName = fileName;
			_encoding = encoding;
			_headerSerializer = headerSerializer;
			_factory = factory;
			_defaultHeader = defaultHeader;
			_traits = traits;
			_isCreateByTemp = isCreateByTemp;
		}

		#region ' IFileDataSetAccessor interface '

		/// <inheritdoc/>
		public IFileDataSetWriter<T> CreateFile()
		{
			// The temp flag is passed only on creation; OpenFileForRead and OpenOrCreateFile do
			// the matching move from the temp name.
			using (var dataSet = WrappersHelper.CreateResourceWrapper(DataSetUtils.CreateDataSet(
				_fileName,
				_encoding,
				_defaultHeader,
				_headerSerializer,
				_factory,
				_traits,
				_isCreateByTemp), true))
			{
				// Positions the new writer after any existing records so appends go to the end.
				dataSet.Get().MoveToEnd();

				return dataSet.Detach();
			}
		}

		/// <inheritdoc/>
		public IDataSetWriter<T> Create()
		{
			return CreateFile();
		}

		/// <inheritdoc/>
		public IFileDataSetWriter<T> OpenFileForWrite()
		{
			// No temp move happens before this open, unlike the read and open-or-create paths.
			using (var dataSet = OpenDataSet(System.IO.FileAccess.ReadWrite))
			{
				dataSet.Get().MoveToEnd();

				return dataSet.Detach();
			}
		}

		/// <inheritdoc/>
		public IDataSetWriter<T> OpenWriter()
		{
			return OpenFileForWrite();
		}

		/// <inheritdoc/>
		public IFileDataSetReader<T> OpenFileForRead()
		{
			// Runs before opening so a file still under its temp name is at _fileName when
			// DataSetUtils opens it.
			if (_isCreateByTemp) MoveDataSetFromTemp();

			// No MoveToBegin is called; the reader starts wherever DataSetUtils.OpenDataSet leaves
			// it.
			return OpenDataSet(System.IO.FileAccess.Read).Detach();
		}

		/// <inheritdoc/>
		public IFileDataSet<T> OpenOrCreateFile()
		{
			if (_isCreateByTemp) MoveDataSetFromTemp();

			// _defaultHeader is used only if the file has to be created.
			return OpenOrCreateDataSet(_defaultHeader, System.IO.FileAccess.ReadWrite).Detach();
		}

		/// <inheritdoc/>
		public IDataSetReader<T> OpenReader()
		{
			return OpenFileForRead();
		}

		/// <inheritdoc/>
		public bool Exists
		{
			// Checks only _fileName itself, not the temp or deleted-marker names.
			get { return System.IO.File.Exists(_fileName); }
		}

		/// <inheritdoc/>
		public void Delete()
		{
			if (Exists)
			{
				_logger.Trace(m => m(Resources.DeleteFileTraceFormat, _fileName));

				Exception error = null;

				try
				{
					System.IO.File.Delete(_fileName);
				}
				catch (Exception ex)
				{
					// The assignment inside the call hands the exception to the logger; the bare
					// throw then rethrows it with its stack intact.
					_logger.Debug(m => m(Resources.FailDeleteFileDebugFormat, _fileName), error = ex);

					throw;
				}
			}
		}

		/// <inheritdoc/>
		public void Move(string path)
		{
			// Only the file-name part of _fileName is kept, so "data/a.dat" with path "archive"
			// gives "archive/a.dat". _fileName itself is not updated, so later calls still use the
			// old path.
			string fileName = System.IO.Path.Combine(path, System.IO.Path.GetFileName(_fileName));

			_logger.Trace(m => m(Resources.MoveFileFormat, _fileName, fileName));

			// File.Move throws if the target file already exists.
			System.IO.File.Move(_fileName, fileName);
		}

		/// <inheritdoc/>
		public string GetFileName()
		{
			return _fileName;
		}

		#endregion

		#region ' INavigableDataSetAccessor<T,TPosition> interface '

		/// <inheritdoc/>
		public INavigableDataSetWriter<T, long> CreateNavigable()
		{
			return CreateFile();
		}

		/// <inheritdoc/>
		public INavigableDataSetWriter<T, long> OpenNavigableWriter()
		{
			return OpenFileForWrite();
		}

		/// <inheritdoc/>
		public INavigableDataSetReader<T, long> OpenNavigableReader()
		{
			return OpenFileForRead();
		}

		/// <inheritdoc/>
		public INavigableDataSet<T, long> OpenOrCreateNavigable()
		{
			return OpenOrCreateFile();
		}
		#endregion

		#region ' implementation '

		private ResourceWrapper<FileDataSet<T>> OpenDataSet(System.IO.FileAccess access)
		{
			return WrappersHelper.CreateResourceWrapper(DataSetUtils.OpenDataSet(_fileName, _encoding, access, _headerSerializer, _factory, _traits), true);
		}

		private ResourceWrapper<FileDataSet<T>> OpenOrCreateDataSet(THeader defaultHeader, System.IO.FileAccess access)
		{
			return WrappersHelper.CreateResourceWrapper(DataSetUtils.OpenOrCreateDataSet(_fileName, _encoding, access, defaultHeader, _headerSerializer, _factory, _traits), true);
		}

		private void MoveDataSetFromTemp()
		{
			// For _fileName "x.dat" this is "x.dat" followed by Resources.TempFileExtension. The
			// temp file is moved only when no file exists at _fileName; otherwise it is left in
			// place.
			var newDataSetFile = string.Concat(_fileName, Resources.TempFileExtension);
			if (System.IO.File.Exists(newDataSetFile))
			{
				if (!System.IO.File.Exists(_fileName))
				{
					System.IO.File.Move(newDataSetFile, _fileName);
				}
			}

			// The marker name is _fileName, then the deleted postfix, then the temp extension; it
			// is removed whether or not a move happened above.
			var deleteFileName = string.Concat(_fileName, Resources.TempFileDeletedPostfix, Resources.TempFileExtension);
			if (System.IO.File.Exists(deleteFileName))
			{
				System.IO.File.Delete(deleteFileName);
			}
		}
		#endregion

		private static readonly ILog _logger = LogManager.GetCurrentClassLogger();
		private readonly string _fileName;
		private readonly Encoding _encoding;
		private readonly THeader _defaultHeader;
		private readonly IObjectSerializer<THeader> _headerSerializer;
		private readonly IDataSetFactory<T, THeader> _factory;
		private readonly DataSetTraits _traits;
		private readonly bool _isCreateByTemp;
	}
}
