/*
 * Serves byte ranges of an existing data file, for example a packed session, to a caller that
 * reads it in pieces. It takes ownership of the given TempPathCleaner and disposes it together
 * with the file stream.
 */
using System;
using System.IO;

namespace SCMLib.HostImpl
{
    public class SessionDataSender : IDisposable
    {
        private readonly long dataLength;
        private FileStream dataStream;
        private TempPathCleaner tempCleaner;
        private bool disposed;

        public SessionDataSender(string fullDataPath, TempPathCleaner tpc)
        {
            tempCleaner = tpc;
            // The length is read once at construction and does not follow later changes to the
            // file.
            dataLength = new FileInfo(fullDataPath).Length;
            dataStream = new FileStream(fullDataPath, FileMode.Open);
        }

        public long Length => dataLength;

        /// <summary>
        /// Returns at most length bytes starting at offset and shrinks the array when fewer are
        /// read. For example, with a 100-byte file, offset 90 and length 20, a read returning 10
        /// bytes gives a 10-element array.
        /// </summary>
        public byte[] ReadRange(long offset, long length)
        {
            dataStream.Seek(offset, SeekOrigin.Begin);
            var array = new byte[length];
            var num = dataStream.Read(array, 0, array.Length);
            if (num != array.Length)
            {
                Array.Resize(ref array, num);
            }

            return array;
        }

        /// <summary>
        /// Both the stream and the cleaner are released only on the disposing path, and repeat
        /// calls return at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                if (dataStream != null)
                {
                    dataStream.Dispose();
                }

                if (tempCleaner != null)
                {
                    tempCleaner.Dispose();
                }
            }

            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
