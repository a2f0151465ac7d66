/*
 * Native file-information record, laid out in declaration order so GetFileInformationByHandle can
 * fill it; EtlLogGrabber uses it after a failed copy.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace SCMLib.EventLogManagement.EventTracing
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct ByHandleFileInformation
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

        public Int64 FileSize
        {
            // Joins the two 32-bit halves into one size, e.g. high 1 and low 5 give 4294967296 + 5
            // = 4294967301.
            get { return (Int64)(((UInt64) nFileSizeHigh << 32) + nFileSizeLow); }
        }
    }
}
