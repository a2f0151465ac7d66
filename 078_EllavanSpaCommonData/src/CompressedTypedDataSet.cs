/*
 * Pairs a typed data set with a zip archive. Reads, appends, end checks and flushes are forwarded
 * to the data set, and both objects are disposed together.
 */
namespace Ellavan.Spa.Common.Data
{
	#region Usings

	using System;

	using Ellavan.Common.Compression;

	#endregion

	public sealed class CompressedTypedDataSet<T> : IDataSetReader<T>, IDisposable, IDataSetWriter<T>
	{
		private readonly ZipArchiveFile _source;
		private readonly TypedDataSet<T> _dataSet;

		public CompressedTypedDataSet(ZipArchiveFile source, TypedDataSet<T> dataSet)
		{
			_source = source;
			_dataSet = dataSet;
		}

		#region Implementation of IDataSetReader

		public T GetNextRecord()
		{
			return _dataSet.GetNextRecord();
		}

		public void AppendRecord(T record)
		{
			_dataSet.AppendRecord(record);
		}

		public bool IsEof()
		{
			return _dataSet.IsEof();
		}

		public void Flush()
		{
			_dataSet.Flush();
		}


		#endregion

		#region Implementation of IDisposable

		public void Dispose()
		{
			// The data set is disposed first and the archive second, so this object owns both
			// resources passed to its constructor.
			_dataSet.Dispose();
			_source.Dispose();
		}

		#endregion
	}
}
