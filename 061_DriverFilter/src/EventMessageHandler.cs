/*
 * Turns one driver event message into a process name and a file path. ParsePayload first checks
 * that the message, minus its reply area, is exactly one marshalled EventHeader. It then reads
 * that header and records its FileId. When the body status is 1, it copies the two Unicode strings
 * through NativeMethods.CopyUnicodeString into managed strings. The status-rejection path, the
 * allocation-failure path and the normal path each append exactly two Details entries, process
 * name first and file path second, using empty strings where a value is absent or could not be
 * copied.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

using DriverFilter.CommonTypes;

internal sealed class EventMessageHandler : EventRecordBase
{
	internal EventMessageHandler(IntPtr data, int size) : base(data, size) { }

	protected override void ParsePayload(IntPtr pMessage, int dwMessageSize, int dwReplySize)
	{
		try
		{
			// The counter is bumped before any validation, so messages rejected below are counted
			// as well.
			PortStatistics.IncrementCounter09();

			// The reply area is excluded from the comparison. For example, a 600-byte message with
			// 64 reply bytes passes only if EventHeader marshals to 536 bytes.
			if (dwMessageSize - dwReplySize != Marshal.SizeOf(typeof(DriverProtocol.Structures.EventHeader)))
			{
				HasError = true;
				Logger.Error(StringDecoder.ResolveString(-1547225197), "Unexpected message received from user mode: " + dwMessageSize.ToString(CultureInfo.InvariantCulture) + " " + dwReplySize.ToString(CultureInfo.InvariantCulture) + " " + Marshal.SizeOf(typeof(DriverProtocol.Structures.EventHeader)).ToString(CultureInfo.InvariantCulture));
				return;
			}

			var data = (DriverProtocol.Structures.EventHeader)Marshal.PtrToStructure(pMessage, typeof(DriverProtocol.Structures.EventHeader));

			FileId = data.Header.FileId;

			// A non-1 status still yields two empty Details entries but leaves HasError unset,
			// unlike the size mismatch above.
			if (data.Body.Status != 1)
			{
				Logger.Error(StringDecoder.ResolveString(-1547225197), StringDecoder.ResolveString(-1547228816));
				Details.Add(String.Empty);
				Details.Add(String.Empty);
				return;
			}

			String processName = String.Empty;
			String filePath = String.Empty;

			eventType = EventId.ProcessFileAccess;

			// Both string descriptors are found by adding fixed layout offsets to the message
			// start. The arithmetic is done in 64 bits so it is correct on both pointer sizes.
			var pProcessName = new IntPtr(pMessage.ToInt64() + DriverProtocol.Structures.EventHeader.EventBody.Layout.ProcessNameOffset);
			var pFilePath = new IntPtr(pMessage.ToInt64() + DriverProtocol.Structures.EventHeader.EventBody.Layout.FilePathOffset);

			IntPtr pProcessNameStructPtr = IntPtr.Zero, pFilePathStructPtr = IntPtr.Zero, pProcessNameStruct = IntPtr.Zero, pFilePathStruct = IntPtr.Zero;
			
			try
			{
				// These four unmanaged cells are out-parameters for CopyUnicodeString. Each string
				// gets one cell that receives the native buffer pointer and one Int32 cell that
				// receives the length in characters.
				pProcessNameStructPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)));
				pFilePathStructPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)));
				pProcessNameStruct = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Int32)));
				pFilePathStruct = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Int32)));
			}
			catch (Exception e)
			{
				// AllocHGlobal throws on failure, so only the cells allocated before the failing
				// call are non-zero and released here.
				if (pProcessNameStructPtr != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pProcessNameStructPtr);
				}
				if (pFilePathStructPtr != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pFilePathStructPtr);
				}
				if (pProcessNameStruct != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pProcessNameStruct);
				}
				if (pFilePathStruct != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pFilePathStruct);
				}
				Logger.Error(StringDecoder.ResolveString(-1547225197), "Unexpected file scan result received from user mode: " + e.ToString());
				Details.Add(String.Empty);
				Details.Add(String.Empty);
				return;
			}
			
			if (data.Body.ProcessName.Present == 1)
			{
				// The process name is copied with a fixed length argument of 15, while the file
				// path below uses the length carried in the header.
				if (NativeMethods.CopyUnicodeString(pProcessName, 1, 15, pProcessNameStructPtr, pProcessNameStruct))
				{
					var pStringData = Marshal.ReadIntPtr(pProcessNameStructPtr);
					var stringLength = Marshal.ReadInt32(pProcessNameStruct);
					// A zero length keeps the empty string, yet the native buffer returned by the
					// copy is still released.
					if (stringLength != 0)
					{
						processName = Marshal.PtrToStringUni(pStringData, stringLength);
					}
					NativeMethods.FreeStringBuffer(pStringData);
				}
				else
				{
					processName = String.Empty;
					// The error code is read immediately after the failed call, before any other
					// interop call can replace it.
					int lastError = Marshal.GetLastWin32Error();
					Logger.Error(StringDecoder.ResolveString(-1547225197), "Failed to convert process name unicode string to ansi: " + lastError.ToString(CultureInfo.InvariantCulture));
				}
			}
			else
			{
				Logger.Error(StringDecoder.ResolveString(-1547225197), StringDecoder.ResolveString(-1547229176));
				processName = String.Empty;
			}

			if (data.Body.FilePath.Present == 1)
			{
				if (NativeMethods.CopyUnicodeString(pFilePath, 1, data.Body.FilePath.Length, pFilePathStructPtr, pFilePathStruct))
				{
					var pStringData = Marshal.ReadIntPtr(pFilePathStructPtr);
					var stringLength = Marshal.ReadInt32(pFilePathStruct);
					if (stringLength != 0)
					{
						filePath = Marshal.PtrToStringUni(pStringData, stringLength);
					}
					NativeMethods.FreeStringBuffer(pStringData);
				}
				else
				{
					filePath = String.Empty;
					int lastError = Marshal.GetLastWin32Error();
					Logger.Error(StringDecoder.ResolveString(-1547225197), "Failed to convert file name unicode string to ansi: " + lastError.ToString(CultureInfo.InvariantCulture));
				}
			}
			else
			{
				Logger.Error(StringDecoder.ResolveString(-1547225197), StringDecoder.ResolveString(-1547229022));
				filePath = String.Empty;
			}

			if (pFilePathStructPtr != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(pFilePathStructPtr);
			}

			if (pProcessNameStructPtr != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(pProcessNameStructPtr);
			}
			
			if (pFilePathStruct != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(pFilePathStruct);
			}

			if (pProcessNameStruct != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(pProcessNameStruct);
			}

			// Process name is appended before file path; this positional order matches the
			// empty-string paths above.
			Details.Add(processName);
			Details.Add(filePath);
		}
		catch (Exception e)
		{
			// An exception here can leave Details with fewer than two entries, so HasError is set
			// for callers to check.
			Logger.Error(StringDecoder.ResolveString(-1547225197), "Unexpected file scan result received from user mode: " + e.ToString());
			HasError = true;
		}
	}
}
