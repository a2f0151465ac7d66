/*
 * Managed mirrors of Windows Event Log API constants: export, open, query, render and seek flags,
 * log property ids, and the classic ReadEventLog read flags, plus a public Direction choice. The
 * numbers must match what the native functions expect, so changing one changes what native calls
 * receive.
 */
using System;
using System.Runtime.InteropServices;

namespace FSCRLib.EventLogManagement
{
    public enum Direction
    {
        Forward = 0,
        Backward = 1
    }

    /// <summary>
    /// Choose channel or file path, then optionally OR in 0x1000 to keep exporting past query
    /// errors, e.g. 0x2 | 0x1000 = 0x1002.
    /// </summary>
    [Flags]
    internal enum EvtExportFlags : uint
    {
        EvtExportLogChannelPath = 0x1,
        EvtExportLogFilePath = 0x2,
        EvtExportLogTolerateQueryErrors = 0x1000
    }

    /// <summary>
    /// Ids numbered 0 to 7 that select which fact about an open log is read.
    /// </summary>
    internal enum EvtLogPropertyId
    {
        EvtLogCreationTime = 0,
        EvtLogLastAccessTime = 1,
        EvtLogLastWriteTime = 2,
        EvtLogFileSize = 3,
        EvtLogAttributes = 4,
        EvtLogNumberOfLogRecords = 5,
        EvtLogOldestRecordNumber = 6,
        EvtLogFull = 7
    }

    internal enum EvtOpenLogFlags
    {
        EvtOpenChannelPath = 0x1,
        EvtOpenFilePath = 0x2
    }

    /// <summary>
    /// Source bits (0x1, 0x2) and direction bits (0x100, 0x200) sit apart, so one value carries
    /// both, e.g. EvtQueryFilePath | EvtQueryReverseDirection = 0x202.
    /// </summary>
    [Flags]
    internal enum EvtQueryFlags
    {
        EvtQueryChannelPath = 0x1,
        EvtQueryFilePath = 0x2,
        EvtQueryForwardDirection = 0x100,
        EvtQueryReverseDirection = 0x200,
        EvtQueryTolerateQueryErrors = 0x1000
    }

    /// <summary>
    /// Render modes are exclusive values, not flags.
    /// </summary>
    internal enum EvtRenderFlags
    {
        EvtRenderEventValues = 0,
        EvtRenderEventXml = 1,
        EvtRenderBookmark = 2
    }

    /// <summary>
    /// Origins 1 to 4 are numbers, not bits, so read them back through EvtSeekOriginMask (7):
    /// EvtSeekRelativeToLast | EvtSeekStrict is 0x10002, and 0x10002 &amp; 7 gives 2. EvtSeekStrict
    /// lies outside the mask, so adding it never changes the origin read back.
    /// </summary>
    [Flags]
    internal enum EvtSeekFlags
    {
        EvtSeekRelativeToFirst = 1,
        EvtSeekRelativeToLast = 2,
        EvtSeekRelativeToCurrent = 3,
        EvtSeekRelativeToBookmark = 4,
        EvtSeekOriginMask = 7,
        EvtSeekStrict = 0x10000
    }

    [StructLayout(LayoutKind.Explicit)]
    internal struct EvtVariant
    {
        [FieldOffset(0)]
        public UInt64 UInt64Val;
        [FieldOffset(64)]
        public Int32 Count;
        [FieldOffset(96)]
        public Int32 Type;
    }

    /// <summary>
    /// Pick one of sequential or seek reading and one of forwards or backwards and OR them:
    /// sequential forwards is 0x1 | 0x4 = 0x5.
    /// </summary>
    [Flags]
    internal enum ReadFlags : uint
    {
        EventLogSequentialRead = 0x0001,
        EventLogSeekRead = 0x0002,
        EventLogForwardsRead = 0x0004,
        EventLogBackwardsRead = 0x0008
    }
}
