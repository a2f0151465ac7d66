/*
 * Opens a trace file for appending through raw Win32 calls, so that a newly created file gets a
 * caller-supplied security descriptor at creation. OpenTraceFile normalizes the path and checks
 * whether a regular file exists there. It then either opens that file or creates a new one with
 * the FileSecurity. Both routes end in OpenFile, which returns a write-only FileStream positioned
 * at the end.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Text;
using Microsoft.Win32.SafeHandles;
using Ellavan.PEA.Library;

internal sealed class TraceFileOpener : ITraceFileOperator
{
	[DllImport("kernel32.dll", BestFitMapping = false, CharSet = CharSet.Unicode, SetLastError = true)]
	internal static extern uint GetFileAttributesExW(string A_0, int A_1, ref TraceFileOpener.FileAttributeData A_2);

	[DllImport("kernel32.dll")]
	internal static extern uint SetErrorMode(uint x);

	[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
	private static extern IntPtr CreateFileW(string A_0, uint A_1, uint A_2, IntPtr A_3, uint A_4, uint A_5, IntPtr A_6);

	[DllImport("Kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
	private static extern uint GetFullPathNameW(string A_0, uint A_1, StringBuilder A_2, ref IntPtr A_3);

	public FileStream OpenTraceFile(string filePath, FileSecurity security)
	{
		filePath = TraceFileOpener.GetFullPath(filePath);
		if (TraceFileOpener.IsExistingFile(filePath))
		{
			return TraceFileOpener.OpenExisting(filePath);
		}
		return TraceFileOpener.CreateWithSecurity(filePath, security);
	}

	private static bool IsExistingFile(string lpFilePath)
	{
		TraceFileOpener.FileAttributeData data;
		data = default(TraceFileOpener.FileAttributeData);
		// Error mode 1 suppresses the system's critical-error dialog during the query; the
		// previous mode is restored in finally.
		uint num = TraceFileOpener.SetErrorMode(1U);
		try
		{
			uint num2 = TraceFileOpener.GetFileAttributesExW(lpFilePath, 0, ref data);
			if (num2 > 0U)
			{
				// A nonzero return means the path exists; bit 16 is the directory attribute, so a
				// directory counts as not an existing file and the create route is taken.
				return (data.FileAttributes & 16U) == 0U;
			}
			return false;
		}
		finally
		{
			TraceFileOpener.SetErrorMode(num);
		}
	}

	private static string GetFullPath(string filePath)
	{
		string text = filePath;
		// The loader string is prepended unless already present, before GetFullPathNameW expands
		// the path into a 32768-character buffer.
		if (!text.StartsWith(ResourceStringLoader.GetString(1030560995)))
		{
			text = ResourceStringLoader.GetString(1030560995) + text;
		}
		StringBuilder stringBuilder = new StringBuilder(32768);
		IntPtr zero = IntPtr.Zero;
		uint fullPathNameW = TraceFileOpener.GetFullPathNameW(text, (uint)stringBuilder.Capacity, stringBuilder, ref zero);
		if (fullPathNameW == 0U)
		{
			// On failure the original input is returned, without the prefix.
			return filePath;
		}
		return stringBuilder.ToString();
	}

	private static FileStream CreateWithSecurity(string filePath, FileSecurity fileSecurity)
	{
		TraceFileOpener.SecurityAttributes attributes;
		attributes = default(TraceFileOpener.SecurityAttributes);
		attributes.Length = (uint)Marshal.SizeOf<TraceFileOpener.SecurityAttributes>(attributes);
		byte[] securityDescriptorBinaryForm = fileSecurity.GetSecurityDescriptorBinaryForm();
		IntPtr descriptorPtr = IntPtr.Zero;
		IntPtr attributesPtr = IntPtr.Zero;
		FileStream result;
		try
		{
			attributesPtr = Marshal.AllocHGlobal((int)attributes.Length);
			descriptorPtr = Marshal.AllocHGlobal(securityDescriptorBinaryForm.Length);
			Marshal.Copy(securityDescriptorBinaryForm, 0, descriptorPtr, securityDescriptorBinaryForm.Length);
			attributes.SecurityDescriptor = descriptorPtr;
			Marshal.StructureToPtr<TraceFileOpener.SecurityAttributes>(attributes, attributesPtr, false);
			// Disposition 1 creates only a new file, so an existing file at this path surfaces as
			// a Win32Exception from OpenFile.
			result = TraceFileOpener.OpenFile(filePath, 1U, attributesPtr);
		}
		finally
		{
			if (descriptorPtr != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(descriptorPtr);
				descriptorPtr = IntPtr.Zero;
			}
			if (attributesPtr != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(attributesPtr);
				attributesPtr = IntPtr.Zero;
			}
		}
		return result;
	}

	private static FileStream OpenFile(string filePath, uint creationDisposition, IntPtr securityAttributes)
	{
		// Access 6 requests write and append data, share mode 5 lets others read and delete, and
		// 128 is the normal attribute; the SafeFileHandle owns and closes the handle.
		SafeFileHandle safeFileHandle = new SafeFileHandle(TraceFileOpener.CreateFileW(filePath, 6U, 5U, securityAttributes, creationDisposition, 128U, IntPtr.Zero), true);
		if (safeFileHandle.IsInvalid)
		{
			throw new Win32Exception();
		}
		FileStream result = new FileStream(safeFileHandle, FileAccess.Write);
		// Seeking to the end makes writes append to existing content.
		result.Seek(0L, SeekOrigin.End);
		return result;
	}

	private static FileStream OpenExisting(string filePath)
	{
		// Disposition 3 opens only an existing file and passes no security attributes, so its
		// current descriptor is kept.
		return TraceFileOpener.OpenFile(filePath, 3U, IntPtr.Zero);
	}

	internal struct FileAttributeData
	{
		internal uint FileAttributes;

		internal uint CreationTimeLow;

		internal uint CreationTimeHigh;

		internal uint LastAccessTimeLow;

		internal uint LastAccessTimeHigh;

		internal uint LastWriteTimeLow;

		internal uint LastWriteTimeHigh;

		internal int FileSizeHigh;

		internal int FileSizeLow;
	}

	public struct SecurityAttributes
	{
		public uint Length;

		public IntPtr SecurityDescriptor;

		public uint InheritHandle;
	}
}
