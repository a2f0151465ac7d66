/*
 * Counts references with interlocked updates and runs HandleRelease when the count drops back to
 * zero. After that, both AddReference and ReleaseReference throw InvalidOperationException.
 */
using System.Threading;

namespace Ellavan.Spa.Common
{
	public abstract class ReferenceCountable
	{
		private int count;
		private bool released;

		protected abstract void HandleRelease();

		public void AddReference()
		{
			ThrowIfReleased();
			Interlocked.Increment(ref count);
		}

		public void ReleaseReference()
		{
			ThrowIfReleased();
			if (Interlocked.Decrement(ref count) == 0)
			{
				Release();
			}
		}

		private void Release()
		{
			try
			{
				HandleRelease();
			}
			finally
			{
				// Set even if HandleRelease throws, so the release is never attempted twice.
				released = true;
			}
		}

		private void ThrowIfReleased()
		{
			if (released)
			{
				throw new System.InvalidOperationException("Reference countable object already released");
			}
		}
	}
}
