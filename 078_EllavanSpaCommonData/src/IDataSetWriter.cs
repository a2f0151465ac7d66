/*
 * Disposable writer that appends records one at a time and can flush them.
 */
using System;

namespace Ellavan.Spa.Common.Data
{
	public interface IDataSetWriter<in T>:IDisposable
	{
		void AppendRecord(T record);
		
		void Flush();
	}
}
