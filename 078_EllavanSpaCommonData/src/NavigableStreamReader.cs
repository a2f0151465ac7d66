using System;
using System.IO;
using System.Text;

namespace Ellavan.Spa.Common.Data
{
    /// <summary>Encapsulates <see cref="StreamReader"/> class providing it by navigation capabilities.</summary>
    public class NavigableStreamReader : StreamReader
    {
        /// <summary>
        /// When set, forward moves read and discard characters even on a seekable stream, instead
        /// of seeking.
        /// </summary>
        private readonly bool isForwardNavigationByUsingReadMethod;
        /// <summary>
        /// Byte offset tracked separately, because the base stream position runs ahead by the
        /// reader buffer.
        /// </summary>
        private long position;

        /// <summary>Initialize a new instance of the <see cref="NavigableStreamReader"/>class for the specified stream.</summary>
        /// <param name="stream">The stream to be <see cref="NavigableStreamReader"/>.</param>
        /// <param name="encoding">The character encoding to use.</param>
        /// <exception cref="ArgumentNullException">stream is null.</exception>
        /// <exception cref="ArgumentException">stream does not support reading.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="encoding" /> is null.</exception>
        public NavigableStreamReader(Stream stream, Encoding encoding, bool navigateToForwardByUsingRead = false)
            : base(stream, encoding, false)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            this.isForwardNavigationByUsingReadMethod = navigateToForwardByUsingRead;
            // Starts counting from wherever the stream already is, not from zero.
            this.position = stream.Position;
        }

        public bool IsPreamble(Encoding encodingValue)
        {
            if (encodingValue == null)
                throw new ArgumentNullException("encodingValue");
            byte[] preamble = encodingValue.GetPreamble();
            // Encodings without a preamble can never match.
            if (preamble.Length == 0)
                return false;
            bool match = true;
            // The check reads raw bytes from the base stream, so the position is restored
            // afterwards, which also discards buffered characters.
            long currentPosition = Position;
            for (int i = 0; i < preamble.Length; ++i)
            {
                int i2 = BaseStream.ReadByte();
                if (preamble[i] != i2)
                {
                    match = false;
                    break;
                }
            }
            Position = currentPosition;
            return match;
        }

        public long Position
        {
            get { return position; }
            set
            {
                Stream baseStream = BaseStream;

                // Forward moves on non-seekable streams, or when reading is requested, consume
                // characters; backward moves always fall through to a seek.
                if (false == baseStream.CanSeek || isForwardNavigationByUsingReadMethod)
                {
                    if (position <= value)
                    {
                        position += MoveForward(value);
                        return;
                    }
                }
                baseStream.Position = value;
                // Read back from the stream, since seeking may clamp the requested value.
                position = baseStream.Position;
                // Buffered characters belong to the old position and must be dropped after
                // seeking.
                DiscardBufferedData();
            }
        }

        /// <summary>Move forward to specified position and returns new position.</summary>
        /// <returns>Actual position.</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        ///   <para><paramref name="position" /> is a negative number. </para>
        /// </exception>
        /// <exception cref="ObjectDisposedException">The <see cref="NavigableStreamReader" /> is closed. </exception>
        /// <exception cref="IOException">An I/O error occurs.</exception>
        private long MoveForward(long position)
        {
            if (position < 0)
                throw new ArgumentOutOfRangeException("position");
            if (position <= Position)
                return 0;
            long currentPosition = Position;
            long totalBytesRead = 0;

            do
            {
                // The count is capped at int.MaxValue because Read takes an int; larger gaps take
                // several passes.
                int count = position - currentPosition <= int.MaxValue ? (int)(position - currentPosition) : int.MaxValue;
                char[] buffer = new char[count];
                // Read returns characters, and the total is added to the byte position, so it
                // equals bytes only for one-byte-per-character text.
                int bytesRead = Read(buffer, 0, count);
                totalBytesRead += bytesRead;
                currentPosition += bytesRead;
                // Stops at end of stream, so the returned distance may fall short of the target.
                if (EndOfStream)
                    break;

            } while (currentPosition < position);

            return totalBytesRead;
        }

        /// <summary>Reads a line of characters from the current stream and increment Position by numbers of read chars.
        /// Does not move position if method does not read character (in case of EOF stream for example).</summary>
        /// <returns>The next line from the input stream.</returns>
        /// <exception cref="ObjectDisposedException">The <see cref="NavigableStreamReader" />  is closed. </exception>
        /// <exception cref="OutOfMemoryException">There is insufficient memory to allocate a buffer for the returned string. </exception>
        /// <exception cref="IOException">An I/O error occurs. </exception>
        public override string ReadLine()
        {
            string line = base.ReadLine();
            if (line != null)
            {
                // Assumes each line ended with CR LF, the record separator data sets write (not
                // Environment.NewLine, which is LF alone off Windows); a file using a different
                // line ending makes the tracked position drift.
                position += CurrentEncoding.GetByteCount(line);
                position += CurrentEncoding.GetByteCount("\r\n");
            }
            return line;
        }
    }
}
