/*
 * Wraps a raw service handle and releases it through CloseServiceHandle on Close or Dispose, but
 * only when the instance was created as its owner. A successful call leaves the stored handle at
 * zero, so a second call does nothing.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles; 

namespace Ellavan.Elm.Common
{
    public sealed class ServiceHandle : IDisposable
    {
        private IntPtr handle;
        private readonly bool ownsHandle;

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
            DoClose(true);
        }

        public void Dispose()
        {
            DoClose(true);
            GC.SuppressFinalize(this);
        }

        private void DoClose(bool disposing)
        {
            if ((ownsHandle) && (handle != IntPtr.Zero))
            {
                bool closed = NativeMethods.CloseServiceHandle(handle);

                if (disposing)
                {
                    // A failed close raises a Win32Exception built from the last Win32 error and
                    // leaves the stored handle unchanged.
                    if (!closed)
                        throw new Win32Exception();
                }
            }
            // A handle the instance does not own is only forgotten here and is never closed.
            this.handle = IntPtr.Zero;
        }
    }
}
