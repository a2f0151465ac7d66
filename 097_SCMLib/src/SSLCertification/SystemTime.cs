/*
 * Mirrors the native SYSTEMTIME as eight 16-bit fields for interop.
 */
using System.Runtime.InteropServices;

namespace SCMLib.SSLCertification
{
    /// <summary>
    /// The native SYSTEMTIME the certificate calls take.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct SystemTime
    {
        /// <summary>
        /// Declaration order is the marshaled order, so reordering fields breaks native calls.
        /// </summary>
        public ushort wYear;
        public ushort wMonth;
        public ushort wDayOfWeek;
        public ushort wDay;
        public ushort wHour;
        public ushort wMinute;
        public ushort wSecond;
        public ushort wMilliseconds;
    }
}
