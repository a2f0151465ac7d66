/*
 * Enumerates a directory's entries through NtQueryDirectoryFile and exposes each one as a
 * FileIdFullDirInformation. The constructor opens a directory handle. MoveNext walks a list filled
 * by one 64 KB query and calls Query again when the list runs out; each call continues where the
 * handle's scan stopped, until the system reports no more files. Entries of either the full or the
 * id-full information class are unpacked into the same managed type. Reset does nothing, and after
 * Dispose closes the handle, Query throws.
 */
namespace FSCRLib.NtApi
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using Microsoft.Win32.SafeHandles;

    using FSCRLib.UFunctions;

    class FindEnumerator2 : IEnumerator<NativeStructures.FileIdFullDirInformation>
    {
        /// <summary>
        /// STATUS_NO_MORE_FILES and, below, STATUS_NO_SUCH_FILE: both end the enumeration instead
        /// of throwing.
        /// </summary>
        private const int StatusNoMoreFiles = unchecked((int)0x80000006);

        private const int StatusNoSuchFile = unchecked((int)0xC000000F);

        private bool disposed;

        private SafeFileHandle hDirEnum;

        private NativeStructures.FILE_INFORMATION_CLASS queryDirClass;

        private string fileMask;

        /// <summary>
        /// Index of the current entry in list. -1 means there is no entry yet, so Current must not
        /// be read before MoveNext returns true.
        /// </summary>
        private int i = -1;
        private List<NativeStructures.FileIdFullDirInformation> list = new List<NativeStructures.FileIdFullDirInformation>();

        /// <summary>
        /// The handle is opened here, so a missing or inaccessible directory throws from the
        /// constructor, not from MoveNext.
        /// </summary>
        public FindEnumerator2(string dir, NativeStructures.FILE_INFORMATION_CLASS qdc)
        {
            this.hDirEnum = FindEnumerator2.OpenDirEnumHandle(dir);
            queryDirClass = qdc;
        }

        /// <summary>
        /// With a null or empty mask no FileName is passed to the query, and every entry is listed.
        /// </summary>
        public FindEnumerator2(string dir, string mask, NativeStructures.FILE_INFORMATION_CLASS qdc)
            : this(dir, qdc)
        {
            fileMask = mask;
        }
        #region IEnumerator<NativeStructures.FileIdFullDirInformation> Members

        public NativeStructures.FileIdFullDirInformation Current
        {
            get
            {
                return list[i];
            }
        }

        #endregion

        #region IEnumerator Members

        object System.Collections.IEnumerator.Current
        {
            get
            {
                return this.Current;
            }
        }

        /// <summary>
        /// A new batch is fetched on the first call (i == -1) or at the last buffered entry. Query
        /// resets i to -1, so the increment lands on 0, the batch's first entry. For example, a
        /// batch of 3 yields i = 0, 1, 2, and the fourth call queries again.
        /// </summary>
        public bool MoveNext()
        {
            if (((i == -1) || (i >= (list.Count - 1))) && (!Query()))
            {
                return false;
            }

            ++i;

            return true;
        }

        private bool Query()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("FindEnumerator isn't valid");
            }

            // List and index are reset before the call, so after an empty or failed query no old
            // entry remains.
            list.Clear();
            i = -1;
            IntPtr buffer = IntPtr.Zero;
            int buffer_length = 64 * 1024;
            IntPtr usMask = IntPtr.Zero;
            NativeStructures.UNICODE_STRING fm = new NativeStructures.UNICODE_STRING();

            try
            {
                NativeStructures.IO_STATUS_BLOCK ioSB = new NativeStructures.IO_STATUS_BLOCK();

                // UNICODE_STRING lengths are in bytes with no terminator, so "*.txt" (5 chars)
                // gives a Length and MaximumLength of 10. Both the string and the struct live in
                // unmanaged memory and are freed in finally.
                if (!string.IsNullOrEmpty(fileMask))
                {
                    ushort fm_length = (ushort)(fileMask.Length * 2); 
                    fm.Buffer = Marshal.StringToHGlobalUni(fileMask);
                    fm.MaximumLength = fm.Length = fm_length;

                    usMask = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NativeStructures.UNICODE_STRING)));
                    Marshal.StructureToPtr(fm, usMask, false);
                }

                buffer = Marshal.AllocHGlobal(buffer_length);
                // The first false is ReturnSingleEntry, so the call returns as many entries as fit
                // in the buffer. The last false is RestartScan, so the scan continues from the
                // position the handle holds.
                int result = NativeMethods.NtQueryDirectoryFile(
                    this.hDirEnum.DangerousGetHandle(),
                    IntPtr.Zero,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    ref ioSB,
                    buffer,
                    buffer_length,
                    queryDirClass,
                    false,
                    usMask,
                    false);

                // Any non-zero status other than the two end codes becomes an exception, and the
                // finally block still frees the buffers.
                if (result != 0)
                {
                    if ((result == StatusNoMoreFiles) || (result == StatusNoSuchFile))
                    {
                        return false;
                    }
                    else throw Win32Errors.ConvertNtStatusToException((uint)result);
                }

                // information holds the number of bytes written. Zero means no entries, so the
                // list stays empty and Query returns false.
                if (ioSB.information != IntPtr.Zero)
                {
                    int offset = 0;
                    IntPtr structPtr;
                    int sizeToIncrement;
                    NativeStructures.FileIdFullDirInformation dirInfo;

                    // Entries are chained by NextEntryOffset, counted from each entry's start, and
                    // the last entry has 0, which ends the loop. If the first entry has
                    // NextEntryOffset 104, the second is read at buffer + 104.
                    do
                    {
                        structPtr = new IntPtr(buffer.ToInt64() + offset);
                        dirInfo = null;

                        if (queryDirClass == NativeStructures.FILE_INFORMATION_CLASS.FileIdFullDirectoryInformation)
                        {
                            dirInfo = ProceedFileIdFullDirStruct(structPtr, out sizeToIncrement);
                        }
                        else if (queryDirClass == NativeStructures.FILE_INFORMATION_CLASS.FileFullDirectoryInformation)
                        {
                            dirInfo = ProceedFileFullDirStruct(structPtr, out sizeToIncrement);
                        }
                        else
                        {
                            // Only the two full-directory classes are unpacked; any other class
                            // throws on the first entry.
                            throw new ArgumentOutOfRangeException(queryDirClass.ToString());
                        }

                        list.Add(dirInfo);
                        offset += sizeToIncrement;

                    } while (sizeToIncrement != 0);
                }

            }
            finally
            {
                // The buffer is freed in every case; the managed entries already copied out of it
                // stay valid.
                if (buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buffer);
                }

                // fm.Buffer is allocated only together with usMask, so checking usMask covers
                // both.
                if (usMask != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(fm.Buffer);
                    Marshal.FreeHGlobal(usMask);
                }
            }

            // True only if the batch held at least one entry.
            return list.Count > 0;
        }

        /// <summary>
        /// Copies one entry out of the native buffer and returns its NextEntryOffset through
        /// nextOffset.
        /// </summary>
        private NativeStructures.FileIdFullDirInformation ProceedFileIdFullDirStruct(IntPtr pointer, out int nextOffset)
        {
            NativeStructures.FILE_ID_FULL_DIR_INFORMATION simpleStruct =
                (NativeStructures.FILE_ID_FULL_DIR_INFORMATION)Marshal.PtrToStructure(
                    pointer,
                    typeof(NativeStructures.FILE_ID_FULL_DIR_INFORMATION));

            NativeStructures.FileIdFullDirInformation dirInfo = new NativeStructures.FileIdFullDirInformation();

            // The name is read from two bytes before the end of the marshalled struct size, that
            // is, from its trailing one-character FileName slot, where the text runs on past the
            // struct.
            IntPtr chPointer = new IntPtr(pointer.ToInt64() +
                (Marshal.SizeOf(simpleStruct) - 2));   // - SizeOf(Char)

            // FileNameLength is in bytes, so dividing by SystemDefaultCharSize gives the character
            // count: 16 bytes give 8 UTF-16 chars. The name is not null-terminated, so the
            // explicit length is needed.
            dirInfo.FileName = Marshal.PtrToStringUni(
                chPointer,
                simpleStruct.FileNameLength / Marshal.SystemDefaultCharSize);

            dirInfo.FileAttributes = simpleStruct.FileAttributes;
            // Each 64-bit value is rebuilt from its halves: HighPart 1 and LowPart 5 give
            // 4294967296 + 5 = 4294967301.
            dirInfo.AllocatedSize = ((ulong)simpleStruct.AllocationSize.HighPart << 32) + simpleStruct.AllocationSize.LowPart;
            dirInfo.FileId = ((ulong)simpleStruct.FileId.HighPart << 32) + simpleStruct.FileId.LowPart;
            dirInfo.Size = ((ulong)simpleStruct.EndOfFile.HighPart << 32) + simpleStruct.EndOfFile.LowPart;
            // The EaSize field is stored as ReparseTag.
            dirInfo.ReparseTag = simpleStruct.EaSize;
            dirInfo.LastAccessTime = FileInfoU.ConvertTime(simpleStruct.LastAccessTime.LowPart, simpleStruct.LastAccessTime.HighPart);
            dirInfo.LastWriteTime = FileInfoU.ConvertTime(simpleStruct.LastWriteTime.LowPart, simpleStruct.LastWriteTime.HighPart);
            dirInfo.ChangeTime = FileInfoU.ConvertTime(simpleStruct.ChangeTime.LowPart, simpleStruct.ChangeTime.HighPart);
            dirInfo.CreationTime = FileInfoU.ConvertTime(simpleStruct.CreationTime.LowPart, simpleStruct.CreationTime.HighPart);

            nextOffset = simpleStruct.NextEntryOffset;

            return dirInfo;
        }

        /// <summary>
        /// Unpacks an entry the same way for the class without a file id, so FileId keeps its
        /// default value.
        /// </summary>
        private NativeStructures.FileIdFullDirInformation ProceedFileFullDirStruct(IntPtr pointer, out int nextOffset)
        {
            NativeStructures.FILE_FULL_DIR_INFORMATION simpleStruct =
                (NativeStructures.FILE_FULL_DIR_INFORMATION)Marshal.PtrToStructure(
                    pointer,
                    typeof(NativeStructures.FILE_FULL_DIR_INFORMATION));

            NativeStructures.FileIdFullDirInformation dirInfo = new NativeStructures.FileIdFullDirInformation();

            IntPtr chPointer = new IntPtr(pointer.ToInt64() +
                (Marshal.SizeOf(simpleStruct) - 2));   // - SizeOf(Char)

            dirInfo.FileName = Marshal.PtrToStringUni(
                chPointer,
                simpleStruct.FileNameLength / Marshal.SystemDefaultCharSize);

            dirInfo.FileAttributes = simpleStruct.FileAttributes;
            dirInfo.AllocatedSize = ((ulong)simpleStruct.AllocationSize.HighPart << 32) + simpleStruct.AllocationSize.LowPart;
            dirInfo.Size = ((ulong)simpleStruct.EndOfFile.HighPart << 32) + simpleStruct.EndOfFile.LowPart;
            dirInfo.ReparseTag = simpleStruct.EaSize;
            dirInfo.LastAccessTime = FileInfoU.ConvertTime(simpleStruct.LastAccessTime.LowPart, simpleStruct.LastAccessTime.HighPart);
            dirInfo.LastWriteTime = FileInfoU.ConvertTime(simpleStruct.LastWriteTime.LowPart, simpleStruct.LastWriteTime.HighPart);
            dirInfo.ChangeTime = FileInfoU.ConvertTime(simpleStruct.ChangeTime.LowPart, simpleStruct.ChangeTime.HighPart);
            dirInfo.CreationTime = FileInfoU.ConvertTime(simpleStruct.CreationTime.LowPart, simpleStruct.CreationTime.HighPart);

            nextOffset = simpleStruct.NextEntryOffset;

            return dirInfo;
        }

        /// <summary>
        /// BackupSemantics is what lets CreateFile open a directory handle. Sharing read, write and
        /// delete lets other processes keep using the directory while it is enumerated.
        /// </summary>
        public static SafeFileHandle OpenDirEnumHandle(string dir)
        {
            dir = FileInfoU.AddPrefix(dir);
            SecurityAttributes lpSecurityAttributes = new SecurityAttributes();

            IntPtr handleValue = UFunctions.NativeMethods.CreateFile(
                dir,
                AccessMask.Read,
                EFileShare.Read | EFileShare.Write | EFileShare.Delete,
                ref lpSecurityAttributes,
                ECreationDisposition.OpenExisting,
                EFileAttributes.BackupSemantics,
                0);

            // The error code is read right after CreateFile, before any other call can overwrite
            // it.
            int lErr = Marshal.GetLastWin32Error();

            if (handleValue == UFunctions.NativeMethods.INVALID_HANDLE_VALUE)
            {
                throw Win32Errors.ConvertErrorToException(lErr, "Failed on OpenDirEnumHandle");
            }

            // ownsHandle true makes the SafeFileHandle close the native handle when it is
            // disposed.
            return new SafeFileHandle(handleValue, true);
        }
        #endregion

        /// <summary>
        /// Leaves the position unchanged; the handle's scan is not rewound.
        /// </summary>
        public void Reset()
        {
            return;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the handle only when called from Dispose. The flag is set in either case, so a
        /// later Query throws ObjectDisposedException.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (hDirEnum != null)
                    {
                        hDirEnum.Dispose();
                    }
                }
            }

            this.disposed = true;
        }
    }
}
