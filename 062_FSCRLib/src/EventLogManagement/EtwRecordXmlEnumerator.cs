/*
 * Streams rendered event XML strings from a saved log file in batches through the native Event Log
 * API. The constructor allocates a native array for up to 100 event handles and prepares a query
 * that opens lazily. MoveNext hands out strings from an in-memory batch and calls MoveNextBuffer
 * when the batch is used up. On its first call, MoveNextBuffer may seek to a stored position and
 * check its write time. It then reads the next batch with EvtNext, renders it through
 * EtwEventLogWrapper.ReadBuffer and escapes chosen characters. The enumerator owns both the query
 * and the handle array and releases them in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Globalization;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using FSCRLib.EventAnalysis;
using FSCRLib.ServerAnalysis;
using System.ComponentModel;

namespace FSCRLib.EventLogManagement
{
    /// <summary>
    /// Enumerates events records handles
    /// </summary>
    internal class EtwRecordXmlEnumerator : IEnumerator<string>
    {
        private readonly OpenHandleInfo info;
        private readonly EventLogPosition position;
        private readonly EtwEventLogHandle query;
        private readonly Direction direction;
        private readonly Direction handleDirection;
        private readonly IExceptionListener errorsListener;
        /// <summary>
        /// Maps each character code from escChars to its replacement text; when this map is empty,
        /// batches are returned unchanged.
        /// </summary>
        private readonly Dictionary<char, string> specCharReplacement = new Dictionary<char, string>();

        //Used to get correct data
        private IntPtr eventHandles = IntPtr.Zero;
        /// <summary>
        /// Capacity of the eventHandles array, counted in handles. It is also the batch size asked
        /// of EvtNext, and it changes when EvtNext reports code 122.
        /// </summary>
        private int eventHandlesCount  = 100;

        public EtwRecordXmlEnumerator(OpenHandleInfo info,
                                        EventLogPosition position,
                                        Direction direction, //used to change query direction
                                        Direction handleDirection, //used when moving on from this.position
                                        bool dontCheckChannel,
                                        ICollection<int> escChars,
                                        IExceptionListener errorsListener)
        {
            this.info = info;
            this.position = position;
            // Starting from EventLogPosition.Initial skips the seek and the time check, so reading
            // begins at the query's first event.
            if (position == EventLogPosition.Initial)
                this.firstMove = false;
            this.direction = direction;
            this.handleDirection = handleDirection;
            this.eventHandles = Marshal.AllocHGlobal(this.eventHandlesCount * IntPtr.Size);
            // The query is created here but not opened until MoveNextBuffer first reads its
            // Handle.
            this.query = new EtwEventLogHandle(info, handleDirection, dontCheckChannel);

            // Each chosen character becomes a hex entity; for example 11 gives "&#000B;".
            foreach (int c in escChars)
                this.specCharReplacement[(char)c] = string.Format(CultureInfo.InvariantCulture, @"&#{0};", ((int)c).ToString("X4", CultureInfo.InvariantCulture));

            this.errorsListener = errorsListener;
        }

        /// <summary>
        /// Returns the XML of the file's first event, or null when there is none. The enumerator is
        /// disposed before returning, which closes its native query.
        /// </summary>
        internal static string GetFirstRecord(string name, ICollection<int> escChars, IExceptionListener errorsListener)
        {
            using (var rages = new EtwRecordXmlEnumerator(new OpenHandleInfo(name),
                                                          EventLogPosition.Initial,
                                                          Direction.Forward,
                                                          Direction.Forward,
                                                          true,
                                                          escChars,
                                                          errorsListener))
            {
                if (rages.MoveNext())
                    return rages.Current;
            }

            return null;
        }

        internal static EventLogPosition GetFirstRecordPosition(string name, ICollection<int> escChars, IExceptionListener errorsListener)
        {
            var data = GetFirstRecord(name, escChars, errorsListener);

            if (data == null)
                return EventLogPosition.Initial;

            UInt64 number;
            // When no record ID can be read from the XML, 1 is used as the record number.
            if (!XmlEventBase.TryGetEventRecordId(data, out number))
                number = 1;
            return new EventLogPosition(number, XmlEventBase.GetEventTw(data));
        }

        #region IEnumerator<string> Members

        /// <summary>
        /// Holds the last string MoveNext produced; it is null before the first successful call.
        /// </summary>
        public string Current
        {
            get { return current; }
        }

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region IDisposable Members

        /// <summary>
        /// The query is disposed only on an explicit Dispose, but the native handle array is freed
        /// in both cases.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                query.Dispose();
            }
            if (eventHandles != IntPtr.Zero)
                Marshal.FreeHGlobal(eventHandles);
        }

        #endregion IDisposable Members


        #endregion

        #region IEnumerator Members

        object IEnumerator.Current
        {
            get { return current; }
        }

        /// <summary>
        /// The index starts at -1 with an empty buffer, so the test -1 &gt;= -1 holds and the first
        /// call always loads a batch. After that, a batch of 3 strings is served at indexes 0, 1
        /// and 2 before the next load.
        /// </summary>
        public bool MoveNext()
        {
            //Was read to end
            if (currentCount >= buffer.Count - 1)
                if (MoveNextBuffer() == false)
                    return false;

            currentCount++;

            current = buffer[currentCount];

            return true;
        }

        /// <summary>
        /// Has no effect; enumeration continues from its current point.
        /// </summary>
        public void Reset()
        {
        }

        #endregion

        #region private

        /// <summary>
        /// Stays true until a seek to position has been verified. The constructor sets it to false
        /// for EventLogPosition.Initial.
        /// </summary>
        private bool firstMove = true;
        private IList<string> buffer = new List<string>();
        private string current;
        private int currentCount = -1;

        private void ClearBuffer()
        {
            buffer.Clear();
            currentCount = -1;
        }

        /// <summary>
        /// Replaces the current batch with the next one, and returns false when EvtNext reports no
        /// more items. On the first call for a non-initial position, it first seeks strictly to
        /// that record and reads it to compare write times within one second. It throws
        /// RecordNotFoundException if the seek, the read or the comparison fails. Because that read
        /// advances the query, the following batch starts after the stored record.
        /// </summary>
        private bool MoveNextBuffer()
        {
            ClearBuffer();

            var recordNumber = position.RecordNumber;
            int timeout = 10000;

            // To verify that a given record number is valid, call EvtSeek with an offset of 0 and use the EvtSeekRelativeToFirst flag.
            int eventHandleCount = 0;
            if (this.firstMove)
            {
                if (query.Handle == IntPtr.Zero)
                    return false;

                UInt64 offset = 0;

                UInt64 oldestRecord = EtwEventLogWrapper.GetOldestRecordId(this.info.LogName);
                // This is the same offset rule as in EtwEventLogWrapper.FindPositionInternal:
                // oldest 100 and stored 150 give offset 50.
                if (oldestRecord <= recordNumber)
                    offset = this.position.RecordNumber - oldestRecord;
                else
                    offset = this.position.RecordNumber + (UInt64.MaxValue - oldestRecord);

                //Equivalent to evtSeek(RecordNumber, strict | RelativeToFirst),
                //as described in http://msdn.microsoft.com/en-us/library/aa385496(VS.85).aspx
                if (!NativeMethods.EvtSeek(this.query.Handle,
                                           offset,
                                           IntPtr.Zero,
                                           0,
                                           EvtSeekFlags.EvtSeekRelativeToFirst | EvtSeekFlags.EvtSeekStrict))
                {
                    int lastError = Marshal.GetLastWin32Error();
                    if (lastError == EtwEventLogWrapper.ELEMENT_NOT_FOUND)
                        throw new RecordNotFoundException();
                    else
                        throw new Win32Exception(lastError);
                }

                #region check if TimeWritten is equal

                // A separate one-slot array keeps this check from touching the field that holds
                // the batch array.
                IntPtr eventHandles = IntPtr.Zero;
                try
                {
                    //Used to get correct data
                    eventHandleCount = 0;

                    eventHandles = Marshal.AllocHGlobal(IntPtr.Size);
                    if (NativeMethods.EvtNext(query.Handle, 1, eventHandles, timeout, 0, out eventHandleCount))
                    {
                        var records = EtwEventLogWrapper.ReadBuffer(eventHandles, 1, errorsListener);
                        if (records.Count == 0)
                            throw new RecordNotFoundException();

                        // check that TimeWritten is equal
                        if ((position.TimeWritten - XmlEventBase.GetEventTw(records[0])).Duration()
                            < TimeSpan.FromSeconds(1))
                        {
                            firstMove = false;
                        }
                        else
                        {
                            throw new RecordNotFoundException();
                        }
                    }
                    else
                    {
                        int lastError = Marshal.GetLastWin32Error();
                        if (lastError == EtwEventLogWrapper.ERROR_NO_MORE_ITEMS)
                            throw new RecordNotFoundException();
                        else
                            throw new Win32Exception(lastError);
                    }
                }
                finally
                {
                    // Closes the single verified event handle if EvtNext returned one.
                    if (eventHandleCount != 0)
                        NativeMethods.EvtClose(Marshal.ReadIntPtr(eventHandles));

                    if (eventHandles != IntPtr.Zero)
                        Marshal.FreeHGlobal(eventHandles);
                }
                #endregion
            }

            //Used to get correct data
            bool resultNext;
            while (true)
            {
                try
                {
                    // Asks for up to eventHandlesCount handles with a 10000 ms wait. Fewer may
                    // come back, and eventHandleCount records how many.
                    resultNext = NativeMethods.EvtNext(this.query.Handle, this.eventHandlesCount, this.eventHandles, timeout, 0, out eventHandleCount);
                    if (resultNext == false)
                    {
                        int lastError = Marshal.GetLastWin32Error();
                        // correct behavior
                        if (lastError == 122)
                        {
                            // On code 122 the array is resized to the count EvtNext reported, and
                            // the call is retried.
                            this.eventHandlesCount = eventHandleCount;

                            this.eventHandles = Marshal.ReAllocHGlobal(this.eventHandles, new IntPtr(this.eventHandlesCount * IntPtr.Size));
                            continue;
                        }
                        else
                        {
                            // Returning false here ends the enumeration through MoveNext.
                            if (lastError == EtwEventLogWrapper.ERROR_NO_MORE_ITEMS)
                            {
                                if (this.firstMove == true)
                                    throw new RecordNotFoundException();
                                
                                return false;
                            }
                            else
                                throw new Win32Exception(lastError);
                        }
                    }

                    // Only eventHandleCount entries are rendered, and failed renders are left out
                    // of the batch.
                    var records = EtwEventLogWrapper.ReadBuffer(this.eventHandles, eventHandleCount, errorsListener);
                    buffer = this.TruncateStructures(records);
                }
                finally
                {
                    // The handles are closed after rendering whether or not it succeeded, so the
                    // next EvtNext can reuse the array.
                    if (eventHandleCount != 0)
                        EtwEventLogWrapper.FreeBuffer(this.eventHandles, eventHandleCount);
                }
                break;
            }/*while (true) */
             
            return true;
        }


        /// <summary>
        /// Returns the same list when no characters are to be escaped. Otherwise it builds a new
        /// list with each string escaped.
        /// </summary>
        private IList<string> TruncateStructures(IList<string> buffer)
        {
            string previous = null;
            
            // don't need to modify
            if (specCharReplacement.Count == 0)
                return buffer;

            List<string> resultBuffer = new List<string>();

            foreach (string r in buffer)
            {
                previous = r;
                resultBuffer.Add(ReplaceSpecChars(previous, this.specCharReplacement));
            }

            return resultBuffer;
        }

        /// <summary>
        /// Copies input one character at a time and swaps each mapped character for its entity:
        /// with 9 mapped, "a\tb" becomes "a&amp;#0009;b".
        /// </summary>
        private static string ReplaceSpecChars(string input, IDictionary<char, string> specCharReplacement)
        {
            StringBuilder builder = new StringBuilder();

            foreach (char c in input.ToCharArray())
            {
                string replacement;
                if (specCharReplacement.TryGetValue(c, out replacement))
                    builder.Append(replacement);
                else
                    builder.Append(c);
            }

            return builder.ToString();
        }
        #endregion
    }
}
