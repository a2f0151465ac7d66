using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using SCMLib.EventAnalysis.Events;

namespace SCMLib.EventLogManagement
{
	/// <summary>
	/// Yields event XML strings in batches; when a start position is given, the first batch starts
	/// at that record after checking its time matches.
	/// </summary>
	internal class EtwRecordXmlEnumerator : IEnumerator<string>
	{
		private OpenHandleInfo logInfo;

		private EventLogPosition direction;

		private EtwEventLogHandle eventLog;

		private bool strict;

		private string current;

		// buffersize determines performance.
		// It is the number of entries to return each iteration.
		// However, it also consumes more memory.
		private IntPtr numPtr = IntPtr.Zero;

		private int maxEvents = 100;

		private bool firstPass = true;

		private IList<string> contents = new List<string>();

		private int count = -1;

		public EtwRecordXmlEnumerator(OpenHandleInfo logInfo, EventLogPosition direction, Direction resultDirection, Direction queryDirection, bool strict, bool detailedExceptions)
		{
			this.logInfo = logInfo;
			this.direction = direction;

			// Initial means read from the start with no seek or time check.
			if (direction == EventLogPosition.Initial)
			{
				firstPass = false;
			}

			numPtr = Marshal.AllocHGlobal(maxEvents * IntPtr.Size);
			eventLog = new EtwEventLogHandle(logInfo, queryDirection, strict);
			// The detailedExceptions argument is stored in strict and picks how the first record
			// number is found.
			this.strict = detailedExceptions;
		}

		internal static string GetFirstRecord(string logName)
		{
			var enr = new EtwRecordXmlEnumerator(new OpenHandleInfo(logName), EventLogPosition.Initial, Direction.Forward, Direction.Forward, true, true);
			using (enr)
			{
				if (enr.MoveNext())
				{
					return enr.Current;
				}
			}

			return null;
		}

		internal static EventLogPosition GetFirstRecordPosition(string logName)
		{
			var rec = GetFirstRecord(logName);

			if (rec == null)
			{
				return EventLogPosition.Initial;
			}

			ulong recid;
			if (!XmlEventBase.TryGetEventRecordId(rec, out recid))
			{
				recid = 1;
			}

			return new EventLogPosition(recid, XmlEventBase.GetEventTw(rec));
		}

		public string Current => current;

		[SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		public void Dispose()
		{
			// Dispose takes the place of the Finalize method if you're inheriting directly from Object 
			// Pass true for disposing, since we want to clean up managed resources also, not just unmanaged
			Dispose(/* disposing */ true);

			// Tell the garbage collector that it should not bother finalizing this object
			// when it's collected because we've already finalized it here
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				eventLog.Dispose();
			}

			if (numPtr != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(numPtr);
			}
		}

		object IEnumerator.Current => current;

		public bool MoveNext()
		{
			// Fetches a new batch only after every item of the current one has been returned.
			if (count >= contents.Count - 1)
			{
				if (!Next())
				{
					return false;
				}
			}

			// check if skipped any records. It can be in case somebody cleared the EventLog
			ulong prevRecId = 0, currRecId = 0;
			if (current != null)
			{
				// Consecutive records must differ by exactly one; a gap, as after clearing the
				// log, throws instead of silently skipping records.
				if (XmlEventBase.TryGetEventRecordId(current, out prevRecId) && XmlEventBase.TryGetEventRecordId(contents[count + 1], out currRecId))
				{
					if (prevRecId != (currRecId - 1))
					{
						throw new Exception();
					}
				}
			}

			current = contents[++count];

			return true;
		}

		private void ClearRead()
		{
			contents.Clear();
			count = -1;
		}

		private bool Next()
		{
			ClearRead();
			var events = 0;

			var timeout = 10000;

			// The seek and one-record time check run once; firstPass then clears so later batches
			// continue from the current position.
			if (firstPass)
			{
				var first = strict ? GetFirstRecordPosition(logInfo.LogName).RecordNumber : EtwEventLogWrapper.GetOldestRecordId(logInfo.LogName);

				ulong offset;
				var lastPosRecordNumber = direction.RecordNumber;
				if (first <= lastPosRecordNumber)
				{
					offset = lastPosRecordNumber - first;
				}
				else
				{
					offset = lastPosRecordNumber + (ulong.MaxValue - first);
				}

				var bSeek = NativeMethods.EvtSeek(eventLog.Handle, offset, IntPtr.Zero, 0, EvtSeekFlags.EvtSeekRelativeToFirst | EvtSeekFlags.EvtSeekStrict);
				if (!bSeek)
				{
					var lasterr = Marshal.GetLastWin32Error();

					if (lasterr == EtwEventLogWrapper.ELEMENT_NOT_FOUND)
					{
						throw new RecordNotFoundException();
					}

					throw new Win32Exception(lasterr);
				}

				IntPtr numPtr = IntPtr.Zero;
				try
				{
					numPtr = Marshal.AllocHGlobal(IntPtr.Size);
					var bNext = NativeMethods.EvtNext(eventLog.Handle, 1, numPtr, timeout, 0, out events);

					if (bNext)
					{
						// The stored position is accepted only if the record's time is within one
						// second of it.
						var ev = (direction.TimeWritten - XmlEventBase.GetEventTw(EtwEventLogWrapper.ReadBuffer(numPtr, 1)[0])).Duration();

						if (ev >= TimeSpan.FromSeconds(1))
						{
							throw new RecordNotFoundException();
						}

						firstPass = false;
					}
					else
					{
						var lasterr1 = Marshal.GetLastWin32Error();

						if (lasterr1 == EtwEventLogWrapper.ERROR_NO_MORE_ITEMS)
						{
							throw new RecordNotFoundException();
						}

						throw new Win32Exception(lasterr1);
					}
				}
				finally
				{
					if (events != 0 && !NativeMethods.EvtClose(Marshal.ReadIntPtr(numPtr)))
					{
						try
						{
							throw new Win32Exception(Marshal.GetLastWin32Error());
						}
						catch
						{
							// can be already closed
						}
					}

					if (numPtr != IntPtr.Zero)
					{
						Marshal.FreeHGlobal(numPtr);
					}
				}
			}

			while (true)
			{
				try
				{
					var result = NativeMethods.EvtNext(eventLog.Handle, maxEvents, this.numPtr, timeout, 0, out events);

					if (!result)
					{
						var lasterr = Marshal.GetLastWin32Error();

						if (lasterr == 122L /*ERROR_INSUFFICIENT_BUFFER*/)
						{
							// On ERROR_INSUFFICIENT_BUFFER, events gives the needed slot count;
							// the handle array grows and the call is retried.
							maxEvents = events;
							this.numPtr = Marshal.ReAllocHGlobal(this.numPtr, new IntPtr(maxEvents * IntPtr.Size));
							continue;
						}

						if (lasterr == EtwEventLogWrapper.ERROR_NO_MORE_ITEMS)
						{
							// can be the case when we are looking for position. And we can not find out the end of the log
							// since the Evt api do not return item count in the etl file
							if (firstPass)
							{
								throw new RecordNotFoundException();
							}

							return false;
						}

						throw new Win32Exception(lasterr);
					}

					contents = EtwEventLogWrapper.ReadBuffer(this.numPtr, events);
				}
				finally
				{
					// Handles are closed right after rendering, so only XML strings outlive each
					// batch.
					if (events != 0)
					{
						EtwEventLogWrapper.FreeBuffer(this.numPtr, events);
					}
				}

				break;
			}

			return true;
		}

		public void Reset()
		{
		}
	}
}
