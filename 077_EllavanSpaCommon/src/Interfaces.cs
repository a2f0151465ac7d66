using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel.Channels;
using Common.Logging;

// The interface half of Ellavan.Spa.Common, written from the classes that implement the
// interfaces and the parts that call them.

namespace Ellavan.Spa.Common
{
	public interface ILockPolicy
	{
		void Lock();

		void Unlock();
	}

	public interface ICasLockPolicy
	{
		bool TryLock();

		bool IsLocked();

		void Unlock();
	}

	public interface IContextLockPolicy<in T>
	{
		void Lock(T context);

		void Unlock(T context);
	}

	public interface IReadWriteLock
	{
		void EnterReadLock();

		void EnterWriteLock();

		void ExitReadLock();

		void ExitWriteLock();
	}

	public interface IThreadingModel
	{
		ILockPolicy CreateLockObject();

		T AtomicAssign<T>(ref T target, T value) where T : class;

		long AtomicAssign(ref long target, long value);

		long AtomicRead(ref long location);

		T CompareExchange<T>(ref T location1, T value, T comparand) where T : class;

		int CompareExchange(ref int location1, int value, int comparand);

		int Increment(ref int location);

		int Decrement(ref int location);
	}

	public interface ICreationPolicy<out T>
	{
		T Create();
	}

	public interface IFactory<T> : ICreationPolicy<T>
	{
		void Delete(T obj);
	}

	public interface IContextCreationPolicy<out T, in TContext>
	{
		T Create(TContext context);
	}

	public interface IContextCreationPolicy<out T, in TContext1, in TContext2>
	{
		T Create(TContext1 context1, TContext2 context2);
	}

	public interface IContextCreationPolicy<out T, in TContext1, in TContext2, in TContext3>
	{
		T Create(TContext1 context1, TContext2 context2, TContext3 context3);
	}

	public interface IContextCreationPolicy<out T, in TContext1, in TContext2, in TContext3, in TContext4>
	{
		T Create(TContext1 context1, TContext2 context2, TContext3 context3, TContext4 context4);
	}

	public interface IContextCreationPolicy<out T, in TContext1, in TContext2, in TContext3, in TContext4, in TContext5>
	{
		T Create(TContext1 context1, TContext2 context2, TContext3 context3, TContext4 context4, TContext5 context5);
	}

	public interface IContextCreationPolicy<out T, in TContext1, in TContext2, in TContext3, in TContext4, in TContext5, in TContext6>
	{
		T Create(TContext1 context1, TContext2 context2, TContext3 context3, TContext4 context4,
		         TContext5 context5, TContext6 context6);
	}

	public interface IContextCreationPolicy<out T, in TContext1, in TContext2, in TContext3, in TContext4, in TContext5, in TContext6, in TContext7>
	{
		T Create(TContext1 context1, TContext2 context2, TContext3 context3, TContext4 context4,
		         TContext5 context5, TContext6 context6, TContext7 context7);
	}

	public interface IContextCreationPolicy<out T, in TContext1, in TContext2, in TContext3, in TContext4, in TContext5, in TContext6, in TContext7, in TContext8>
	{
		T Create(TContext1 context1, TContext2 context2, TContext3 context3, TContext4 context4,
		         TContext5 context5, TContext6 context6, TContext7 context7, TContext8 context8);
	}

	public interface IExpirationPolicy
	{
		bool IsExpired { get; }
	}

	public interface IDictionaryCache<TKey, TValue>
	{
		bool AddOrUpdate(TKey key, TValue value);

		bool AddOrUpdate(TKey key, TValue value, IExpirationPolicy policy);

		int Count { get; }

		bool ContainsKey(TKey key);

		void RemoveExpiredItems();

		bool TryGetValue(TKey key, out TValue value);
	}

	public interface ISetCache<T>
	{
		bool Add(T value);

		bool Add(T value, IExpirationPolicy policy);

		bool Contains(T value);
	}

	public interface ITimeoutProvider
	{
		bool IsTimeoutReached { get; }

		void Restart();

		void Stop();
	}

	public interface IDateTimeProvider
	{
		DateTime UtcNow { get; }

		DateTime Now { get; }
	}

	public interface IDateTimeOffsetProvider
	{
		DateTimeOffset UtcNow { get; }

		DateTimeOffset Now { get; }
	}

	public interface ITaskScheduler
	{
		void Execute(Task task, bool ownTask);

		void Terminate(Task task);
	}

	public interface ITimerTaskScheduler : ITaskScheduler, IDisposable
	{
		TimeSpan StartTime { get; set; }

		bool IsEmpty { get; }

		void RestartScheduledTasks();

		IEnumerable<ResourceWrapper<Task>> ExtractScheduledTasks();

		void RemoveScheduledTasks();

		bool RemoveScheduledTask(Task task);
	}

	public interface IMemoryAllocator
	{
		IntPtr Allocate(int bytes);

		void Deallocate(IntPtr handle);
	}

	public interface ILoggerFactory
	{
		ILog GetLogger<T>();

		ILog GetLogger(Type type);
	}

	public interface IEventLogWriter : IDisposable
	{
		void WriteEvent(long id, int category, EventLogEntryType type, string[] parameters);
	}
}

namespace Ellavan.Spa.Common.Threading
{
	public interface IWaitPolicy
	{
		bool Wait(int millisecondsTimeout);
	}
}

namespace Ellavan.Spa.Common.Provider
{
	public interface IProvider<out T>
	{
		T Get();
	}

	public interface IRefreshableProvider<out T> : IProvider<T>
	{
		void Refresh();
	}
}

namespace Ellavan.Spa.Common.Storage
{
	public interface IContextStorage<C, T>
	{
		T Load(C context);

		void Save(T instance, C context);
	}
}

namespace Ellavan.Spa.Common.Database
{
	public interface ITransaction : IDisposable
	{
		void Commit();

		void Rollback();
	}
}

namespace Ellavan.Spa.Common.Counter
{
	public interface ICounterWithLimit
	{
		bool HasCount { get; }

		bool IsLimitExceeded { get; }

		void Increment();

		void AddCount(int count);

		void Reset();
	}
}

namespace Ellavan.Spa.Common.Services
{
	public interface ICustomErrorHandler
	{
		bool HandleError(Exception exception);

		void ProvideFault(Type serviceType, Type defaultExceptionType, Exception exception, MessageVersion version, ref Message fault);
	}
}

namespace Ellavan.Spa.Common.Holder
{
	public interface IHolder<T> : Ellavan.Spa.Common.Provider.IProvider<T>
	{
		void Set(T value);
	}
}

namespace Ellavan.Spa.Common.Sit.StatusStorage
{
	/// <summary>
	/// The state-in-time collection's status: its warnings and failure go to the health log, and
	/// the run's worst level is kept in the status file.
	/// </summary>
	public interface ICollectStatus
	{
		void NotifyCollectionStarted();

		void NotifyCollectFinished();

		void AddCollectWarning(string warning);

		void AddCollectFailed(string error);
	}
}
