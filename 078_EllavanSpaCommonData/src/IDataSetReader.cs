/*
 * Disposable record reader that returns one record per call and has an end-of-data test.
 */
using System;

namespace Ellavan.Spa.Common.Data
{
	public interface IDataSetReader<out T>:IDisposable
	{
		T GetNextRecord();

		bool IsEof();
	}
}
