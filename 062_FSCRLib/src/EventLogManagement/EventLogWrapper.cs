using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace FSCRLib.EventLogManagement
{
    internal class EventLogWrapper
    {
        public const int ERROR_HANDLE_EOF = 38;
        public const int ERROR_EVENTLOG_FILE_CHANGED = 1503;

        private OpenHandleInfo _info;
        private int _readbufsize = 128 * 1024;

        public EventLogWrapper(string server, string logname)
        {
            _info = new OpenHandleInfo(server, logname);
        }

        public EventLogWrapper(string filename)
        {
            _info = new OpenHandleInfo(filename);
        }

        public EventLogPosition GetFirstRecord()
        {
            return this.HelpReadFirstRecordPosition(ReadFlags.EventLogForwardsRead);
        }

        public EventLogPosition GetLastRecord()
        {
            return this.HelpReadFirstRecordPosition(ReadFlags.EventLogBackwardsRead);
        }

        private EventLogPosition HelpReadFirstRecordPosition(ReadFlags rf)
        {
            IntPtr pReadBuffer = IntPtr.Zero;
            // Clears bit 0x02 and sets sequential read, so the single read starts at the oldest
            // record when reading forwards and at the newest when reading backwards.
            ReadFlags flags = (rf & unchecked((ReadFlags)(~0x02))) | ReadFlags.EventLogSequentialRead;
            EventLogHandle handle = null;

            try
            {
                handle = new EventLogHandle(_info);
                int bufferSize = this._readbufsize;
                pReadBuffer = Marshal.AllocHGlobal(bufferSize);

                while (true)
                {
                    int bytesRead, minBytesNeeded;

                    if (!NativeMethods.ReadEventLog(handle.Handle, flags, 0, pReadBuffer, bufferSize, out bytesRead, out minBytesNeeded))
                    {
                        int error = Marshal.GetLastWin32Error();
                        // The native call reports the size it needs; the buffer grows to that size
                        // and the same read is retried.
                        if (error == NativeMethods.ERROR_INSUFFICIENT_BUFFER)
                        {
                            bufferSize = minBytesNeeded;
                            pReadBuffer = Marshal.ReAllocHGlobal(pReadBuffer, new IntPtr(bufferSize));
                            continue;
                        }
                        else
                            throw new Win32Exception(error);
                    }
                    break;
                }
                // Only the first record in the buffer is used, and only its number and time
                // written.
                return new EventLogPosition((EventLogRecord)Marshal.PtrToStructure(pReadBuffer, typeof(EventLogRecord)));
            }
            finally
            {
                if (pReadBuffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(pReadBuffer);
                if (handle != null)

                    handle.Dispose();
            }
        }

        public bool FindPosition(EventLogPosition position)
        {
            //If the journals are synchronized (and they should be in this case), sequential reading from any position will succeed beyond a boundary.
            //Consider a sequence of events {a,b,c,d,e,f}. Suppose we currently have {c,d,e,f} in memory. Suppose we don't find c there, but we do find f.
            //We know that c precedes f, so it's possible to find c later, by reading sequentially. But even without reading sequentially, we know that EventLogPositions of
            //events {a,b} are both less than pos(c): we just don't know their exact pattern (maybe a=b, who knows!)

            return this.FindPositionForwards(position);
        }

        public bool FindPositionForwards(EventLogPosition position)
        {
            return this.HelpFindPositionForSequentialRead(position, true);
        }

        public bool FindPositionBackwards(EventLogPosition position)
        {
            return this.HelpFindPositionForSequentialRead(position, false);
        }

        /// <summary>
        /// Reads the log in batches until an exact match is found, a record passes the target time
        /// in the reading direction, or the end of the log is reached.
        /// </summary>
        private bool HelpFindPositionForSequentialRead(EventLogPosition position, bool isForwards)
        {
            IntPtr pReadBuffer = IntPtr.Zero;
            ReadFlags rf = (ReadFlags)((isForwards ? NativeMethods.EVENTLOG_FORWARDS_READ : NativeMethods.EVENTLOG_BACKWARDS_READ) | NativeMethods.EVENTLOG_SEQUENTIAL_READ);

            EventLogHandle handle = null;
            try
            {
                handle = new EventLogHandle(_info);
                int bufferSize = this._readbufsize;
                pReadBuffer = Marshal.AllocHGlobal(bufferSize);

                while (true)
                {
                    int bytesRead, minBytesNeeded;
                    if (!NativeMethods.ReadEventLog(handle.Handle, rf, 0, pReadBuffer, bufferSize, out bytesRead, out minBytesNeeded))
                    {
                        int error = Marshal.GetLastWin32Error();
                        if (error == NativeMethods.ERROR_INSUFFICIENT_BUFFER)
                        {
                            bufferSize = minBytesNeeded;
                            pReadBuffer = Marshal.ReAllocHGlobal(pReadBuffer, new IntPtr(bufferSize));
                            continue;
                        }
                        else if (error == ERROR_HANDLE_EOF)
                        {
                            // End of log without a match returns false.
                            break;
                        }
                        else if (error == ERROR_EVENTLOG_FILE_CHANGED)
                        {
                            //It doesn't matter, here's why: We only care about events *after* elp (with the same criteria later)
                            //If journal was changed, then Time Stamp of the last event we've read can't be higher than elp, so we say, come some other time, we won't find anything
                            //this time, unless you give us a position higher (by time).
                            //Reopen...
                            handle.Dispose();
                            handle = new EventLogHandle(this._info);
                        }
                        else
                            throw new Win32Exception(error);

                    }

                    // After the handle is reopened, bytesRead comes from the failed call; the
                    // records parsed here are whatever the buffer held before.
                    foreach (var record in this.EnumRecords(pReadBuffer, bytesRead))
                    {
                        EventLogPosition ep = new EventLogPosition(record);
                        if (position.Equals(ep))
                            return true;
                        //If they're are equal, we can't say anything, since we're finding elogposition precisely. If our position is *lower* (either by timewritten, or record number)
                        //we're also done, since if we found something with higher pos equal to our one or with matching record numbers, we would've retured just now.
                        if (isForwards && position.TimeWritten < ep.TimeWritten || !isForwards && position.TimeWritten > ep.TimeWritten)
                        {
                            return false;
                        }
                    }
                }
            }
            finally
            {
                if (pReadBuffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(pReadBuffer);
                if (handle != null)
                    handle.Dispose();
            }

            return false;
        }

        /// <summary>
        /// Splits a buffer of variable-length records by using each record's Length to find the
        /// next one.
        /// </summary>
        private ICollection<EventLogRecord> EnumRecords(IntPtr pReadBuffer, int BytesRead)
        {
            List<EventLogRecord> res = new List<EventLogRecord>();
            uint num = 0;
            while (num < BytesRead)
            {
                IntPtr pOffset = new IntPtr(pReadBuffer.ToInt64() + num);
                EventLogRecord record = (EventLogRecord)Marshal.PtrToStructure(pOffset, typeof(EventLogRecord));
                // The offsets are changed from relative to absolute addresses, truncated to 32
                // bits.
                record.UserSidOffset += (uint)pOffset.ToInt64();
                record.StringOffset += (uint)pOffset.ToInt64();

                res.Add(record);
                num += record.Length;
            }
            return res;
        }
    }
}
