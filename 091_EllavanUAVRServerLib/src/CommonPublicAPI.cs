/*
 * Provides a restartable timeout clock and a set of static helpers for the server library.
 * TimeoutHelper stores its start time as a UTC file-time long and reads and writes it through the
 * threading model's atomic calls, so a timer restarted on one thread can be checked on another;
 * the value 0 means stopped. Utils gathers small helpers: dictionary lookup that throws, disposal
 * strategies, stream creation, and lock wrappers that run a delegate between an enter and an exit
 * call. It also builds bit masks and picks a copy strategy.
 */
namespace Ellavan.UAVR.ServerLib
{
    /// <summary>
    /// A new instance reports expired until Restart is first called, because m_globalStartTime
    /// starts at 0.
    /// </summary>
    public class TimeoutHelper<TThreadingModel> : ITimeoutProvider, IExpirationPolicy
      where TThreadingModel : IThreadingModel, new()
    {
        /// <summary>
        /// Holds the UtcNow.ToFileTimeUtc() value set by Restart, or 0 after construction or Stop.
        /// </summary>
        private long m_globalStartTime;

        private readonly IThreadingModel m_threadingModel;

        private readonly IDateTimeProvider m_timeProvider;

        private readonly System.TimeSpan m_expiredPeriod;

        public TimeoutHelper(System.TimeSpan expiredPeriod, IDateTimeProvider timeProvider)
        {
            if (timeProvider == null)
            {
                throw new System.ArgumentNullException("timeProvider");
            }
            // Each instance creates its own threading model through the new() constraint.
            this.m_threadingModel = new TThreadingModel();
            this.m_expiredPeriod  = expiredPeriod;
            this.m_timeProvider   = timeProvider;
        }

        public bool IsExpired
        {
            get
            {
                return this.IsTimeoutReached;
            }
        }

        public bool IsTimeoutReached
        {
            get
            {
                long atomicTimeMarker = this.m_threadingModel.AtomicRead(ref this.m_globalStartTime
                );
                // A stopped or never-started timer counts as timed out.
                if (0L == atomicTimeMarker)
                {
                    return true;
                }
                System.DateTime       utcNow            = this.m_timeProvider.UtcNow;
                System.DateTime       dateTime          = System.DateTime.FromFileTimeUtc(atomicTimeMarker);
                System.TimeSpan       timeoutEarly      = utcNow - dateTime;
                // The comparison is strict. With a 30 s period restarted at T, a check at exactly
                // T+30 s returns false and a check at T+31 s returns true.
                return timeoutEarly > this.m_expiredPeriod;
            }
        }

        public void Restart()
        {
            long newTimeMarker = this.GetNewTimeMarker();
            // The new start time is published atomically, so readers of IsTimeoutReached see
            // either the old marker or the new one.
            this.m_threadingModel.AtomicAssign(ref this.m_globalStartTime, newTimeMarker);
        }

        public void Stop()
        {
            // Writing 0 makes IsTimeoutReached and IsExpired return true at once.
            this.m_threadingModel.AtomicAssign(ref this.m_globalStartTime, 0L);
        }

        private long GetNewTimeMarker()
        {
            return this.m_timeProvider.UtcNow.ToFileTimeUtc();
        }
    }
    public static partial class Utils
    {
        public static TValue GetKeyValue<TKey, TValue>(System.Collections.Generic.IDictionary<TKey, TValue> map, TKey key, string keyNotFoundMsg)
        {
            if (map == null)
            {
                throw new System.ArgumentNullException("map");
            }
            // keyNotFoundMsg is passed as the exception's only argument when the key is missing.
            if (!map.TryGetValue(key, out var value))
            {
                throw new System.ArgumentOutOfRangeException(keyNotFoundMsg);
            }
            return value;
        }

        public static void Swap<T>(ref T lhs, ref T rhs)
        {
            T val = lhs;
            lhs = rhs;
            rhs = val;
        }

        public static TResult SafeCast<TResult>(TResult source)
        {
            TResult val = source;
            return val;
        }

        public static string GetAssemblyFileName(System.Reflection.Assembly assembly)
        {
            if (assembly == null)
            {
                throw new System.ArgumentNullException("assembly");
            }
            System.UriBuilder uriBuilder = new System.UriBuilder(assembly.CodeBase);
            // UriBuilder.Path keeps percent-escapes such as %20, so they are decoded back into
            // plain characters here.
            return System.Uri.UnescapeDataString(uriBuilder.Path);
        }

        public static string GetAssemblyDirectoryName(System.Reflection.Assembly assembly)
        {
            return System.IO.Path.GetDirectoryName(Ellavan.UAVR.ServerLib.Utils.GetAssemblyFileName(assembly));

        }

        /// <summary>
        /// Objects that are not IDisposable are ignored. Disposable ones are disposed only when
        /// disposing is true.
        /// </summary>
        public static void DisposeManagedResourceIfNeeded(object source, bool disposing)
        {
            if (source == null)
            {
                throw new System.ArgumentNullException("source");
            }
            if (source is System.IDisposable)
            {
                System.IDisposable disposable = source as System.IDisposable;
                Ellavan.UAVR.ServerLib.Utils.DisposeManagedResource(disposable, disposing);
            }
        }

        /// <summary>
        /// Has the same signature as DisposeManagedResourceIfNeeded, so either one fits the same
        /// delegate type.
        /// </summary>
        public static void NoDisposeStrategy(object source, bool disposing)
        {
        }

        public static void DisposeManagedResource(System.IDisposable obj, bool disposing)
        {
            if (obj == null)
            {
                throw new System.ArgumentNullException("obj");
            }
            if (disposing)
            {
                obj.Dispose();
            }
        }

        public static System.IO.Stream CreateStreamFromString(string str, System.Text.Encoding encoding)
        {
            if (encoding == null)
            {
                throw new System.ArgumentNullException("encoding");
            }
            // The returned MemoryStream wraps the encoded bytes, positioned at 0. The caller owns
            // it and should dispose it.
            return new System.IO.MemoryStream(encoding.GetBytes(str));
        }

        /// <summary>
        /// On success the caller still owns obj. If action throws, obj is disposed and the original
        /// exception is rethrown with its stack intact.
        /// </summary>
        public static void ExecuteExceptionSafeOperation<T>(T obj, System.Action<T> action)
          where T : System.IDisposable
        {
            if (action == null)
            {
                throw new System.ArgumentNullException("action");
            }
            try
            {
                action(obj);
            }
            catch
            {
                obj.Dispose();
                throw;
            }
        }

        private static T InternalEntryPoint<T>(
          System.Func<T> function,
          System.Action  prologue,
          System.Action  epilogue)
        {
            T local = default(T);
            // The prologue runs outside the try, so if it throws, the epilogue is not called. Once
            // the prologue has succeeded, the epilogue runs even when function throws.
            prologue();
            try
            {
                T local2 = function();
                local = local2;
            }
            finally
            {
                epilogue();
            }
            return local;
        }

        public static void ExecuteWithReadLock(this IReadWriteLock lockObj, System.Action action)
        {
            // Hands the action to InternalEntryPoint with EnterReadLock as the prologue and
            // ExitReadLock as the epilogue.
            Ellavan.UAVR.ServerLib.Utils.InternalEntryPoint(action, new System.Action(lockObj.EnterReadLock), new System.Action(lockObj.ExitReadLock));
        }

        public static void ExecuteWithWriteLock(this IReadWriteLock lockObj, System.Action action)
        {
            Ellavan.UAVR.ServerLib.Utils.InternalEntryPoint(action, new System.Action(lockObj.EnterWriteLock), new System.Action(lockObj.ExitWriteLock));
        }

        public static void ExecuteWithLock(this ILockPolicy lockObj, System.Action action)
        {
            Ellavan.UAVR.ServerLib.Utils.InternalEntryPoint(action, new System.Action(lockObj.Lock), new System.Action(lockObj.Unlock));
        }

        public static uint BuildMask<T>(T value, params T[] otherValues)
          where T : System.IConvertible
        {
            if (otherValues == null)
            {
                throw new System.ArgumentNullException("otherValues");
            }
            // Each value is converted with a null format provider and ORed in. For flag values 1,
            // 2 and 4 the result is 7. Converting a negative number to uint throws
            // OverflowException.
            uint num = value.ToUInt32(null);
            foreach (T otherValue in otherValues)
            {
                num |= otherValue.ToUInt32(null);
            }
            return num;
        }

        public static System.Func<T, T> GetCopyStrategy<T>(bool copyReference) where T : ICloneable<T>
        {
            // Chooses between the two CreateStrategy methods; the caller applies the returned
            // delegate to each item it copies.
            if (copyReference)
            {
                return Ellavan.UAVR.ServerLib.CreateStrategy.CreateNoCopy<T>;
            }
            return Ellavan.UAVR.ServerLib.CreateStrategy.CreateClone<T>;
        }
    }
}
