/*
 * Native layout of the per-file record that GetFileInformationByHandle fills, with its size split
 * into two 32-bit halves.
 */
using System.IO;
using System.Runtime.InteropServices;

namespace FSCRLib.UFunctions
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct ByHandleFileInformation
	{
		internal FileAttributes dwFileAttributes;

		internal FileTime ftCreationTime;

		internal FileTime ftLastAccessTime;

		internal FileTime ftLastWriteTime;

		internal uint dwVolumeSerialNumber;

		internal uint nFileSizeHigh;

		internal uint nFileSizeLow;

		internal uint nNumberOfLinks;

		internal uint nFileIndexHigh;

		internal uint FileIndexLow;

		/// <summary>
		/// Joins the halves, so high 1 and low 5 give 4294967301.
		/// </summary>
		public long FileSize => ((long)nFileSizeHigh << 32) + nFileSizeLow;
	}
}
