/*
 * Managed layouts of NT structures passed to the ntdll declarations, plus a managed class for
 * decoded directory entries. The sequential structs follow field order and pointer size, while the
 * two directory-entry structs pin each field to a byte offset, so those offsets must not change.
 * Each directory-entry header ends with the first character of a variable-length name that runs
 * past the declared size.
 */
using System;
using System.Runtime.InteropServices;

namespace FSCRLib.NtApi.NativeStructures
{
    using UFunctions;

    #region NT defined structures

    /// <summary>
    /// Length and MaximumLength count bytes, not characters, and the text need not end in a null:
    /// "abc" has Length 6. The UInt16 fields cap a string at 65535 bytes.
    /// </summary>
    public struct UNICODE_STRING
    {
        public UInt16 Length;
        public UInt16 MaximumLength;
        public IntPtr Buffer;
    }

    /// <summary>
    /// Callers set Length to the marshaled size of this struct: 48 bytes in a 64-bit process (4, 4
    /// padding, 8, 8, 4, 4 padding, 8, 8) and 24 in a 32-bit one. ObjectName points to a
    /// UNICODE_STRING.
    /// </summary>
    public struct OBJECT_ATTRIBUTES
    {
        public Int32 Length;
        public IntPtr RootDirectory;
        public IntPtr ObjectName;
        public UInt32 Attributes;
        public IntPtr SecurityDescriptor; // Points to type SECURITY_DESCRIPTOR
        public IntPtr SecurityQualityOfService;  // Points to type SECURITY_QUALITY_OF_SERVICE
    }

    public struct OBJECT_DIRECTORY_INFORMATION
    {
        public UNICODE_STRING Name;
        public UNICODE_STRING TypeName;
    }

    /// <summary>
    /// status holds the NTSTATUS of the operation; information carries a count that depends on the
    /// operation, such as bytes written into a query buffer.
    /// </summary>
    public struct IO_STATUS_BLOCK
    {
        public UInt32 status;
        public IntPtr information;
    }

    /// <summary>
    /// FileName at offset 68 is only the first character; the whole name is FileNameLength bytes of
    /// UTF-16, so a 5-character name spans bytes 68 to 77. NextEntryOffset is the byte distance to
    /// the next entry, 0 marks the last one, and Size 70 covers the header plus one character.
    /// </summary>
    [StructLayout( LayoutKind.Explicit, Size = 70 )]
    internal struct FILE_FULL_DIR_INFORMATION
    {
        [FieldOffset( 0 )]
        public Int32 NextEntryOffset;
        [FieldOffset( 4 )]
        public UInt32 FileIndex;
        [FieldOffset( 8 )]
        public LargeInteger CreationTime;
        [FieldOffset( 16 )]
        public LargeInteger LastAccessTime;
        [FieldOffset( 24 )]
        public LargeInteger LastWriteTime;
        [FieldOffset( 32 )]
        public LargeInteger ChangeTime;
        [FieldOffset( 40 )]
        public LargeInteger EndOfFile;
        [FieldOffset( 48 )]
        public LargeInteger AllocationSize;
        [FieldOffset( 56 )]
        public Int32 FileAttributes;
        [FieldOffset( 60 )]
        public Int32 FileNameLength;
        [FieldOffset( 64 )]
        public UInt32 EaSize;
        [FieldOffset( 68 )]
        public char FileName;
    }

    /// <summary>
    /// Same fields as the full entry plus FileId at 72; bytes 68 to 71 are padding that keeps the
    /// 8-byte FileId aligned, which moves FileName to 80 and makes Size 82.
    /// </summary>
    [StructLayout( LayoutKind.Explicit, Size = 82 )]
    internal struct FILE_ID_FULL_DIR_INFORMATION
    {
        [FieldOffset( 0 )]
        public Int32 NextEntryOffset;
        [FieldOffset( 4 )]
        public UInt32 FileIndex;
        [FieldOffset( 8 )]
        public LargeInteger CreationTime;
        [FieldOffset( 16 )]
        public LargeInteger LastAccessTime;
        [FieldOffset( 24 )]
        public LargeInteger LastWriteTime;
        [FieldOffset( 32 )]
        public LargeInteger ChangeTime;
        [FieldOffset( 40 )]
        public LargeInteger EndOfFile;
        [FieldOffset( 48 )]
        public LargeInteger AllocationSize;
        [FieldOffset( 56 )]
        public Int32 FileAttributes;
        [FieldOffset( 60 )]
        public Int32 FileNameLength;
        [FieldOffset( 64 )]
        public UInt32 EaSize;
        [FieldOffset( 72 )]
        public LargeInteger FileId;
        [FieldOffset( 80 )]
        public char FileName;
    }

    /// <summary>
    /// Access bits for NtOpenDirectoryObject; each is one bit, so they combine, e.g.
    /// DIRECTORY_QUERY | DIRECTORY_TRAVERSE is 3.
    /// </summary>
    public enum NtAccessMask : int
    {
        DIRECTORY_QUERY = 0x00000001,
        DIRECTORY_TRAVERSE = 0x00000002,
        DIRECTORY_CREATE_OBJECT = 0x00000004,
        DIRECTORY_CREATE_SUBDIRECTORY = 0x00000008
    }

    #endregion

    #region Managed structures

    /// <summary>
    /// Decoded form of one directory entry, with times as DateTime, sizes as unsigned 64-bit
    /// numbers and the name as a string.
    /// </summary>
    internal class FileIdFullDirInformation
    {
        public DateTime CreationTime;
        public DateTime LastAccessTime;
        public DateTime LastWriteTime;
        public DateTime ChangeTime;
        public UInt64 Size;
        public UInt64 AllocatedSize;
        public Int32 FileAttributes;
        public UInt32 ReparseTag;
        public UInt64 FileId;
        public String FileName;
    }

    #endregion
}
