/*
 * Reads single positions from a saved event log file through the native Windows Event Log API.
 * TryGetFirstRecord and TryGetLastRecord return the first or last record as an EventLogPosition.
 * The FindPosition methods check that a stored position still names a record with the same write
 * time. Each call opens its own EtwEventLogHandle, fetches one event handle with EvtNext, renders
 * it to XML through ReadBuffer and releases everything in finally blocks. The static helpers read
 * log properties with EvtGetLogInfo, and render or close arrays of event handles;
 * EtwRecordXmlEnumerator uses them too.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FSCRLib.EventAnalysis;
using FSCRLib.ServerAnalysis;
using System.ComponentModel;

namespace FSCRLib.EventLogManagement
{
    internal class EtwEventLogWrapper
    {
        #region error codes from windows/Global/WinDef.h and WinBase.h
        /// <summary>
        /// These codes are compared with Marshal.GetLastWin32Error after EvtSeek and EvtNext.
        /// ELEMENT_NOT_FOUND and ERROR_NO_MORE_ITEMS become a false result instead of a
        /// Win32Exception.
        /// </summary>
        internal const int ELEMENT_NOT_FOUND = 1168;
        internal const int ERROR_INVALID_PARAMETER = 87;
        internal const int ERROR_NO_MORE_ITEMS = 259;
        #endregion
        #region private
        private readonly int bufferSize;
        /// <summary>
        /// Every EvtNext call in this class passes this as its wait argument, which is 10000
        /// milliseconds.
        /// </summary>
        private readonly int bufferSizeMemory;

        private OpenHandleInfo info;
        /// <summary>
        /// This is handed to each EtwEventLogHandle; when true, the query tolerates query errors.
        /// </summary>
        private bool dontUseChannel = false;

        private IExceptionListener errorsListener;
        #endregion

        #region Constructors
        public EtwEventLogWrapper(string name, string path, bool dontCheckChannel, IExceptionListener errorsListener)
        {
            this.info = new OpenHandleInfo(name, path);
            this.dontUseChannel = dontCheckChannel;
            this.errorsListener = errorsListener;

            bufferSize = 100;
            bufferSizeMemory = 10000;
        }

        public EtwEventLogWrapper(string name, bool dontCheckChannel, IExceptionListener errorsListener)
        {
            this.info = new OpenHandleInfo(name);
            this.dontUseChannel = dontCheckChannel;
            this.errorsListener = errorsListener;

            bufferSize = 100;
            bufferSizeMemory = 10000;
        }
        #endregion Constructors

        #region Public

        public bool TryGetFirstRecord(out EventLogPosition position)
        {
            return TryGetRecord(Direction.Forward, out position);
        }

        public bool TryGetLastRecord(out EventLogPosition position)
        {
            return TryGetRecord(Direction.Backward, out position);
        }

        /// <summary>
        /// Both property helpers open the log name with the file-path flag, so they act on saved
        /// log files and not on live channels.
        /// </summary>
        internal static UInt64 GetOldestRecordId(string logName)
        {
            return GetPropertyFromEventLog(logName, EvtLogPropertyId.EvtLogOldestRecordNumber);
        }

        internal static UInt64 GetNumOfRecords(string logName)
        {
            return GetPropertyFromEventLog(logName, EvtLogPropertyId.EvtLogNumberOfLogRecords);
        }

        private static UInt64 GetPropertyFromEventLog(string logName, EvtLogPropertyId property)
        {
            // Only these two properties are accepted, because the result is always read as a
            // 64-bit unsigned value from the variant.
            if (property != EvtLogPropertyId.EvtLogOldestRecordNumber &&
                property != EvtLogPropertyId.EvtLogNumberOfLogRecords)
                throw new ArgumentOutOfRangeException("property", property, null);


            IntPtr logHandle = IntPtr.Zero;
            IntPtr buffer = IntPtr.Zero;
            try
            {
                logHandle = NativeMethods.EvtOpenLog(IntPtr.Zero, logName, EvtOpenLogFlags.EvtOpenFilePath);
                if (logHandle == IntPtr.Zero)
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                // 64 bytes holds one EvtVariant carrying a 64-bit value. Any failure of
                // EvtGetLogInfo is raised as a Win32Exception.
                int resultBufferSize = 64;
                buffer = Marshal.AllocHGlobal(resultBufferSize);

                int resultBufferSizeNeeded;
                if (!NativeMethods.EvtGetLogInfo(logHandle,
                                                 property,
                                                 resultBufferSize,
                                                 buffer,
                                                 out resultBufferSizeNeeded))
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                var safeBuffer = (EvtVariant)Marshal.PtrToStructure(buffer, typeof(EvtVariant));

                return safeBuffer.UInt64Val;
            }
            finally
            {
                // This runs on success and on every exception: the buffer is freed first, then the
                // log handle is closed.
                if (buffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(buffer);

                if (logHandle != IntPtr.Zero)
                    NativeMethods.EvtClose(logHandle);
            }
        }

        /// <summary>
        /// Reads the first or last event of the file, depending on query. The record number is not
        /// taken from the event. Forward gives 1, and backward gives the total record count, so a
        /// file of 250 records yields 250 for its last position. The write time comes from the
        /// rendered XML.
        /// </summary>
        private bool TryGetRecord(Direction query, out EventLogPosition position)
        {
            bool resultTryGetRecord = false;
            //Used to get correct data
            IntPtr eventBuffer = IntPtr.Zero;
            int returned = 0;
            // Callers get EventLogPosition.Initial whenever the result is false.
            position = EventLogPosition.Initial;

            try
            {
                using (var handle = new EtwEventLogHandle(this.info, query, this.dontUseChannel))
                {
                    if (handle.Handle == IntPtr.Zero)
                        return false;

                    // One pointer-sized slot is allocated, because EvtNext is asked for a single
                    // event handle.
                    eventBuffer = Marshal.AllocHGlobal(IntPtr.Size);

                    bool resultNext;
                    resultNext = NativeMethods.EvtNext(handle.Handle, 1, eventBuffer, bufferSizeMemory, 0, out returned);
                    // correct behavior
                    if (resultNext == true)
                    {
                        var records = ReadBuffer(eventBuffer, 1, errorsListener);
                        if (records.Count == 0)
                            return false;

                        string recordXml = records[0];

                        var recordNumber = ((query == Direction.Forward) ? 1 : GetNumOfRecords(info.LogName));
                        position = new EventLogPosition(recordNumber, XmlEventBase.GetEventTw(recordXml));

                        resultTryGetRecord = true;
                    }
                    else
                    {
                        // Running out of events means the file has no records, and that is
                        // reported as false rather than as an error.
                        var lastError = Marshal.GetLastWin32Error();
                        if (lastError == ERROR_NO_MORE_ITEMS)
                            return false;
                        else
                            throw new Win32Exception(lastError);
                    }
                } // using (var handle = new EtwEventLogHandle(...))
            }
            finally
            {
                // returned is non-zero only when EvtNext handed back an event handle. That handle
                // must be closed before the slot that holds it is freed.
                if (returned != 0)
                    NativeMethods.EvtClose(Marshal.ReadIntPtr(eventBuffer));

                if (eventBuffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(eventBuffer);
            }

            return resultTryGetRecord;
        }

        #endregion Public

        #region Find Position

        public bool FindPosition(EventLogPosition position)
        {
            return FindPositionForwards(position);
        }

        public bool FindPositionForwards(EventLogPosition position)
        {
            return FindPositionInternal(position, true);
        }

        public bool FindPositionBackwards(EventLogPosition position)
        {
            return FindPositionInternal(position, false);
        }

        /// <summary>
        /// Succeeds only when a strict seek to the stored record number lands on a record, and that
        /// record's write time is within one second of the stored TimeWritten.
        /// </summary>
        private bool FindPositionInternal(EventLogPosition position, bool forward)
        {
            bool resultFindPosInternal = false;
            IntPtr eventBuffer = IntPtr.Zero;

            //Used to get correct data
            int returned = 0;

            try
            {
                using (var handle = new EtwEventLogHandle(this.info, (forward) ? Direction.Forward : Direction.Backward, this.dontUseChannel))
                {
                    // To verify that a given record number is valid, call EvtSeek with an offset of 0 and use the EvtSeekRelativeToFirst flag.
                    if (handle.Handle == IntPtr.Zero)
                        return false;

                    UInt64 offset = 0;

                    //From help: To search in forward direction, find the number of the oldest record
                    //and specify a positive number as the offset value.
                    //To search in reverse direction, find the number of the newest record and specify a negative number as the offset value.
                    UInt64 oldestRecord = GetOldestRecordId(info.LogName);
                    // Seeking relative to the first record needs the distance from the oldest
                    // record: oldest 100 and stored 150 give offset 50. A stored number below the
                    // oldest record becomes a very large offset, counted up through
                    // UInt64.MaxValue.
                    if (oldestRecord <= position.RecordNumber)
                        offset = position.RecordNumber - oldestRecord;
                    else
                        offset = position.RecordNumber + (UInt64.MaxValue - oldestRecord);

                    // The strict flag makes the seek fail with ELEMENT_NOT_FOUND when the offset
                    // names no record, instead of moving to a nearby one.
                    if (!NativeMethods.EvtSeek(handle.Handle,
                                               offset,
                                               IntPtr.Zero,
                                               0,
                                               EvtSeekFlags.EvtSeekRelativeToFirst | EvtSeekFlags.EvtSeekStrict))
                    {
                        int lastError = Marshal.GetLastWin32Error();
                        if (lastError == ELEMENT_NOT_FOUND)
                            return false;
                        else
                            throw new Win32Exception(lastError);
                    }

                    eventBuffer = Marshal.AllocHGlobal(IntPtr.Size);
                    if (NativeMethods.EvtNext(handle.Handle, 1, eventBuffer, bufferSizeMemory, 0, out returned))
                    {
                        // If rendering fails, ReadBuffer reports the error to errorsListener and
                        // returns an empty list, which is treated as not found.
                        var records = ReadBuffer(eventBuffer, 1, errorsListener);
                        if (records.Count == 0)
                            return false;

                        // check that TimeWritten is equal
                        if ((position.TimeWritten - XmlEventBase.GetEventTw(records[0])).Duration()
                            < TimeSpan.FromSeconds(1))
                        {
                            // The time window is strict: a difference of 0.8 s matches, but
                            // exactly 1 s does not.
                            resultFindPosInternal = true;
                        }
                        else
                        {
                            resultFindPosInternal = false;
                        } // if ((position.TimeWritten - XmlEventBase.GetEventTw(records[0])).Duration()
                    }
                    else
                    {
                        int lastError = Marshal.GetLastWin32Error();
                        if (lastError == ERROR_NO_MORE_ITEMS)
                            return false;
                        else
                            throw new Win32Exception(lastError);
                    }
                } // using (var handle = new EtwEventLogHandle(...))
            }
            finally
            {
                if (returned != 0)
                    NativeMethods.EvtClose(Marshal.ReadIntPtr(eventBuffer));

                if (eventBuffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(eventBuffer);
            }

            return resultFindPosInternal;
        }

        #endregion

        #region Get Records internal methods usage

        /// <summary>
        /// Renders each handle in a native array of returned event handles to an XML string. One
        /// render buffer starts at 1024 bytes and is reused for later events. When EvtRender fails
        /// with code 122, the buffer is resized to the size it reports and the render is retried.
        /// An event that fails with any other code is reported to errorsListener and left out, so
        /// the list can be shorter than returned. The handles themselves are not closed here.
        /// </summary>
        internal static IList<string> ReadBuffer(IntPtr eventBuffer,
                                               int returned,
                                               IExceptionListener errorsListener)
        {
            List<string> list = new List<string>();
            IntPtr renderBuffer = IntPtr.Zero;
            try
            {
                int buferSize = 1024;
                renderBuffer = Marshal.AllocHGlobal(buferSize);

                // The array holds pointer-sized handles, so the byte offset steps by IntPtr.Size:
                // with 3 handles in a 64-bit process the offsets are 0, 8 and 16.
                for (int i = 0; i < returned * IntPtr.Size; i += IntPtr.Size)
                {
                    IntPtr evtHandle = Marshal.ReadIntPtr(eventBuffer, i);

                    int usedMem;
                    int num;


                    bool resultRender = false;
                    int lastError = 0;

                    while (true)
                    {
                        if (NativeMethods.EvtRender(IntPtr.Zero, evtHandle, EvtRenderFlags.EvtRenderEventXml, buferSize, renderBuffer, out usedMem, out num))
                        {
                            resultRender = true;
                            break;
                        }

                        lastError = Marshal.GetLastWin32Error();
                        if (lastError != 122)
                            break;

                        buferSize = usedMem;

                        renderBuffer = Marshal.ReAllocHGlobal(renderBuffer, new IntPtr(buferSize));
                    }

                    if (resultRender == false)
                    {
                        errorsListener.OnError(new Win32Exception(lastError));

                        continue;
                    }

                    // The rendered XML is read as a null-terminated UTF-16 string.
                    string str = Marshal.PtrToStringUni(renderBuffer);
                    list.Add(str);
                }
            }
            finally
            {
                if (renderBuffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(renderBuffer);
            }
            return list;
        }

        /// <summary>
        /// Closes each event handle in the array, and stops with a Win32Exception at the first
        /// EvtClose that fails.
        /// </summary>
        internal static void FreeBuffer(IntPtr eventBuffer, int returned)
        {
            for (int i = 0; i < returned * IntPtr.Size; i += IntPtr.Size)
            {
                if (!NativeMethods.EvtClose(Marshal.ReadIntPtr(eventBuffer, i)))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        #endregion
    }
}
