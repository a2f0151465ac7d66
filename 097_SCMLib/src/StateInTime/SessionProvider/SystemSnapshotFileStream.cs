/*
 * Wraps another stream and pairs it with a SystemSnapshotFile, so a caller can pass one object
 * that carries both the snapshot record and its bytes. Every Stream member here forwards straight
 * to the wrapped stream, so length, position, seeking, reading and writing all follow that
 * stream's behaviour and capabilities. The wrapper adds no buffering or state of its own beyond
 * the two references fixed at construction.
 */
using System;
using System.IO;
using SCMLib.ServerSessions;

namespace SCMLib.StateInTime.SessionProvider
{
    public class SystemSnapshotFileStream : Stream
    {
        readonly Stream _stream;
        readonly SystemSnapshotFile _systemSnapshotFile;

        /// <summary>
        /// Both arguments must be non-null. The stream is checked first, so when both are null the
        /// exception names "stream".
        /// </summary>
        public SystemSnapshotFileStream(SystemSnapshotFile systemSnapshotFile, Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            if (systemSnapshotFile == null)
                throw new ArgumentNullException("systemSnapshotFile");

            _stream = stream;
            _systemSnapshotFile = systemSnapshotFile;
        }

        public SystemSnapshotFile SystemSnapshotFile
        {
            get { return _systemSnapshotFile; }
        }

        public override long Length
        {
            get { return _stream.Length; }
        }

        public override bool CanRead
        {
            get { return _stream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return _stream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return _stream.CanWrite; }
        }

        public override long Position
        {
            set { _stream.Position = value; }
            get { return _stream.Position; }
        }

        public override void Flush()
        {
            _stream.Flush();
        }

        public override void SetLength(long value)
        {
            _stream.SetLength(value);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _stream.Seek(offset, origin);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _stream.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _stream.Write(buffer, offset, count);
        }

        /// <summary>
        /// Closes the wrapped stream first, then runs the base Stream close sequence, which calls
        /// Dispose(true) on this wrapper.
        /// </summary>
        public override void Close()
        {
            _stream.Close();
            base.Close();
        }
    }
}
