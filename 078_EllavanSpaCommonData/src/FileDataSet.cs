/*
 * Attaches a file name to a navigable data set with long positions and forwards every read, write,
 * navigation, flush and AutoFlush call unchanged to that wrapped set. The wrapped set is owned
 * here. Dispose disposes it once, then clears both the reference and the name, so forwarding calls
 * belong before Dispose or Close. Close reads the name before disposing so it can still return it.
 */
using System;
using System.Globalization;
using Common.Logging;

namespace Ellavan.Spa.Common.Data
{
	/// <summary>
	/// Файловый поток
	/// данных.
	/// </summary>
	/// <typeparam name="T">Тип объекта данных.</typeparam>
	public sealed class FileDataSet<T> : IFileDataSet<T>
	{
		#region ' initialization '

		/// <summary>
		/// Создает экземпляр <see cref="FileDataSet{T}"/>.
		/// </summary>
		/// <param name="fileName">Имя файла.</param>
		/// <param name="dataSet">Поток данных.</param>
		/// <exception cref="ArgumentNullException">Если <paramref name="dataSet"/> - <c>null</c>.</exception>
		public FileDataSet(string fileName, INavigableDataSet<T, long> dataSet)
		{
			// Only the wrapped set is required; fileName is stored unchecked and may be null.
			if (dataSet == null) throw new ArgumentNullException("dataSet");

			_fileName = fileName;
			_dataSet = dataSet;
		}
		#endregion

		#region ' IDispose impelementation '

		/// <inheritdoc/>
		public void Dispose()
		{
			// The flag makes every Dispose or Close after the first do nothing.
			if (!_disposed)
			{
				// Logged before _fileName is cleared so the message still carries the name.
				_logger.DebugFormat(CultureInfo.InvariantCulture, Resources.DisposeDebugFormat, _fileName);

				_dataSet.Dispose();
				_dataSet = null;

				_fileName = null;

				_disposed = true;
			}
		}
		#endregion

		#region ' IReadDataSet implementation '

		/// <inheritdoc/>
		public string GetFileName()
		{
			return _fileName;
		}

		/// <inheritdoc/>
		public T GetNextRecord()
		{
			return _dataSet.GetNextRecord();
		}

		/// <inheritdoc/>
		public bool IsEof()
		{
			return _dataSet.IsEof();
		}
		#endregion

		#region ' IWriteDataSet implementation '

		/// <inheritdoc/>
		public void AppendRecord(T record)
		{
			_dataSet.AppendRecord(record);
		}

		/// <inheritdoc/>
		public void Flush()
		{
			_dataSet.Flush();
		}
		#endregion

		#region ' INavigable implementation '

		/// <inheritdoc/>
		public void MoveToBegin()
		{
			_dataSet.MoveToBegin();
		}

		/// <inheritdoc/>
		public void MoveToEnd()
		{
			_dataSet.MoveToEnd();
		}

		/// <inheritdoc/>
		public string Close()
		{
			// Captured before Dispose, which sets _fileName to null; reading it afterwards would
			// return null.
			var fileName = _fileName;
			Dispose();
			return fileName;
		}
		#endregion

		#region ' INavigable<long> implementation '

		/// <inheritdoc/>
		public long GetPosition()
		{
			return _dataSet.GetPosition();
		}

		/// <inheritdoc/>
		public void SetPosition(long position)
		{
			_dataSet.SetPosition(position);
		}
		#endregion

		#region ' IAutoFlusheable implementation '

		/// <inheritdoc/>
		public bool AutoFlush
		{
			get { return _dataSet.AutoFlush; }

			set { _dataSet.AutoFlush = value; }
		}
		#endregion

		#region ' implementation '

		private static readonly ILog _logger = LogManager.GetCurrentClassLogger();
		private string _fileName;
		private INavigableDataSet<T, long> _dataSet;
		private bool _disposed;
		#endregion
	}
}
