/*
 * A StreamReader that keeps its own byte offset into the file. The constructor starts the offset
 * past a matching encoding preamble. Each ReadLine adds the encoded byte counts of the line and of
 * a newline. Setting Position seeks the underlying stream and drops any buffered text.
 */
using System;
using System.IO;
using System.Text;

namespace PrivaLio.IO
{
    public class PositionableStreamReader : StreamReader
    {
        private long m_Position;

        public PositionableStreamReader(string fileName, Encoding enc)
            : base(fileName, enc)
        {
            if (IsPreamble())
            {
                m_Position = CurrentEncoding.GetPreamble().Length;
            }
        }

        public bool IsPreamble()
        {
            byte[] preamble = CurrentEncoding.GetPreamble();
            bool IsPreamble = true;
            for (int i = 0; i < preamble.Length; i++)
            {
                var b = BaseStream.ReadByte();
                if (preamble[i] != b)
                {
                    IsPreamble = false;
                    break;
                }
            }

            // Rewinds and clears the buffer after the probe bytes were read, which leaves the
            // offset at 0 until the constructor moves it.
            Position = 0;
            return IsPreamble;
        }

        public long Position
        {
            get { return m_Position; }
            set
            {
                BaseStream.Seek(value, SeekOrigin.Begin);
                DiscardBufferedData();
                m_Position = value;
            }
        }

        public override string ReadLine()
        {
            var str = base.ReadLine();
            if (str != null)
            {
                m_Position += CurrentEncoding.GetByteCount(str);
            }

            // Added even when base.ReadLine returned null; e.g. "abc" in UTF-8 with a
            // two-character newline such as CR LF adds 3 + 2 bytes.
            m_Position += CurrentEncoding.GetByteCount(Environment.NewLine);

            return str;
        }
    }
}
