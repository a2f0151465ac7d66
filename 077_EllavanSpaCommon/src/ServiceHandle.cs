/*
 * Wraps a native service handle and, when it owns it, closes it through CloseServiceHandle from
 * Close, Dispose or the finalizer. Close and Dispose pass a failed close to
 * Validation.ThrowLastError, while the finalizer ignores the result.
 */
namespace Ellavan.Spa.Common
{
    using System;

    public sealed class ServiceHandle : IDisposable
    {
        // Note: Type unsafe but is straightforward implementation to avoid introducing
        // new classes like ServiceManagerHandle.
        IntPtr handle;
        readonly bool ownsHandle;

        public ServiceHandle(IntPtr source) : this(source, true)
        {
        }

        public ServiceHandle(IntPtr source, bool ownsHandle)
        {
            this.handle = source;
            this.ownsHandle = ownsHandle;
        }

        public IntPtr GetHandle()
        {
            return handle;
        }

        public void Close()
        {
            CloseCore(true);
        }

        public void Dispose()
        {
            CloseCore(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The stored handle is set to zero after every call, including for handles it does not
        /// own. This makes repeated calls do nothing and makes GetHandle return zero from then on.
        /// </summary>
        private void CloseCore(bool canThrowException)
        {
            if (ownsHandle && handle != IntPtr.Zero)
            {
                var result = NativeMethods.CloseServiceHandle(handle);
                if (canThrowException && !result)
                {
                    Validation.ThrowLastError();
                }
            }
            handle = IntPtr.Zero;
        }

        ~ServiceHandle()
        {
            CloseCore(false);
        }
    }
}
