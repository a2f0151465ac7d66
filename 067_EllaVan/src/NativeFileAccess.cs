/*
 * Opens a file for appending through direct Win32 calls. The path is made absolute with the
 * extended-length prefix, then an attribute probe chooses between opening the existing file and
 * creating a new one. Both routes go through one CreateFile wrapper that returns a FileStream
 * positioned at the end. The nested structs mirror native layouts, so their field order must stay
 * as is.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Text;
using Microsoft.Win32.SafeHandles;

internal sealed class NativeFileAccess : ISecureFileFactory
{
	/// <summary>
	/// Only Attributes is read after GetFileAttributesExW fills this struct.
	/// </summary>
	internal struct FileAttributeData
	{
		internal uint Attributes;

		internal uint CreationTimeLow;

		internal uint CreationTimeHigh;

		internal uint AccessTimeLow;

		internal uint AccessTimeHigh;

		internal uint WriteTimeLow;

		internal uint WriteTimeHigh;

		internal int SizeHigh;

		internal int SizeLow;
	}

	public struct SecurityAttributes
	{
		public uint Length;

		public IntPtr SecurityDescriptor;

		public uint InheritHandle;
	}

	[DllImport("kernel32.dll", EntryPoint = "GetFileAttributesExW", CharSet = CharSet.Unicode, SetLastError = true, BestFitMapping = false)]
	internal static extern uint GetFileAttributesExW(string longPath, int fInfoLevId, ref FileAttributeData fileAttrData);

	[DllImport("kernel32.dll", EntryPoint = "SetErrorMode")]
	internal static extern uint SetErrorMode(uint uMode);

	[DllImport("kernel32.dll", EntryPoint = "CreateFileW", SetLastError = true, CharSet = CharSet.Unicode)]
	private static extern IntPtr CreateFile(string filename, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

	[DllImport("Kernel32", EntryPoint = "GetFullPathNameW", CharSet = CharSet.Unicode, SetLastError = true)]
	private static extern uint GetFullPathName(string lpFileName, uint nBufferLength, StringBuilder lpBuffer, ref IntPtr lpFilePart);

	public FileStream CreateSecureFile(string longPath, FileSecurity secure)
	{
		longPath = ConvertToFullPath(longPath);

		if (FileExists(longPath))
			return OpenExistingForAppend(longPath);
		return OpenNewForAppend(longPath);
	}


    private static bool FileExists(string longPath)
    {
        bool exists = false;

        FileAttributeData data = new FileAttributeData();
        // Error mode 1 suppresses system critical-error dialogs during the probe; the previous
        // mode is restored in finally.
        uint old = SetErrorMode(1u);
        try
        {
            // A zero return (missing file, bad path) counts as absent. Bit 0x10 marks a directory,
            // so a directory at the path also counts as absent and leads to the create-new route.
            if (GetFileAttributesExW(longPath, 0, ref data) > 0u)
                exists = (data.Attributes & 0x10) == 0;
            else
                exists = false;
        }
        finally
        {
            SetErrorMode(old);
        }

        return exists;
    }
	private static string ConvertToFullPath(string longPath)
	{
		const string UNC_PREFIX = @"\\?\";

		string str = longPath;
		// The prefix is added only once; e.g. C:\logs\a.log becomes \\?\C:\logs\a.log before
		// resolving.
		if (!str.StartsWith(UNC_PREFIX))
		{
			str = UNC_PREFIX + str;
		}

		StringBuilder buffer = new StringBuilder(32768);
		IntPtr zero = IntPtr.Zero;
		// If GetFullPathName fails, the caller's original unprefixed path is returned.
		if (GetFullPathName(str, (uint)buffer.Capacity, buffer, ref zero) == 0u)
		{
			return longPath;
		}
		return buffer.ToString();
	}

	private static FileStream OpenNewForAppend(string longPath)
	{
		// Disposition 1 is CREATE_NEW, which fails if the file already exists; the Win32Exception
		// then reaches the caller.
		return CreateFileStream(longPath, 1u, IntPtr.Zero);
	}

	private static FileStream OpenNewForAppend(string longPath, FileSecurity secure)
	{
		SecurityAttributes t = default(SecurityAttributes);
		t.Length = (uint)Marshal.SizeOf(t);
		byte[] securityDescriptorBinaryForm = secure.GetSecurityDescriptorBinaryForm();
		IntPtr ptr = IntPtr.Zero;
		IntPtr securityAttributes = IntPtr.Zero;
		FileStream result;
		try
		{
			// Both unmanaged blocks are freed in finally after CreateFile returns or throws.
			securityAttributes = Marshal.AllocHGlobal((int)t.Length);
			ptr = Marshal.AllocHGlobal(securityDescriptorBinaryForm.Length);
			Marshal.Copy(securityDescriptorBinaryForm, 0, ptr, securityDescriptorBinaryForm.Length);
			t.SecurityDescriptor = ptr;
			Marshal.StructureToPtr(t, securityAttributes, fDeleteOld: false);
			result = CreateFileStream(longPath, 1u, securityAttributes);
		}
		finally
		{
			if (ptr != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(ptr);
				ptr = IntPtr.Zero;
			}
			if (securityAttributes != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(securityAttributes);
				securityAttributes = IntPtr.Zero;
			}
		}
		return result;
	}

	private static FileStream CreateFileStream(string longPath, uint creationDisposition, IntPtr securityAttributes)
	{
		const uint FILE_SHARE_READ = 0x00000001;
		const uint FILE_SHARE_DELETE = 0x00000004;
		const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
		const uint FILE_WRITE_DATA = 0x00000002;
		const uint FILE_APPEND_DATA = 0x00000004;

		var longPath1 = longPath;
		var desiredAccess = FILE_WRITE_DATA | FILE_APPEND_DATA;
		var shareMode = FILE_SHARE_READ | FILE_SHARE_DELETE;
		var securityAttributes1 = securityAttributes;
		var flagsAndAttributes = FILE_ATTRIBUTE_NORMAL;

		// Sharing allows other handles to read or delete the file but not write it. The
		// SafeFileHandle owns the native handle, so disposing the stream closes it.
		SafeFileHandle val = new SafeFileHandle(CreateFile(longPath1, desiredAccess, shareMode, securityAttributes1, creationDisposition, flagsAndAttributes, IntPtr.Zero), true);
		if (val.IsInvalid)
		{
			// The parameterless Win32Exception picks up the last error CreateFile recorded.
			throw new Win32Exception();
		}
		FileStream fileStream = new FileStream(val, FileAccess.Write);
		// Writes go after existing content instead of overwriting it.
		fileStream.Seek(0L, SeekOrigin.End);
		return fileStream;
	}

	private static FileStream OpenExistingForAppend(string longPath)
	{
		const uint OPEN_EXISTING = 0x00000003;
		return CreateFileStream(longPath, OPEN_EXISTING, IntPtr.Zero);
	}
}
