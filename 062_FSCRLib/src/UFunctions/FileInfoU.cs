/*
 * Wraps one path and reads its metadata through Win32 calls. It opens a handle on first need and
 * keeps it until Dispose. In cache mode, attributes and times come from a single stored path-based
 * query. Otherwise each property queries the handle again. The static helpers add or strip the
 * long-path prefix used for native calls and split paths on the directory separator. Every public
 * instance member except ToString and Dispose fails with ObjectDisposedException after disposal.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace FSCRLib.UFunctions
{
	public class FileInfoU : IDisposable
	{
		internal const string PrefixUnc = "\\\\";

		internal const string LPPrefixLocal = "\\\\?\\";

		internal const string LPPrefixUnc = "\\\\?\\UNC\\";

		private string path;

		/// <summary>
		/// Opened once by OpenHandle and reused by Length, FileInformation, Attributes and the time
		/// properties.
		/// </summary>
		private IntPtr handle = IntPtr.Zero;

		private bool isHandleOpen;

		private bool isDisposed;

		private bool openReparsePoint;

		/// <summary>
		/// When set, Attributes and the time properties use the cached fileData. Length and
		/// FileInformation always use the handle.
		/// </summary>
		private bool cacheFileData;

		private Win32FileAttributeData fileData;

		private bool isFileDataCached;

		public string Name
		{
			get
			{
				CheckDisposed();
				// Trailing separators are trimmed first, so "C:\dir\" gives "dir". A path with no
				// separator is returned whole.
				string normPath = path.TrimEnd(Path.DirectorySeparatorChar);
				int lastSepIndex = normPath.LastIndexOf(Path.DirectorySeparatorChar);
				if (lastSepIndex == -1)
				{
					return normPath.Substring(0);
				}
				return normPath.Substring(lastSepIndex + 1);
			}
		}

		public string FullName
		{
			get
			{
				CheckDisposed();
				return path;
			}
		}

		public long Length
		{
			[SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
			get
			{
				CheckDisposed();
				OpenHandle();
				LargeInteger fileSize = default(LargeInteger);
				if (!NativeMethods.GetFileSizeEx(handle, out fileSize))
				{
					throw Win32Errors.ConvertErrorToException(Marshal.GetLastWin32Error(), "error getting file size");
				}
				// Multiplying by 2^32 joins the halves, so HighPart 1 and LowPart 5 give
				// 4294967301.
				return fileSize.HighPart * 4294967296L + fileSize.LowPart;
			}
		}

		public DateTime CreationTimeUtc
		{
			[SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
			get
			{
				CheckDisposed();
				return ConvertTime(TimesUtc.CreationTime);
			}
		}

		public DateTime LastAccessTimeUtc
		{
			[SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
			get
			{
				CheckDisposed();
				return ConvertTime(TimesUtc.LastAccessTime);
			}
		}

		public DateTime LastWriteTimeUtc
		{
			[SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
			get
			{
				CheckDisposed();
				return ConvertTime(TimesUtc.LastWriteTime);
			}
		}

		public ByHandleFileInformation FileInformation
		{
			[SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
			get
			{
				CheckDisposed();
				OpenHandle();
				ByHandleFileInformation result;
				if (!NativeMethods.GetFileInformationByHandle(handle, out result))
				{
					throw Win32Errors.ConvertErrorToException(Marshal.GetLastWin32Error(), "error getting file information");
				}
				return result;
			}
		}

		public FileAttributes Attributes
		{
			[SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
			get
			{
				CheckDisposed();
				// Cache mode answers from the single stored query. The handle path below asks the
				// file system again on every read.
				if (cacheFileData)
				{
					CacheFileData();
					return fileData.dwFileAttributes;
				}
				OpenHandle();
				ByHandleFileInformation result;
				if (!NativeMethods.GetFileInformationByHandle(handle, out result))
				{
					throw Win32Errors.ConvertErrorToException(Marshal.GetLastWin32Error(), "error getting file information");
				}
				return result.dwFileAttributes;
			}
		}

		public FileInfoU(string path)
		{
			this.path = path;
		}

		public FileInfoU(string path, bool openReparsePoint)
			: this(path)
		{
			this.openReparsePoint = openReparsePoint;
		}

		public FileInfoU(string path, bool openReparsePoint, bool cacheFileData)
			: this(path, openReparsePoint)
		{
			this.cacheFileData = cacheFileData;
		}

		public static string AddPrefix(string path)
		{
			if (path == null)
			{
				throw new ArgumentNullException("path");
			}
			// Paths that already carry either long-path prefix come back unchanged.
			if (path.StartsWith("\\\\?\\", StringComparison.OrdinalIgnoreCase) || path.StartsWith("\\\\?\\UNC\\", StringComparison.OrdinalIgnoreCase))
			{
				return path;
			}
			if (path.StartsWith("\\\\", StringComparison.OrdinalIgnoreCase))
			{
				// A UNC path such as "\\server\share" becomes "\\?\UNC\server\share".
				return path.Replace("\\\\", "\\\\?\\UNC\\");
			}
			// "C:\dir" becomes "\\?\C:\dir". A bare "C:" first gets a backslash, giving "\\?\C:\",
			// because without it the drive would mean its current directory.
			return "\\\\?\\" + AddBackSlashIfNeed(path);
		}

		public static string RemovePrefix(string path)
		{
			if (path == null)
			{
				throw new ArgumentNullException("path");
			}
			// The UNC form is checked before the plain prefix, because it also starts with "\\?\".
			if (path.StartsWith("\\\\?\\UNC\\", StringComparison.OrdinalIgnoreCase))
			{
				return path.Replace("\\\\?\\UNC\\", "\\\\");
			}
			if (path.StartsWith("\\\\?\\", StringComparison.OrdinalIgnoreCase))
			{
				return path.Replace("\\\\?\\", string.Empty);
			}
			return path;
		}

		private static string AddBackSlashIfNeed(string path)
		{
			if (path.Length == 2 && path[1] == ':')
			{
				return path + "\\";
			}
			return path;
		}

		private void OpenHandle()
		{
			if (isHandleOpen)
			{
				return;
			}
			// BackupSemantics is what lets CreateFile open directories. OpenReparsePoint opens the
			// link itself instead of its target.
			EFileAttributes attributes = EFileAttributes.BackupSemantics;
			if (openReparsePoint)
			{
				attributes |= EFileAttributes.OpenReparsePoint;
			}
			SecurityAttributes securityAttributes = default(SecurityAttributes);
			// No data access is requested, only metadata. Sharing read, write and delete keeps
			// other users of the file from blocking this open.
			handle = NativeMethods.CreateFile(AddPrefix(path), AccessMask.None, EFileShare.Read | EFileShare.Write | EFileShare.Delete, ref securityAttributes, ECreationDisposition.OpenExisting, attributes, IntPtr.Zero);
			// Read straight after CreateFile, before any other call can overwrite the last error.
			int lasterror = Marshal.GetLastWin32Error();
			if (handle == NativeMethods.INVALID_HANDLE_VALUE)
			{
				throw Win32Errors.ConvertErrorToException(lasterror, "error getting file information");
			}
			isHandleOpen = true;
		}

		private void CacheFileData()
		{
			if (isFileDataCached)
			{
				return;
			}
			try
			{
				// Tries the path-based query first, without opening a handle.
				if (!NativeMethods.GetFileAttributesEx(AddPrefix(path), GetFileExInfoLevels.GetFileExInfoStandard, ref fileData))
				{
					throw Win32Errors.ConvertErrorToException(Marshal.GetLastWin32Error(), "error getting file information");
				}
			}
			catch (UnauthorizedAccessException)
			{
				OpenHandle();
				if (!NativeMethods.GetFileInformationByHandle(handle, out var fileInfo))
				{
					throw Win32Errors.ConvertErrorToException(Marshal.GetLastWin32Error(), "error getting file information");
				}
				fileData.dwFileAttributes = fileInfo.dwFileAttributes;
				fileData.ftCreationTime = fileInfo.ftCreationTime;
				fileData.ftLastAccessTime = fileInfo.ftLastAccessTime;
				fileData.ftLastWriteTime = fileInfo.ftLastWriteTime;
				fileData.nFileSizeHigh = fileInfo.nFileSizeHigh;
				fileData.nFileSizeLow = fileInfo.nFileSizeLow;
			}
			// Set only after one of the two sources succeeds. The data is never refreshed
			// afterwards.
			isFileDataCached = true;
		}

		private void CheckDisposed()
		{
			if (isDisposed)
			{
				throw new ObjectDisposedException(ToString());
			}
		}

		[SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		public bool Exists()
		{
			CheckDisposed();
			try
			{
				// Any failure to open, including denied access, counts as not existing. On success
				// the handle stays open for later calls.
				OpenHandle();
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		[SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		public bool IsDirectory()
		{
			CheckDisposed();
			// Goes through Attributes, so it follows the same cache-mode choice.
			return (Attributes & FileAttributes.Directory) > (FileAttributes)0;
		}

		public static string GetDirectoryName(string path)
		{
			if (path == null)
			{
				throw new ArgumentNullException("path");
			}
			// Unlike GetParent, this does not trim the path first, so "C:\dir\" gives "C:\dir"
			// here and "C:" from GetParent. A path with no separator gives null.
			int index = path.LastIndexOf(Path.DirectorySeparatorChar);
			if (index != -1)
			{
				return path.Substring(0, index);
			}
			return null;
		}

		public static string GetFileName(string path)
		{
			if (path == null)
			{
				throw new ArgumentNullException("path");
			}
			string normPath = path.TrimEnd(Path.DirectorySeparatorChar);
			int lastSepIndex = normPath.LastIndexOf(Path.DirectorySeparatorChar);
			if (lastSepIndex == -1)
			{
				return normPath.Substring(0);
			}
			return normPath.Substring(lastSepIndex + 1);
		}

		public static string GetParent(string path)
		{
			if (path == null)
			{
				throw new ArgumentNullException("path");
			}
			path = path.TrimEnd(Path.DirectorySeparatorChar);
			int index = path.LastIndexOf(Path.DirectorySeparatorChar);
			if (index != -1)
			{
				return path.Substring(0, index);
			}
			return null;
		}

		public override string ToString()
		{
			return path;
		}

		private DateTime ConvertTime(TimesUtc time)
		{
			FileTime filetime = default(FileTime);
			if (cacheFileData)
			{
				CacheFileData();
				switch (time)
				{
				case TimesUtc.CreationTime:
					filetime = fileData.ftCreationTime;
					break;
				case TimesUtc.LastAccessTime:
					filetime = fileData.ftLastAccessTime;
					break;
				case TimesUtc.LastWriteTime:
					filetime = fileData.ftLastWriteTime;
					break;
				}
			}
			else
			{
				OpenHandle();
				// GetFileTime fills creation, last access and last write in that order. The
				// TimesUtc value cast below must index this array in the same order.
				FileTime[] times = new FileTime[3];
				if (!NativeMethods.GetFileTime(handle, out times[0], out times[1], out times[2]))
				{
					throw Win32Errors.ConvertErrorToException(Marshal.GetLastWin32Error(), "error getting file time");
				}
				filetime = times[(uint)time];
			}
			return ConvertTime(filetime);
		}

		public static DateTime ConvertTime(FileTime filetime)
		{
			return ConvertTime(filetime.dwLowDateTime, filetime.dwHighDateTime);
		}

		public static DateTime ConvertTime(uint lowPart, uint highPart)
		{
			// A FILETIME counts 100-nanosecond intervals from its epoch, the same unit as DateTime
			// ticks, so the joined count is added as ticks. Low 10000000 with high 0 is one second
			// past the epoch.
			long ticks = ((long)highPart << 32) + lowPart;
			return new DateTime(1601, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddTicks(ticks);
		}

		[SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			try
			{
				// Any exception from closing is swallowed, so the object is still marked disposed.
				NativeMethods.CloseHandle(handle);
			}
			catch
			{
			}
			isDisposed = true;
		}
	}
}
