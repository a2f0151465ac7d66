/*
 * Lazily opens a native event query over a log file, reading in one direction, and closes it on
 * dispose. The query is created only on the first read of Handle, so constructing the object
 * allocates no native resource. A caller that wants open errors early reads Handle once and
 * discards the value.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SCMLib.EventLogManagement
{
	/// <summary>
	/// Windows log handler
	/// </summary>
	internal class EtwEventLogHandle : IDisposable
	{
		private OpenHandleInfo logInfo;

		private Direction direction;

		private bool strict;

		private bool opened;

		private IntPtr handle = IntPtr.Zero;

		public EtwEventLogHandle(OpenHandleInfo info, Direction direction, bool strict)
		{
			logInfo = info;
			this.direction = direction;
			this.strict = strict;
		}

		public IntPtr Handle
		{
			get
			{
				EnsureEventLogOpened();
				return handle;
			}
		}

		private void EnsureEventLogOpened()
		{
			// The opened flag is set only after OpenEvenLog returns, so a failed open throws again
			// on the next Handle access rather than returning a zero handle.
			if (!opened)
			{
				OpenEvenLog();
				opened = true;
			}
		}

		private void OpenEvenLog()
		{
			// Only logs whose info has OpenBackup set can be opened here; any other log throws
			// NotSupportedException before a query is attempted.
			if (!logInfo.OpenBackup)
			{
				throw new NotSupportedException();
			}

			var flags = EvtQueryFlags.EvtQueryFilePath;

			if (direction == Direction.Forward)
			{
				flags |= EvtQueryFlags.EvtQueryForwardDirection;
			}
			else
			{
				flags |= EvtQueryFlags.EvtQueryReverseDirection;
			}

			if (strict)
			{
				flags |= EvtQueryFlags.EvtQueryTolerateQueryErrors;
			}

			handle = NativeMethods.EvtQuery(
				IntPtr.Zero,
				logInfo.LogName,
				null,
				flags
				);

			if (handle == IntPtr.Zero)
			{
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (handle != IntPtr.Zero)
			{
				try
				{
					if (!NativeMethods.EvtClose(handle))
					{
						throw new Win32Exception(Marshal.GetLastWin32Error());
					}
				}
				catch
				{
					// can be already closed
				}
			}
		}

		#endregion
	}
}
