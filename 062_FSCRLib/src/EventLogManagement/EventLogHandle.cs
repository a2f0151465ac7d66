/*
 * Wraps a classic event log handle and opens it lazily. Depending on OpenHandleInfo, it opens
 * either a log on a server or a backup log file. The handle opens on the first read of Handle.
 * Close, Dispose and the finalizer all go through Dispose(bool), which calls CloseEventLog.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace FSCRLib.EventLogManagement
{
    internal class EventLogHandle: IDisposable
    {
        private OpenHandleInfo _info;
        private bool _opened;
        private IntPtr _handle = IntPtr.Zero;

        public EventLogHandle(OpenHandleInfo info)
        {
            _info = info;
        }

        
        ~EventLogHandle()
        {
            Dispose(false);
        }

        public IntPtr Handle 
        {
            get 
            {
                // The first access opens the log and can throw Win32Exception with the last Win32
                // error if the native call returns a zero handle.
                this.Open();
                return this._handle;
            }
        }

        private void Open()
        {
            if (!_opened)
            {
                this.OpenHandle();
                _opened = true;
            }
        }

        private void OpenHandle()
        {
            if (!_info.OpenBackup)
                this._handle = NativeMethods.OpenEventLog(_info.ServerName, _info.LogName);
            else
                this._handle = NativeMethods.OpenBackupEventLog(null, _info.LogName);

            if (this._handle == IntPtr.Zero)
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        public void Close()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        protected virtual void Dispose(bool disposing)
        {
            // Any failure from CloseEventLog is caught and dropped, so disposal, including from
            // the finalizer, never throws.
            if (this._handle != IntPtr.Zero)
            {
                try
                {
                    if (!NativeMethods.CloseEventLog(this._handle))
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                catch
                {
                    return;
                }
            }
        }
    }
}
