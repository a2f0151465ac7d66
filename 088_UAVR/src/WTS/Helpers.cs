/*
 * Helpers over the Terminal Services interop: sending a message box to a session, with failure
 * raised as an exception, and decoding native buffers into managed lists, strings and lock states.
 * PtrToStructureList walks a contiguous native array one struct size at a time. The reader classes
 * match the PointerReader shape, so a session query buffer and its byte count can be handed to
 * them. LockStatusDecoder reads a WTSINFOEX buffer and maps its session flag to a lock state,
 * optionally with lock and unlock swapped.
 */
#nullable disable
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace WTS
{
    public static class Helpers
    {
        public enum SessionLockStatus
        {
            Unknown,
            Locked,
            Unlocked,
            NotSupported
        }

        private delegate T PointerReader<T>(IntPtr buffer, int bytesReturned);

        /// <summary>
        /// Copies count structs starting at ppList; with a 12-byte struct and count 3 it reads
        /// offsets 0, 12 and 24, and count 0 gives an empty list. The native buffer is not freed
        /// here, so the caller still owns it.
        /// </summary>
        private static System.Collections.Generic.IList<T> PtrToStructureList<T>(IntPtr ppList, int count) where T : struct
        {
            var result = new System.Collections.Generic.List<T>();
            // Offsets are added as a long so the address arithmetic holds on 64-bit processes.
            long ptr = ppList.ToInt64();
            int size = Marshal.SizeOf(typeof(T));
            for (int i = 0; i < count; i++)
            {
                T data = (T) Marshal.PtrToStructure(new IntPtr(ptr), typeof(T));
                result.Add(data);
                ptr += size;
            }

            return result;
        }

        public static RemoteMessageBoxResult SendMessage(IntPtr hServer, int sessionId, string title, string message,
            int style, int timeout, bool wait)
        {
            // Null text becomes empty so the length calculation below cannot throw.
            title = title ?? string.Empty;
            message = message ?? string.Empty;

            // Lengths are passed in bytes, characters times the system default char size, so a
            // 5-character title is 10 bytes when that size is 2. A zero return means failure, and
            // Win32Exception picks up the last error recorded by the call.
            if (
                NativeMethods.WTSSendMessage(hServer, sessionId, title, title.Length*Marshal.SystemDefaultCharSize,
                    message, message.Length*Marshal.SystemDefaultCharSize, style, timeout, out var result,
                    wait) == 0)
                throw new Win32Exception();

            return result;
        }

        [Serializable]
        private sealed class AutoStringReader
        {
            public static PointerReader<string> Reader;
            public static readonly AutoStringReader Instance = new AutoStringReader();

            internal string ReadString(IntPtr buffer, int bytesReturned)
            {
                // Reads up to the terminating null; bytesReturned is ignored.
                return Marshal.PtrToStringAuto(buffer);
            }
        }

        private sealed class LockStatusDecoder
        {
            /// <summary>
            /// When true, the lock and unlock flag values are read with swapped meanings.
            /// </summary>
            public bool InvertedLockFlag;

            internal SessionLockStatus GetLockStatus(IntPtr buffer, int bytesReturned)
            {
                var info = (WTSINFOEX) Marshal.PtrToStructure(buffer, typeof(WTSINFOEX));
                // Only level 1 data is understood; any other level gives Unknown.
                if (info.Level != 1u)
                    return SessionLockStatus.Unknown;

                int flags = info.Data.WTSInfoExLevel1.SessionFlags;
                // Inverted mode: flag 0 gives Unlocked and 1 gives Locked.
                if (InvertedLockFlag)
                {
                    switch (flags)
                    {
                        case (int) WTS_LOCK_STATUS.WTS_SESSIONSTATE_LOCK:
                            return SessionLockStatus.Unlocked;
                        case (int) WTS_LOCK_STATUS.WTS_SESSIONSTATE_UNLOCK:
                            return SessionLockStatus.Locked;
                        default:
                            return SessionLockStatus.Unknown;
                    }
                }

                // Normal mode: flag 0 gives Locked, 1 gives Unlocked, and any other value gives
                // Unknown.
                switch (flags)
                {
                    case (int) WTS_LOCK_STATUS.WTS_SESSIONSTATE_LOCK:
                        return SessionLockStatus.Locked;
                    case (int) WTS_LOCK_STATUS.WTS_SESSIONSTATE_UNLOCK:
                        return SessionLockStatus.Unlocked;
                    default:
                        return SessionLockStatus.Unknown;
                }
            }
        }
    }
}
