/*
 * Enumerates Windows event log records from a given start position. It reads raw batches with
 * ReadEventLog into one unmanaged buffer and parses them into wrappers. The first read seeks to
 * the stored record number, or falls back to a sequential read if the seek is rejected, and
 * FindPosition then locates the exact start record. Later reads continue sequentially in the read
 * direction, and MoveNext hands out records from the current batch, refilling it when it is used
 * up. Dispose must be called to close the handle and free the buffer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Permissions;

using FSCRLib.EventLogManagement;




namespace FSCRLib.EventLogManagement
{
	internal class RecordEnumerator : IEnumerator<EventLogRecordWrapper>, IEnumerator
	{
		/// <summary>
		/// Win32 error returned when no more records can be read; on the first read it means the
		/// start position is not in the log.
		/// </summary>
		public const int ERROR_HANDLE_EOF = 38;

		/// <summary>
		/// Set once a seek read fails with error 87, after which the first read is retried as a
		/// sequential read.
		/// </summary>
		private bool useSequentialSeek;

		private OpenHandleInfo openHandleInfo;

		private EventLogHandle handle;

		private Direction seekDirection;

		private Direction readDirection;
		private EventLogRecordWrapper current;

		private EventLogPosition position;

		/// <summary>
		/// Allocated in the constructor and grown in place when a read reports it needs more bytes,
		/// so bufferSize always holds its current size.
		/// </summary>
		private IntPtr buffer = IntPtr.Zero;

		private Int32 bufferSize = 0x20000;

		/// <summary>
		/// Stays true until FindPosition locates the start record; it selects the read flags and
		/// decides whether a batch is searched or served directly.
		/// </summary>
		private Boolean isFirstRead = true;

		private IList<EventLogRecordWrapper> records = new List<EventLogRecordWrapper>();

		/// <summary>
		/// Position in records of the last record returned; -1 means nothing from the current batch
		/// has been handed out yet.
		/// </summary>
		private Int32 index = -1;

		public RecordEnumerator(OpenHandleInfo openHandleInfo, EventLogPosition eventLogPosition, Direction direction, Direction initialDirection)
		{
			this.openHandleInfo = openHandleInfo;
			position = eventLogPosition;
			seekDirection = direction;
			readDirection = initialDirection;

			buffer = Marshal.AllocHGlobal(bufferSize);
			handle = new EventLogHandle(openHandleInfo);
		}		

		public EventLogRecordWrapper Current
		{
			get
            {
				return current;
            }
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or
		/// resetting unmanaged resources.
		/// </summary>
		///
		/// <remarks>
		/// This method is executed automatically when an object is no longer needed.
		/// It should not be called explicitly unless necessary.
		/// </remarks>
		[SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		///
		/// <param name="disposing">
		/// <b>true</b> to release both managed and unmanaged resources;
		/// <b>false</b> to release only unmanaged resources.
		/// </param>
		protected virtual void Dispose(bool disposing)
		{
			// The handle is released only when disposing is true; the buffer is freed either way.
			if (disposing)
			{				
				handle.Dispose();
			}

			// Free the unmanaged memory.
			if (buffer != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(buffer);
			}
		}

		object IEnumerator.Current
		{
			get
			{
				return current;
			}
		}

		public Boolean MoveNext()
		{
			

			// A new batch is read only once every record of the current one has been returned;
			// false from ReadNextRecords ends the enumeration.
			if (this.index >= this.records.Count - 1 && !ReadNextRecords() )
				 return false;

			//CheckSerie
			if (current != null && current.RecordNumber != this.records[this.index + 1].RecordNumber - 1u)
				throw new Exception();

			// Before this step, each new record's number must be exactly one more than the
			// previously returned record's, or a plain Exception is thrown; the first record skips
			// that check because current is still null.
			this.current = this.records[++this.index];
			return true;

		}

		/// <summary>
		/// The first read seeks, or reads sequentially after the fallback, in seekDirection; every
		/// later read is sequential in readDirection; any other Direction value adds no direction
		/// flag.
		/// </summary>
		private ReadFlags GetReadFlags()
		{
			ReadFlags flags = 0;
			if (isFirstRead)
			{
				flags = (!useSequentialSeek) ? (ReadFlags.EventLogSeekRead) : ReadFlags.EventLogSequentialRead;
				switch (seekDirection)
				{
					case Direction.Backward:
						flags |= ReadFlags.EventLogBackwardsRead;
						break;
					case Direction.Forward:
						flags |= ReadFlags.EventLogForwardsRead;
						break;
					default:
						break;
				}
			}
			else
			{
				flags = ReadFlags.EventLogSequentialRead;

				switch (this.readDirection)
				{
					case Direction.Backward:
						flags |= ReadFlags.EventLogBackwardsRead;
						break;
					case Direction.Forward:
						flags |= ReadFlags.EventLogForwardsRead;
						break;
					default:
						break;
				}
			}
			return flags;
		}

		private void ClearRecords()
		{
			this.records.Clear();
			this.index = -1;
		}

		private Boolean ReadNextRecords()
		{
			this.ClearRecords();

			Int32 error;
			// The start record number is passed on every call, but ReadEventLog uses it only for
			// seek reads.
			UInt32 recordNumber = (UInt32)this.position.RecordNumber;

			while (true)
			{
				ReadFlags flags = GetReadFlags();

				if (!NativeMethods.ReadEventLog(handle.Handle, flags, recordNumber, buffer, bufferSize, out int bytesRead, out Int32 minBytesNeeded))
				{
					error = Marshal.GetLastWin32Error();
					// This error comes with minBytesNeeded, so the buffer is resized to exactly
					// that size and the same read is retried.
					if (error == 122)
					{
						bufferSize = minBytesNeeded;
						buffer = Marshal.ReAllocHGlobal(buffer, new IntPtr(bufferSize));
						continue;
					}
					if (error == ERROR_HANDLE_EOF)
					{
						if (isFirstRead)
						{
							throw new RecordNotFoundException();
						}

						return false;
					}
					if (error == 87 && !useSequentialSeek)
					{
						useSequentialSeek = true;
						continue;
					}

					throw new Win32Exception(error);
				}

				// Each successful read replaces the batch; the wrappers point into buffer, so they
				// hold only until the next read or reallocation.
				records = ParseRecords(buffer, bytesRead);

				// Once the start is found, later batches are served from index -1.
				if (!isFirstRead)
					return true;

				if (FindPosition(records, position, seekDirection))
				{
					isFirstRead = false;
					if (seekDirection == readDirection)
						break;

					// When the directions differ, index becomes the distance from the batch's last
					// record to the start, minus one. The loop then reads again sequentially in
					// readDirection, which replaces records but keeps this index.
					this.index = (Int32)Math.Abs(((Int64)records[records.Count - 1].RecordNumber) - (Int64)recordNumber) - 1;
				}
			}

			// Places index one before the start record so MoveNext's pre-increment returns it: for
			// a batch numbered 10 to 14 (Count 5) with start 12, 5 - |14 - 12| - 2 = 1, so the
			// next record is records[2], number 12.
			this.index = this.records.Count - (Int32)Math.Abs(((Int64)(records[records.Count - 1].RecordNumber)) - (Int64)recordNumber) - 2;

			return true;
		}

		private IList<EventLogRecordWrapper> ParseRecords(IntPtr intPtr, Int32 num1)
		{
			List<EventLogRecordWrapper> list = new List<EventLogRecordWrapper>();
			UInt32 num2 = 0;
			while (num2 < num1)
			{
				// Each offset is the sum of the preceding records' Length fields, so num1 must be
				// the bytesRead of the same read.
				IntPtr intPtr2 = new IntPtr(intPtr.ToInt64() + num2);
				EventLogRecord eventLogRecord = (EventLogRecord)Marshal.PtrToStructure(intPtr2, typeof(EventLogRecord));
				list.Add(new EventLogRecordWrapper(eventLogRecord, intPtr2));
				num2 += eventLogRecord.Length;
			}
			return list;
		}

		private Boolean FindPosition(IList<EventLogRecordWrapper> list, EventLogPosition eventLogPosition, Direction direction)
		{
			foreach (EventLogRecordWrapper item in list)
			{
				EventLogPosition other = new EventLogPosition(item.RecordNumber, item.TimeWritten);
				if (eventLogPosition.Equals(other))
				{
					return true;
				}
				// Reaching a later record (forward) or an earlier one (backward) than the start's
				// time means the start was passed, so it is reported as not found; returning false
				// instead makes the caller read the next batch.
				if ((direction == Direction.Forward && eventLogPosition.TimeWritten < other.TimeWritten) || (direction == Direction.Backward && eventLogPosition.TimeWritten > other.TimeWritten))
				{
					throw new RecordNotFoundException();
				}
			}
			return false;
		}

		/// <summary>
		/// Does nothing, so the enumeration cannot be restarted.
		/// </summary>
		public void Reset()
		{
		}
	}
}
