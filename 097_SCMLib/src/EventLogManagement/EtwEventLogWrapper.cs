/*
 * Finds a saved event position inside a log file and supplies the native helpers shared with the
 * enumerator. FindPosition opens a forward query through EtwEventLogHandle and seeks by the record
 * distance from the log's first record. It fetches that one event and accepts it only if its
 * written time is within a second of the saved time. The static helpers read 64-bit log
 * properties, render a block of EvtNext handles to XML, and close those handles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SCMLib.EventLogManagement
{
	internal class EtwEventLogWrapper
	{
		/// <summary>
		/// Win32 error codes compared against Marshal.GetLastWin32Error after native calls.
		/// </summary>
		internal const int ELEMENT_NOT_FOUND = 1168;

		internal const int ERROR_INVALID_PARAMETER = 87;

		internal const int ERROR_NO_MORE_ITEMS = 259;

		private OpenHandleInfo logInfo;

		private int maxEvents = 10000;

		private bool strict;

		private bool detailedExceptions;

		public EtwEventLogWrapper(string logName, string machineName, bool strict, bool detailedExceptions)
		{
			logInfo = new OpenHandleInfo(logName, machineName);
			this.strict = strict;
			this.detailedExceptions = detailedExceptions;
		}

		public EtwEventLogWrapper(string logName, bool strict, bool detailedExceptions)
		{
			logInfo = new OpenHandleInfo(logName);
			this.strict = strict;
			this.detailedExceptions = detailedExceptions;
		}

		internal static ulong GetOldestRecordId(string logName)
		{
			return GetLongInfo(logName, EvtLogPropertyId.EvtLogOldestRecordNumber);
		}

		internal static ulong GetNumOfRecords(string logName)
		{
			return GetLongInfo(logName, EvtLogPropertyId.EvtLogNumberOfLogRecords);
		}

		private static ulong GetLongInfo(string logName, EvtLogPropertyId infoId)
		{
			// Only these two properties are read back as unsigned 64-bit variant values, so any
			// other id is rejected before the log is opened.
			if ((infoId != EvtLogPropertyId.EvtLogOldestRecordNumber) && (infoId != EvtLogPropertyId.EvtLogNumberOfLogRecords))
			{
				throw new ArgumentOutOfRangeException("EvtLogPropertyId unexpected", infoId, null);
			}

			IntPtr logHandle = IntPtr.Zero;
			IntPtr propertyValue = IntPtr.Zero;

			try
			{
				var tmp = NativeMethods.EvtOpenLog(IntPtr.Zero, logName, EvtOpenLogFlags.EvtOpenFilePath);
				if (tmp != IntPtr.Zero)
				{
					logHandle = tmp;
				}
				else
				{
					throw new Win32Exception(Marshal.GetLastWin32Error());
				}


				var bufferSize = 64;
				propertyValue = Marshal.AllocHGlobal(bufferSize);

				int actual;
				if (!NativeMethods.EvtGetLogInfo(logHandle, infoId, bufferSize, propertyValue, out actual))
				{
					throw new Win32Exception(Marshal.GetLastWin32Error());
				}

				return ((EvtVariant)Marshal.PtrToStructure(propertyValue, typeof(EvtVariant))).UInt64Val;
			}
			finally
			{
				if (propertyValue != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(propertyValue);
				}

				if (logHandle != IntPtr.Zero)
				{
					NativeMethods.EvtClose(logHandle);
				}
			}
		}

		public bool FindPosition(EventLogPosition position)
		{
			return FindPositionForwards(position);
		}

		public bool FindPositionForwards(EventLogPosition position)
		{
			return FindPositionMatchTime(position, true);
		}

		private bool FindPositionMatchTime(EventLogPosition position, bool seekForwards)
		{
			EtwEventLogHandle eventLogHandle = null;
			IntPtr numPtr = IntPtr.Zero;
			var events = 0;

			try
			{
				eventLogHandle = new EtwEventLogHandle(logInfo, seekForwards ? Direction.Forward : Direction.Backward, strict);

				// Reading Handle forces the query open here, so an open failure surfaces before
				// the first record number is looked up.
				_ = eventLogHandle.Handle;

				ulong offset = 0;
				// The first record number comes from rendering the first event when
				// detailedExceptions is set, otherwise from the log's oldest-record property.
				var first = detailedExceptions ? EtwRecordXmlEnumerator.GetFirstRecordPosition(logInfo.LogName).RecordNumber : GetOldestRecordId(logInfo.LogName);

				var lastPosRecordNumber = position.RecordNumber;
				// The offset is the distance from the first record: first 5 and saved 12 give 7.
				// If the saved number is below the first, ulong.MaxValue is the wrap point, so
				// first 10 and saved 3 give ulong.MaxValue - 7.
				if (first <= lastPosRecordNumber)
				{
					offset = lastPosRecordNumber - first;
				}
				else
				{
					offset = lastPosRecordNumber + (ulong.MaxValue - first);
				}

				var bSeek = NativeMethods.EvtSeek(eventLogHandle.Handle, offset, IntPtr.Zero, 0, EvtSeekFlags.EvtSeekRelativeToFirst | EvtSeekFlags.EvtSeekStrict);
				if (!bSeek)
				{
					var lasterr = Marshal.GetLastWin32Error();

					// No record at that offset means the position is not in this log, which is
					// reported as false rather than thrown.
					if (lasterr == ELEMENT_NOT_FOUND)
					{
						return false;
					}

					throw new Win32Exception(lasterr);
				}

				numPtr = Marshal.AllocHGlobal(IntPtr.Size);
				var bNext = NativeMethods.EvtNext(eventLogHandle.Handle, 1, numPtr, maxEvents, 0, out events);
				if (bNext)
				{
					var ev = (SCMLib.EventAnalysis.Events.XmlEventBase.GetEventTw(ReadBuffer(numPtr, 1)[0]) - position.TimeWritten).Duration();

					// The fetched record matches only if its written time is within one second of
					// the saved time on either side, because Duration is the absolute difference.
					if (ev < TimeSpan.FromSeconds(1))
					{
						return true;
					}

					return false;
				}

				var lasterr1 = Marshal.GetLastWin32Error();

				if (lasterr1 == ERROR_NO_MORE_ITEMS)
				{
					return false;
				}

				throw new Win32Exception(lasterr1);
			}
			finally
			{
				if (eventLogHandle != null)
				{
					eventLogHandle.Dispose();
				}

				// If EvtNext returned an event, its handle is closed here and any close failure is
				// swallowed; the slot buffer is freed after that.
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

		/// <summary>
		/// Each buffer slot holds one event handle, read at pointer-size strides: three events in a
		/// 64-bit process sit at offsets 0, 8 and 16. One render buffer starts at 1024 bytes, is
		/// reused for every event and only grows. The handles stay open; the caller closes them.
		/// </summary>
		internal static IList<string> ReadBuffer(IntPtr buffer, int totalEvents)
		{
			var list = new List<string>();
			var numPtr = IntPtr.Zero;
			var initialSize = 1024;

			try
			{
				numPtr = Marshal.AllocHGlobal(initialSize);
				for (var i = 0; i < (totalEvents * IntPtr.Size); i += IntPtr.Size)
				{
					var eventHandle = Marshal.ReadIntPtr(buffer, i);

					int bufferLength;
					int propertyCount;

					while (true)
					{
						if (NativeMethods.EvtRender(IntPtr.Zero, eventHandle, EvtRenderFlags.EvtRenderEventXml, initialSize, numPtr, out bufferLength, out propertyCount))
						{
							break;
						}

						var lasterr = Marshal.GetLastWin32Error();

						// When the buffer is too small, EvtRender reports the needed size in
						// bufferLength, so the buffer is reallocated to that size and the same
						// event is rendered again.
						if (lasterr == 122L /*ERROR_INSUFFICIENT_BUFFER*/)
						{
							initialSize = bufferLength;
							numPtr = Marshal.ReAllocHGlobal(numPtr, new IntPtr(initialSize));

							continue;
						}

						throw new Win32Exception(lasterr);
					}

					var str = Marshal.PtrToStringUni(numPtr);

					list.Add(str);
				}
			}
			finally
			{
				if (numPtr != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(numPtr);
				}
			}
			return list;
		}

		internal static void FreeBuffer(IntPtr buffer, int totalEvents)
		{
			// Closes each handle in the block in order and stops with a Win32Exception at the
			// first close that fails.
			for (var i = 0; i < (totalEvents * IntPtr.Size); i += IntPtr.Size)
			{
				if (!NativeMethods.EvtClose(Marshal.ReadIntPtr(buffer, i)))
				{
					throw new Win32Exception(Marshal.GetLastWin32Error());
				}
			}
		}
	}
}
