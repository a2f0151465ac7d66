/*
 * Stream extension helpers: guessing a file's text encoding from its byte order mark, and copying
 * one stream into another through a 32 KB buffer.
 */
using System.IO;
using System.Text;

namespace SCMLib.StateInTime.Library.Common
{
    public static class FileStreamHelper
    {
        private const int MaxBufferSize = 32768;

        public static Encoding DetectEncoding(this FileStream fileStream)
        {
            Encoding result = Encoding.Default;
            // Non-seekable streams are not read at all and get Encoding.Default.
            if (fileStream.CanSeek)
            {
                fileStream.Seek(0, SeekOrigin.Begin);
                var bom = new byte[4];
                // Read may return fewer than four bytes; the unread slots stay zero, so a short
                // file matches no mark.
                fileStream.Read(bom, 0, 4);

                if (bom[0] == 0xef)
                {
                    if (bom[1] == 0xbb && bom[2] == 0xbf)
                    {
                        result = Encoding.UTF8;
                    }
                }
                // Only the first two bytes are tested, so any stream starting FF FE is reported as
                // UTF-16LE.
                if (bom[0] == 0xff && bom[1] == 0xfe)
                {
                    result = Encoding.Unicode; //UTF-16LE
                }

                // Rewinds so the caller reads from the start, byte order mark included.
                fileStream.Seek(0, SeekOrigin.Begin);
            }

            return result;
        }

        public static void CopyTo(this Stream sourceStream, Stream destStream)
        {
            int num;
            var buffer = new byte[MaxBufferSize];
            // Reads until Read returns 0 at end of stream; neither stream is flushed or closed.
            // Stream's own CopyTo instance method takes precedence over this extension when called
            // with instance syntax.
            while ((num = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                destStream.Write(buffer, 0, num);
            }
        }
    }
}
