using System;

namespace SCMLib.Streams.Util
{
	/// <summary>
	/// Base for readers that own a resource; subclasses free it in Dispose(bool).
	/// </summary>
	public abstract class DisposableInputConveyer<T>: IDisposableInputConveyer<T>
	{
		public abstract T Read();

		protected abstract void Dispose(bool disposing);

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
