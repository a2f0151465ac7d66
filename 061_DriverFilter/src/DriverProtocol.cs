using System;
using System.Runtime.InteropServices;

/// <summary>
/// Sizes and layouts of the messages the filter driver and this program exchange over the
/// communication port. Every message starts with a DriverMessageHeader; event messages follow it
/// with a MessageHeader2, the operation body and then the name area (path and SID text).
/// </summary>
internal static class DriverProtocol
{
    // The largest message the driver sends, header included.
    internal const int MessageMaxSize = 64 * 1024;

    internal const int ReplyMaxSize = 1024;

    internal const int MessageBufferSize = MessageMaxSize;

    // The part of a message left for data after its DriverMessageHeader.
    internal const int DataBufferSize = MessageMaxSize - 24;

    internal static class Structures
    {
        /// <summary>
        /// data_size counts the header and everything after it; 24 bytes long.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        internal struct DriverMessageHeader
        {
            internal int message_type;
            internal int data_size;
            internal int message_id;
            internal int log_source_id;
            internal int mSyscall;
        }

        /// <summary>
        /// The settings sent to the driver after a DriverMessageHeader.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct DriverConfig
        {
            internal int request_size_in_bytes;
            internal byte allow_kernel_to_user_buffer_copy;
            internal FilterFlags filter_flags;

            [StructLayout(LayoutKind.Sequential)]
            internal struct FilterFlags
            {
                internal byte create_operations_enabled;
                internal byte close_operations_enabled;
                internal byte delete_operations_enabled;
                internal byte write_operations_enabled;
                internal byte post_operations_enabled;
                internal byte query_information_operations_enabled;
                internal byte set_information_operations_enabled;
                internal byte query_extended_attributes_operations_enabled;
                internal byte set_extended_attributes_operations_enabled;
                internal byte query_permissions_operations_enabled;
                internal byte set_permissions_operations_enabled;
            }
        }

        /// <summary>
        /// The header of every file event: where the path and SID lie in the name area (offsets
        /// from its start, lengths in bytes), the device, the process and the time.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct MessageHeader2
        {
            internal StringData Device;
            internal DeviceInformation DeviceType;
            internal int FileNameOffset;
            internal int FileNameLength;
            internal int ProcessId;
            internal TimerData Time;
            internal FlagData Flags;
            internal SidData Sid;

            [StructLayout(LayoutKind.Sequential)]
            internal struct StringData
            {
                internal int IsVolumeDevice;
                internal int Offset;
                internal int Length;
                internal int DeviceNameLength;
            }

            [StructLayout(LayoutKind.Sequential)]
            internal struct DeviceInformation
            {
                internal int controlType;
                internal int characteristics;
                internal int type;
            }

            [StructLayout(LayoutKind.Sequential)]
            internal struct TimerData
            {
                internal int UpdateTimeYear;
                internal int UpdateTimeMonth;
                internal int UpdateTimeDay;
                internal int UpdateTimeHour;
                internal int UpdateTimeMinute;
                internal int UpdateTimeSecond;
                internal int UpdateTimeMillisecond;
                internal int Counter;
                internal long Frequency;
            }

            [StructLayout(LayoutKind.Sequential)]
            internal struct FlagData
            {
                internal int IsDirectory;
                internal int IsFlagged;
                internal int Sequence;
            }

            [StructLayout(LayoutKind.Sequential)]
            internal struct SidData
            {
                internal int Offset;
                internal int Length;
            }
        }

        /// <summary>
        /// The body of a set-information event; the rename and link target names lie in the name
        /// area after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct OperationRecord
        {
            internal int Operation;
            internal ContextData Context;
            internal NameInformation LinkInfo;
            internal NameInformation RenameInfo;
            internal BasicInformation BasicInfo;
            internal DispositionInformation DispositionInfo;

            [StructLayout(LayoutKind.Sequential)]
            internal struct ContextData
            {
                internal int FileId;
            }

            [StructLayout(LayoutKind.Sequential)]
            internal struct NameInformation
            {
                internal int IsValid;
                internal int ReplaceIfExists;
                internal int NameOffset;
                internal int NameLength;
            }

            [StructLayout(LayoutKind.Sequential)]
            internal struct BasicInformation
            {
                internal int IsValid;
                internal int Attributes;
                internal int OldAttributes;
                internal long CreationTime;
                internal long OldCreationTime;
                internal long LastAccessTime;
                internal long OldLastAccessTime;
                internal long LastWriteTime;
                internal long OldLastWriteTime;
                internal long ChangeTime;
                internal long OldChangeTime;
            }

            [StructLayout(LayoutKind.Sequential)]
            internal struct DispositionInformation
            {
                internal int DeleteFile;
            }
        }

        /// <summary>
        /// The body of a process file-access event; the two names are held inline as UTF-16 text
        /// with their length in characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct EventHeader
        {
            internal FileData Header;
            internal EventBody Body;

            [StructLayout(LayoutKind.Sequential)]
            internal struct FileData
            {
                internal int FileId;
            }

            [StructLayout(LayoutKind.Sequential)]
            internal struct EventString
            {
                internal int Present;
                internal int Length;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
                internal ushort[] Text;
            }

            [StructLayout(LayoutKind.Sequential)]
            internal struct EventBody
            {
                internal int Status;
                internal EventString ProcessName;
                internal EventString FilePath;

                // Where the text of each name starts, counted from the start of the EventHeader.
                internal static class Layout
                {
                    internal static readonly int ProcessNameOffset = TextOffset("ProcessName");
                    internal static readonly int FilePathOffset = TextOffset("FilePath");

                    private static int TextOffset(string field)
                    {
                        return Marshal.OffsetOf(typeof(EventHeader), "Body").ToInt32()
                            + Marshal.OffsetOf(typeof(EventBody), field).ToInt32()
                            + Marshal.OffsetOf(typeof(EventString), "Text").ToInt32();
                    }
                }
            }
        }

        // The structures below are only measured at start-up.
        [StructLayout(LayoutKind.Sequential)]
        internal struct ReplyData
        {
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct MessageHeader
        {
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct ScannerReply
        {
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct StringDataBuffer
        {
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct StatusRecord
        {
        }
    }
}
