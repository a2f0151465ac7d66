/*
 * Provides the threading model with real atomicity: each operation forwards to Interlocked. Lock
 * objects come from the TLock type argument, so the locking strategy is picked by type, such as a
 * Monitor-based or no-op policy.
 */
namespace Ellavan.UAVR.ServerLib
{
	using System.Threading;

	public class MultithreadedModel<TLock> : IThreadingModel where TLock : ILockPolicy, new() 
	{
		public ILockPolicy CreateLockObject()
		{
			return new TLock();
		}

		/// <summary>
		/// Returns the value target held before the swap, not the new value.
		/// </summary>
		public T AtomicAssign<T>(ref T target, T value) where T : class
		{
			return(Interlocked.Exchange(ref target, value));
		}

		public long AtomicAssign(ref long target, long value)
		{
			return Interlocked.Exchange(ref target, value);
		}

		public long AtomicRead(ref long location)
		{
			return Interlocked.Read(ref location);
		}

		public T CompareExchange<T>(ref T location1, T value, T comparand) where T: class
		{
			return Interlocked.CompareExchange(ref location1, value, comparand);
		}

		public int CompareExchange(ref int location1, int value, int comparand)
		{
			return Interlocked.CompareExchange(ref location1, value, comparand);
		}

		public int Increment(ref int location)
		{
			return Interlocked.Increment(ref location);
		}

		public int Decrement(ref int location)
		{
			return Interlocked.Decrement(ref location);
		}
	}
}
