/*
 * Keeps a queue of items of type T in a text file, one serialized line per item, with writes
 * appended at the end and reads advancing a saved byte offset. The file name encodes a buffer
 * number and the read offset, so UpdateFile renames the open file to record progress. Supersede
 * moves another storage's open file under this one's path. Every public operation locks m_syncRoot
 * and opens the file lazily through OpenFile, and ReleaseFile closes it and resets the read state.
 * Reading and writing share one FileStream, so each side seeks when the other has left the stream
 * somewhere else.
 */
using Microsoft.Win32.SafeHandles;
using Ellavan.Common.AuditCore.AuditArchive.Storages;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Text;

namespace SCMLib.Storage
{
    public class GenericFileStorage<T> : IDataStorage<T>, IDisposable
    {
        #region private fields
        /// <summary>
        /// Holds the path and the offsets that drive reading: Position is where the next unread
        /// line starts, InitialPosition is the offset written into the current file name, and
        /// FileLength is the end of the written data as last known.
        /// </summary>
        private FileWithPosition m_file;
        private FileStream m_fileStream;
        private IStorageErrorHandler m_errorHandler;
        private string fileName;
        private ITextLineSerilaizer<T> m_serializer;
        private Boolean m_isFileOpened;
        private StreamReader streamReader;
        /// <summary>
        /// Stream position after the last line read. GetItems compares it with the stream's real
        /// position to detect that a write moved the stream and a seek is needed.
        /// </summary>
        private long m_currentReadPosition;
        private object m_syncRoot = new object();
        #endregion

        /// <summary>
        /// The start position serves as both the read offset and the offset in the name, so buffer
        /// 2, name "log" and position 0 give the file 2-0-log.txt.
        /// </summary>
        public GenericFileStorage(string path, string name, int bufferNum, long position, ITextLineSerilaizer<T> itls, IStorageErrorHandler handler)
        {
            fileName = name;
            m_errorHandler = handler;
            m_serializer = itls;
            m_file = new FileWithPosition
            {
                FilePath = Path.Combine(path, GetFileName(bufferNum, position)),
                Position = position,
                FileBufferNumber = bufferNum,
                InitialPosition = position
            };
        }

        private string GetFileName(int bufferNum, long position)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}-{1}-{2}.txt", bufferNum, position, fileName);
        }

        public void AddItem(T bytes) 
        {
            AddItems(new T[] { bytes });
        }

        public void AddItems(IEnumerable<T> items)
        {
            if (items == null) 
            {
                throw new ArgumentNullException("items");
            }
           
            lock (m_syncRoot) 
            {
                OpenFile();
                // A read can leave the shared stream in the middle of the file, so a write seeks
                // to the end before appending.
                if (m_fileStream.Position != m_file.FileLength)
                {
                    m_fileStream.Seek(0, SeekOrigin.End);
                }    

                foreach (T item in items)
                {
                    AddItemInternal(item);
                }
                // Flush passes the FileStream buffer to the OS, and FlushFileBuffers asks the OS
                // to write its cache to disk before the new length is recorded for readers.
                m_fileStream.Flush();
                NativeMethods.FlushFileBuffers(m_fileStream.SafeFileHandle);
                m_file.FileLength = m_fileStream.Position;
            }
        }

        private  void AddItemInternal(T item)
        {
            // Each item is written as UTF-8 text followed by a newline, which is the line format
            // GetItems reads back with ReadLine.
            byte[] data = Encoding.UTF8.GetBytes(m_serializer.Serialize(item));
            m_fileStream.Write(data, 0, data.Length);
            data = Encoding.ASCII.GetBytes(Environment.NewLine);
            m_fileStream.Write(data, 0, data.Length);
        }

        public void DeleteFile()
        {
            lock (m_syncRoot)
            {
                // Only a file this instance currently has open is deleted, and any failure to
                // delete is ignored once the handle is released.
                if (!m_isFileOpened)
                    return;

                ReleaseFile();
                //delete file
                try
                {
                    File.Delete(m_file.FilePath);
                }
                catch (Exception) { }
            }
        }

        public void Dispose()
        {
            ReleaseFile();
        }

        internal void Supersede(GenericFileStorage<T> newStorage)
        {
            lock (m_syncRoot)
            {
                // Closes this storage's handle, then renames the newly opened file of newStorage
                // onto this path with the \Device\Mup\ prefix and takes over its stream and
                // reader. The references in newStorage are cleared so its ReleaseFile will not
                // dispose them.
                ReleaseFile();
                newStorage.OpenFile();
                SetFilePointerEx(newStorage.m_fileStream.SafeFileHandle, @"\Device\Mup\" + m_file.FilePath);

                m_fileStream = newStorage.m_fileStream;
                m_file.FileLength = m_fileStream.Length;
                streamReader = newStorage.streamReader;
                newStorage.streamReader = null;
                m_currentReadPosition = newStorage.m_currentReadPosition;
                newStorage.m_fileStream = null;
                m_isFileOpened = true;
            }
        }

        public void ReleaseFile()
        {
            lock (m_syncRoot)
            {
                if (!m_isFileOpened) return;
                if (streamReader != null) 
                {
                    streamReader.Dispose();
                }
                streamReader = null;
                if (m_fileStream != null) 
                {
                    m_fileStream.Dispose();
                }
                m_fileStream = null;
                m_currentReadPosition = 0;
                m_isFileOpened = false;
            }
        }

        private void OpenFile()
        {
            lock (m_syncRoot)
            {
                if (m_isFileOpened) 
                    return;
                try
                {
                    // FileShare.None keeps the file exclusive to this instance while it is open.
                    // On any failure the partly opened stream is disposed and m_isFileOpened stays
                    // false, so the next call tries again.
                    m_fileStream = new FileStream(m_file.FilePath, FileMode.OpenOrCreate, FileSystemRights.FullControl, FileShare.None, 1024, FileOptions.None);
                    m_file.FileLength = m_fileStream.Length;
                    streamReader = new StreamReader(m_fileStream, Encoding.UTF8);
                    m_currentReadPosition = 0;
                }
                catch (Exception)
                {
                    if (m_fileStream != null)
                        m_fileStream.Dispose();
                    throw;
                }
                m_isFileOpened = true;
            }
        }

        public IEnumerable<T> GetItems()
        {
            // The lock is held only while one line is read and is released before each yield, so
            // writes can run between the items of one enumeration.
            while (true)
            {
                T item = default(T);
                lock (m_syncRoot)
                {
                    OpenFile();

                    // Stops when the read offset reaches the length known from OpenFile or from
                    // the last AddItems call.
                    if (m_file.FileLength == m_file.Position)
                        yield break;

                    // A different stream position means another operation moved the stream, so
                    // reading resumes from the saved offset.
                    if (m_fileStream.Position != m_currentReadPosition)
                    {
                        try
                        {
                            m_fileStream.Seek(m_file.Position, SeekOrigin.Begin);
                        }
                        catch (Exception ex)
                        {
                            m_errorHandler.HandleReadError(ex);
                            yield break;
                        }
                    }
                    
                    string line = null;
                    try
                    {
                        line = streamReader.ReadLine();
                        if (line != null)
                        {
                            item = m_serializer.Deserialize(line);
                        }
                    }
                    catch (Exception ex)
                    {
                        m_errorHandler.HandleReadError(ex);
                        yield break;
                    }
                    
                    if (line != null)
                    {
                        // Advances by the encoded byte length rather than the character count.
                        // With a \r\n newline, the line "héé" adds 7 bytes.
                        m_file.Position += Encoding.UTF8.GetByteCount(line + Environment.NewLine);
                    }
                    else
                    {
                        // A null line means the end of the stream, so enumeration stops without
                        // moving the offset.
                        yield break;
                    }
                    m_currentReadPosition = m_fileStream.Position;
                }
                yield return item;
            }
        }

        public void UpdateFile()
        {
            lock (m_syncRoot)
            {
                // Nothing was read since the last rename, so the name is already current.
                if (m_file.Position == m_file.InitialPosition)
                    return;
                OpenFile();

                // Renames the open file so its name records the new offset. Buffer 2, name "log"
                // and position 120 give 2-120-log.txt, and a storage later built with that
                // position resumes reading there.
                string newFileName = GetFileName(m_file.FileBufferNumber, m_file.Position);
                SetFilePointerEx(m_fileStream.SafeFileHandle, newFileName);
                m_file.FilePath = Path.Combine(Path.GetDirectoryName(m_file.FilePath), newFileName);
                m_file.InitialPosition = m_file.Position;
            }
        }

        private void SetFilePointerEx(SafeFileHandle fileHandle, string filePath)
        {

            byte[] fileName = Encoding.Unicode.GetBytes(filePath);
            int fnOffset = 4;

            IntPtr pStructure = IntPtr.Zero;
            try
            {
                var fileRenameInfo = new FileRenameInfo
                {
                    ReplaceIfExists = true,
                    RootDirectory = IntPtr.Zero,
                    FileNameLength = fileName.Length
                };

                // The buffer holds the marshalled structure followed by the UTF-16 name, whose
                // bytes start fnOffset bytes before the end of the structure. A 40-character path
                // adds 80 name bytes.
                int dwFileNameSize = Marshal.SizeOf(fileRenameInfo) - fnOffset + fileName.Length;
                pStructure = Marshal.AllocHGlobal(dwFileNameSize);
                Marshal.StructureToPtr(fileRenameInfo, pStructure, false);
                Marshal.Copy(fileName, 0, new IntPtr(pStructure.ToInt64() + Marshal.SizeOf(fileRenameInfo) - fnOffset), fileName.Length);

                var iosb = new IoStatusBlock();

                int status = NativeMethods.NtSetInformationFile(fileHandle.DangerousGetHandle(), ref iosb, pStructure,
                    dwFileNameSize, FileInformationClass.FileRenameInformation);

                // A nonzero NTSTATUS is passed to Win32Exception, and the unmanaged buffer is
                // freed in finally whether the rename succeeds or throws.
                if (status != 0)
                {
                    throw new Win32Exception(status);
                }
            }
            finally
            {
                if (pStructure != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pStructure);
                }
            }
        }

        private sealed class FileWithPosition
        {
            public string FilePath;
            public int FileBufferNumber;
            public long InitialPosition;
            public long Position;
            public long FileLength;
        }
    }
}
