namespace Ellavan.Spa.Common
{
    using System;
    using System.IO;
    using System.Text;

    public static class StreamUtils
    {
        /// <summary>
        /// Copies the rest of the source into the destination with a buffer of the given size.
        /// </summary>
        public static void CopyTo(Stream source, Stream destination, int bufferSize)
        {
            CopyTo(source, destination, new byte[bufferSize]);
        }

        /// <summary>
        /// Copies the rest of the source into the destination through the given buffer.
        /// </summary>
        public static void CopyTo(this Stream source, Stream destination, byte[] buffer)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }

            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Reads byte by byte up to the separator and returns what came before it; the source is
        /// left just past the separator (or at its end, when there is none).
        /// </summary>
        public static Stream ReadLine(Stream source, byte[] separator)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (separator == null)
            {
                throw new ArgumentNullException("separator");
            }

            var line = new MemoryStream();
            int value;
            while ((value = source.ReadByte()) >= 0)
            {
                line.WriteByte((byte)value);
                if (EndsWith(line, separator))
                {
                    line.SetLength(line.Length - separator.Length);
                    break;
                }
            }

            line.Position = 0;
            return line;
        }

        /// <summary>
        /// Writes the text in the given encoding, without a preamble.
        /// </summary>
        public static void Write(Stream stream, string value, Encoding encoding)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }

            byte[] bytes = encoding.GetBytes(value);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static bool EndsWith(MemoryStream stream, byte[] tail)
        {
            if (tail.Length == 0 || stream.Length < tail.Length)
            {
                return false;
            }

            byte[] buffer = stream.GetBuffer();
            long start = stream.Length - tail.Length;
            for (int i = 0; i < tail.Length; ++i)
            {
                if (buffer[start + i] != tail[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
