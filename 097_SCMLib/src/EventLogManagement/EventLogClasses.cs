/*
 * Interop enums and structs for the Windows Event Log API, whose integer values must match the
 * native constants passed to and returned by that API.
 */
using System;
using System.Runtime.InteropServices;

namespace SCMLib.EventLogManagement
{
    /// <summary>
    /// Occupies 16 bytes: the 8-byte value at offset 0, then Count at offset 8 and Type at offset
    /// 12. Value kinds other than UInt64 must be reinterpreted from UInt64Val.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct EvtVariant
    {
        [FieldOffset(0)]
        public UInt64 UInt64Val;
        [FieldOffset(8)]
        public Int32 Count;
        [FieldOffset(12)]
        public Int32 Type;
    }

    internal enum EvtLoginClass
    {
        EvtRpcLogin = 1
    }

    internal enum EvtRpcLoginFlags : uint
    {
        AuthDefault = 0,
        AuthNegotiate = 1,
        AuthKerberos = 2,
        AuthNTLM = 3,
    }

    internal struct EvtRpcLogin
    {
        public string Server;
        public string User;
        public string Domain;
        public string Password;
        public EvtRpcLoginFlags Flags;
    }

    internal enum EvtOpenLogFlags
    {
        EvtOpenChannelPath = 1,
        EvtOpenFilePath = 2
    }

    /// <summary>
    /// Origins 1 to 4 are values rather than bits, so they are extracted with EvtSeekOriginMask;
    /// for example, 0x10004 &amp; 7 = 4 gives RelativeToBookmark with Strict set.
    /// </summary>
    [Flags]
    internal enum EvtSeekFlags
    {
        EvtSeekRelativeToFirst = 1,
        EvtSeekRelativeToLast = 2,
        EvtSeekRelativeToCurrent = 3,
        EvtSeekRelativeToBookmark = 4,
        EvtSeekOriginMask = 7,
        EvtSeekStrict = 0x00010000
    }

    /// <summary>
    /// A path kind of 1 or 2 is combined with direction bits, as in EvtQueryChannelPath |
    /// EvtQueryReverseDirection = 0x201.
    /// </summary>
    [Flags]
    internal enum EvtQueryFlags
    {
        EvtQueryChannelPath = 1,
        EvtQueryFilePath = 2,
        EvtQueryForwardDirection = 0x00000100,
        EvtQueryReverseDirection = 0x00000200,
        EvtQueryTolerateQueryErrors = 0x00001000
    }

    [Flags]
    internal enum EvtExportFlags : uint
    {
        EvtExportLogChannelPath = 1,
        EvtExportLogFilePath = 2,
        EvtExportLogTolerateQueryErrors = 0x00001000
    }

    internal enum EvtRenderFlags
    {
        EvtRenderEventValues = 0, 
        EvtRenderEventXml = 1,   
        EvtRenderBookmark = 2    
    }

    public enum Direction
    {
        Forward,
        Backward
    }

    internal enum EvtLogPropertyId
    {
        EvtLogCreationTime = 0,
        EvtLogLastAccessTime = 1,
        EvtLogLastWriteTime = 2,
        EvtLogFileSize = 3,
        EvtLogAttributes = 4,
        EvtLogNumberOfLogRecords = 5,
        EvtLogOldestRecordNumber = 6,
        EvtLogFull = 7,
    }
}
