/*
 * Static helpers: dictionary lookup with a custom error, disposal helpers, lock-scoped execution
 * for IReadWriteLock and ILockPolicy, and thin wrappers over native calls for debug output,
 * multi-object waits and handle duplication. The (object or IDisposable, bool disposing) helpers
 * match the Action<T, bool> release delegate that CustomResourceWrapper takes. Every lock helper
 * goes through the private ExecuteAction pair. Native failures become a Win32Exception or go to
 * Validation.ThrowLastError.
 */
namespace Ellavan.Spa.Common
{
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using global::Common.Logging;
    using System.Text;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using Microsoft.Win32.SafeHandles;

    public static class Utils
    {
        private static readonly ILog logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The single-string ArgumentOutOfRangeException constructor takes keyNotFoundMessage as
        /// its parameter name.
        /// </summary>
        public static TValue GetKeyValue<TKey, TValue>(this IDictionary<TKey, TValue> map, TKey key, string keyNotFoundMessage)
        {
            if (map == null)
            {
                throw new ArgumentNullException("map");
            }

            TValue result;

            if (!map.TryGetValue(key, out result))
            {
                throw new ArgumentOutOfRangeException(keyNotFoundMessage);
            }

            return result;
        }

        public static void Swap<T>(ref T lhs, ref T rhs)
        {
            T temp = lhs;
            lhs = rhs;
            rhs = temp;
        }

        public static TResult SafeCast<TResult>(TResult source)
        {
            // This function works via automatic type inference, parameter passed to help to compiler
            return source;
        }

        public static string GetAssemblyFileName(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            // UriBuilder.Path keeps percent escapes such as %20, and UnescapeDataString turns them
            // back into the characters they encode.
            var builder = new UriBuilder(assembly.CodeBase);
            return Uri.UnescapeDataString(builder.Path);
        }

        public static string GetAssemblyDirectoryName(Assembly assembly)
        {
            var assemblyFilePath = GetAssemblyFileName(assembly);
            return Path.GetDirectoryName(assemblyFilePath);
        }

        public static int GetLastWin32Error()
        {
            return Marshal.GetLastWin32Error();
        }

        public static void Dispose(IDisposable obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            obj.Dispose();
        }

        /// <summary>
        /// Each element goes to Dispose(IDisposable), so a null element raises
        /// ArgumentNullException, which is collected like any other failure.
        /// </summary>
        public static void Dispose<T>(IEnumerable<T> source, bool throwOnFirstException = false) where T : IDisposable
        {
            MakeAction(source, i => Dispose(i), throwOnFirstException);
        }

        public static void MakeAction<T>(IEnumerable<T> source, Action<T> action, bool throwOnFirstException = false)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            // The list is allocated only on the first failure, so a run in which every action
            // succeeds creates no list.
            List<Exception> errors = null;

            foreach (var item in source)
            {
                try
                {
                    action(item);
                }
                catch (Exception ex)
                {
                    if (throwOnFirstException)
                    {
                        // Rethrows with the original stack and leaves the remaining items
                        // unprocessed.
                        throw;
                    }

                    if (errors == null)
                    {
                        errors = new List<Exception>();
                    }

                    errors.Add(ex);
                }
            }

            // Every item has been attempted by this point. For example, if two of five actions
            // throw, one AggregateException holding both is raised.
            if (errors != null)
            {
                throw new AggregateException(errors);
            }
        }

        public static void DisposeManagedResourceIfNeeded(object source, bool disposing)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // Objects that do not implement IDisposable are ignored, but a null source still
            // throws.
            var disposable = source as IDisposable;
            if (disposable != null)
            {
                DisposeManagedResource(disposable, disposing);
            }
        }

        /// <summary>
        /// Release action that leaves the object untouched, for callers that must supply a strategy
        /// but must not dispose.
        /// </summary>
        public static void NoDisposeStrategy(object source, bool disposing)
        {
        }

        public static void DisposeManagedResource(IDisposable obj, bool disposing)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            // With disposing false, the finalizer path, managed objects are not touched.
            if (disposing)
            {
                obj.Dispose();
            }
        }

        public static void SafeDisposeManagedResource(IDisposable obj, bool disposing)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            if (disposing)
            {
                // The failure is logged rather than rethrown, so the caller carries on with the
                // rest of its cleanup.
                try
                {
                    obj.Dispose();
                }
                catch (Exception ex)
                {
                    logger.Error("Dispose object failed.", ex);
                }
            }
        }

        public static Stream CreateStreamFromString(string str, Encoding encoding)
        {
            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }

            return new MemoryStream(encoding.GetBytes(str));
        }

        /// <summary>
        /// Disposes obj only when action throws, then rethrows. On success obj stays open and
        /// remains the caller's to dispose.
        /// </summary>
        public static void ExecuteExceptionSafeOperation<T>(T obj, Action<T> action) where T : IDisposable
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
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

        private static void ExecuteAction(Action action, Action beforeAction, Action afterAction)
        {
            // beforeAction runs outside the try, so if entering the lock throws, afterAction is
            // not called for a lock that was never taken.
            beforeAction();

            try
            {
                action();
            }
            finally
            {
                afterAction();
            }
        }

        private static T ExecuteAction<T>(Func<T> action, Action beforeAction, Action afterAction)
        {
            beforeAction();

            try
            {
                // The finally still runs after the return value is computed, so the lock is
                // released before the caller receives the result.
                return action();
            }
            finally
            {
                afterAction();
            }
        }

        /// <summary>
        /// The lock's enter and exit methods are passed as delegates, so the action runs between
        /// them and the exit happens even if the action throws.
        /// </summary>
        public static void ExecuteWithReadLock(this IReadWriteLock lockObj, Action action)
        {
            ExecuteAction(action, lockObj.EnterReadLock, lockObj.ExitReadLock);
        }

        public static T ExecuteWithReadLock<T>(this IReadWriteLock lockObj, Func<T> action)
        {
            return ExecuteAction(action, lockObj.EnterReadLock, lockObj.ExitReadLock);
        }

        public static void ExecuteWithWriteLock(this IReadWriteLock lockObj, Action action)
        {
            ExecuteAction(action, lockObj.EnterWriteLock, lockObj.ExitWriteLock);
        }

        public static T ExecuteWithWriteLock<T>(this IReadWriteLock lockObj, Func<T> action)
        {
            return ExecuteAction(action, lockObj.EnterWriteLock, lockObj.ExitWriteLock);
        }

        public static void ExecuteWithLock(this ILockPolicy lockObj, Action action)
        {
            ExecuteAction(action, lockObj.Lock, lockObj.Unlock);
        }

        public static T ExecuteWithLock<T>(this ILockPolicy lockObj, Func<T> action)
        {
            return ExecuteAction(action, lockObj.Lock, lockObj.Unlock);
        }

        public static void OutputDebugString(string str)
        {
            NativeMethods.OutputDebugString(str);
        }

        public static void OutputDebugString(string msg, Exception ex)
        {
            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }

            const string label = "Details: ";
            // Concatenating the exception calls its ToString, so the debug output includes the
            // type, message and stack trace.
            var description = (label + ex);
            NativeMethods.OutputDebugString(msg + description);
        }

        public static uint BuildMask<T>(T value, params T[] otherValues) where T : IConvertible
        {
            if (otherValues == null)
            {
                throw new ArgumentNullException("otherValues");
            }
            // ToUInt32 is called with no format provider, and the values are OR-ed together. For
            // example, 1, 2 and 8 give a mask of 11.
            uint mask = value.ToUInt32(null);
            return otherValues.Aggregate(mask, (current, item) => current | item.ToUInt32(null));
        }

        public static Func<T, T> GetCopyStrategy<T>(bool copyReference) where T : ICloneable<T>
        {
            return copyReference
                ? new Func<T, T>(CreateStrategy.CreateNoCopy)
                : new Func<T, T>(CreateStrategy.CreateClone);
        }

        public static string GetWin32ErrorMessage(int errorCode)
        {
            // The exception is built only to read the system message text for errorCode.
            var exception = new Win32Exception(errorCode);
            return exception.Message;
        }

        // WAIT_ABANDONED_0 and WAIT_TIMEOUT, as WaitForMultipleObjects returns them.
        public const uint WaitAbondonedMutex0 = 0x00000080;
        public const uint WaitTimeout = 0x00000102;

        public static uint WaitForMultipleObjects(uint count, IntPtr[] handles, bool waitAll, uint timeout)
        {
            var result = NativeMethods.WaitForMultipleObjects(
                count,
                handles,
                waitAll,
                timeout);

            // WAIT_FAILED (DWORD)0xFFFFFFFF
            const uint WaitFailed = unchecked((uint) -1);
            // Any other value is returned for the caller to interpret, including WaitTimeout. For
            // example, a result of 2 means the handle at index 2 was signaled.
            if (result == WaitFailed)
            {
                throw new Win32Exception(GetLastWin32Error());
            }
            // Note: Currently we do not support determining that a signal occurred with WAIT_ABANDONED,
            // since we do not need it.
            return result;
        }

        public static uint WaitForMultipleObjects(System.Threading.WaitHandle[] handles, bool waitAll, uint timeout)
        {
            // The count is taken from the array length, so it always matches the number of handles
            // passed.
            var nativeHandles = handles.Select(i => i.Handle).ToArray();
            var result = WaitForMultipleObjects((uint)nativeHandles.Length, nativeHandles, waitAll, timeout);

            return result;
        }

        public static SafeWaitHandle DuplicateCurrentProcessHandle(SafeWaitHandle handle)
        {
            IntPtr duplicateHadle = IntPtr.Zero;

            // Duplicates the handle within the current process with the same access and the
            // inheritable flag set.
            if (!NativeMethods.DuplicateHandle(
                NativeMethods.GetCurrentProcess(),
                handle.DangerousGetHandle(),
                NativeMethods.GetCurrentProcess(),
                out duplicateHadle,
                0,
                true,
                NativeMethods.DuplicateHandleOptions.DuplicateSameAccess))
            {
                Validation.ThrowLastError();
            }

            // The new SafeWaitHandle owns the duplicate and closes it independently of the source
            // handle.
            return new SafeWaitHandle(duplicateHadle, true);
        }
    }
}
