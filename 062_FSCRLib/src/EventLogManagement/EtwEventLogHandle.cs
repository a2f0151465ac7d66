/*
 * Wraps a native Windows Event Log query over a saved log file and opens it lazily. No native
 * query exists until Handle is first read. At that point Open builds the flags from the direction
 * and the tolerate-errors choice and calls EvtQuery. Later reads of Handle reuse that query. Close
 * and Dispose both release the native handle through Dispose(bool), which ignores any failure from
 * EvtClose.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace FSCRLib.EventLogManagement
{
    /// <summary>
    /// Represent an ETW query handle that can be used with the ::EvtXXX Windows Events Log methods
    /// </summary>
    internal class EtwEventLogHandle : IDisposable
    {
        private readonly OpenHandleInfo info;
        private readonly Direction query;
        private readonly bool dontCheckChannel;
        /// <summary>
        /// This is set only after Open succeeds, so an open that threw is attempted again on the
        /// next read of Handle.
        /// </summary>
        private bool isOpened;
        private IntPtr handle = IntPtr.Zero;

        public EtwEventLogHandle(OpenHandleInfo info, Direction query, bool dontCheckChannel)
        {
            this.info = info;
            this.query = query;
            this.dontCheckChannel = dontCheckChannel;
        }

        public IntPtr Handle
        {
            get
            {
                this.EnsureOpened();
                return this.handle;
            }
        }

        private void EnsureOpened()
        {
            if (this.isOpened)
                return;

            this.Open();

            this.isOpened = true;
        }

        private void Open()
        {
            // Only logs opened as backup files are supported, because the query below always uses
            // the file-path flag.
            if (!this.info.OpenBackup)
                throw new NotSupportedException();

            EvtQueryFlags flags = EvtQueryFlags.EvtQueryFilePath;
            if (this.query == Direction.Forward)
                flags |= EvtQueryFlags.EvtQueryForwardDirection;
            else
                flags |= EvtQueryFlags.EvtQueryReverseDirection;

            // With this flag EvtQuery tolerates query errors instead of failing the whole query.
            if (this.dontCheckChannel)
                flags |= EvtQueryFlags.EvtQueryTolerateQueryErrors;

            // A null query string selects every event in the file named by LogName.
            this.handle = NativeMethods.EvtQuery(IntPtr.Zero, info.LogName, null, flags);
            if (this.handle == IntPtr.Zero)
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        #region IDisposable Members

        public void Close()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A handle that was never opened is still zero, so disposing it makes no native call.
            if (this.handle == IntPtr.Zero)
                return;
            try
            {
                if (!NativeMethods.EvtClose(this.handle))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            catch
            {
            }
        }

        #endregion
    }
}
