/*
 * Two IThreadingModel implementations. MultithreadedModel uses Interlocked operations and creates
 * a new TLock for each CreateLockObject call. SingleThreadedModel does plain reads and writes and
 * hands out one shared NoLockPolicy. In both models, the assign and compare-exchange methods
 * return the previous value, while Increment and Decrement return the new value.
 */
using System.Threading;


namespace Ellavan.Spa.Common
{
	public class MultithreadedModel<TLock> : IThreadingModel
		where TLock : ILockPolicy, new()
	{
		public ILockPolicy CreateLockObject()
		{
			// Each call returns a new lock. Mutual exclusion between calls therefore depends on
			// TLock instances sharing state, as ClassLevelLockPolicy does, while
			// MonitorResourceLock's default constructor does not.
			return new TLock();
		}

		public T AtomicAssign<T>(ref T target, T value)
			where T : class
		{
			return Interlocked.Exchange(ref target, value);
		}

		public long AtomicAssign(ref long target, long value)
		{
			return Interlocked.Exchange(ref target, value);
		}

		public long AtomicRead(ref long location)
		{
			// Interlocked.Read makes a 64-bit read atomic even on 32-bit platforms.
			return Interlocked.Read(ref location);
		}

		public T CompareExchange<T>(ref T location1, T value, T comparand) where T : class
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

	public class SingleThreadedModel : IThreadingModel
	{
		#region Private
		private static readonly ILockPolicy lockPolicy = new NoLockPolicy();
		#endregion Private

		#region IThreadingModel Members

		public ILockPolicy CreateLockObject()
		{
			return SingleThreadedModel.lockPolicy;
		}

		public T AtomicAssign<T>(ref T target, T value)
			where T : class
		{
			return AssignCore(ref target, value);
		}

		public long AtomicAssign(ref long target, long value)
		{
			return AssignCore(ref target, value);
		}

		public long AtomicRead(ref long location)
		{
			return location;
		}

		/// <summary>
		/// For example, with target 5 and value 7, target becomes 7 and 5 is returned, the same as
		/// with Interlocked.Exchange.
		/// </summary>
		public static T AssignCore<T>(ref T target, T value)
		{
			T oldValue = target;
			target = value;
			return oldValue;
		}

		public T CompareExchange<T>(ref T location1, T value, T comparand) where T : class
		{
			T initialValue = location1;

			// References are compared by identity, as Interlocked.CompareExchange does for class
			// types.
			if (ReferenceEquals(location1, comparand))
			{
				location1 = value;
			}
			return initialValue;
		}

		public int CompareExchange(ref int location1, int value, int comparand)
		{
			int initialValue = location1;

			if (location1 == comparand)
			{
				location1 = value;
			}

			return initialValue;
		}

		public int Increment(ref int location)
		{
			// The prefix form returns the updated value, as Interlocked.Increment does.
			return ++location;
		}

		public int Decrement(ref int location)
		{
			return --location;
		}
		#endregion IThreadingModel Members
	}
}
