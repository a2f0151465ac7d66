/*
 * Wraps a TextReader and replaces each configured character with a numeric character reference.
 * FillBuffer reads one source character into a small buffer, holding either the character itself
 * or its replacement text. Read hands out the buffered characters one at a time, and ReadBlock is
 * built on Read. Peek always returns -1, and ReadLine and ReadToEnd throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace FSCRLib.EventLogManagement
{
    internal class WellFormingTextReader : TextReader
    {
        private TextReader reader;

        private List<Char> buffer = new List<Char>();

        /// <summary>
        /// Index of the last character returned from buffer; -1 means none has been returned yet.
        /// </summary>
        private Int32 position = -1;

        private Dictionary<Char, String> replacements = new Dictionary<Char, String>();

        public WellFormingTextReader(TextReader reader, ICollection<Int32> invalidXmlCharacters)
        {
            this.reader = reader;
            foreach (Int32 invalidCode in invalidXmlCharacters)
            {
                // The code is written as four lowercase hex digits without an x prefix; for
                // example, 0x1F becomes "&#001f;".
                this.replacements[(Char)invalidCode] = string.Format(CultureInfo.InvariantCulture, "&#{0};", invalidCode.ToString("x4", CultureInfo.InvariantCulture));
            }
        }

        public override Int32 Read()
        {
            // A refill happens only after every character of the current buffer has been returned;
            // -1 signals the end of the source.
            if (this.position >= this.buffer.Count - 1 && !this.FillBuffer())
                return -1;

            return this.buffer[++this.position];
        }

        public override Int32 ReadBlock(Char[] buffer, Int32 index, Int32 count)
        {
            Int32 i = 0;
            for (; i < count; ++i)
            {
                Int32 c = Read();
                if (c == -1)
                    break;
                buffer[index + i] = (Char)c;
            }

            // Fewer than count characters are returned only when the source ends.
            return i;
        }

        public override Int32 Peek()
        {
            return -1;
        }

        public override String ReadLine()
        {
            throw new NotSupportedException();
        }

        public override String ReadToEnd()
        {
            throw new NotSupportedException();
        }

        private Boolean FillBuffer()
        {
            this.ClearBuffer();
            Int32 nextChar = this.reader.Read();
            if (nextChar == -1)
                return false;
            String replacement;
            if (!this.replacements.TryGetValue((Char)nextChar, out replacement))
            {
                this.buffer.Add((Char)nextChar);
            }
            else
            {
                this.buffer.AddRange(replacement.ToCharArray());
            }
            return true;
        }

        private void ClearBuffer()
        {
            this.buffer.Clear();
            this.position = -1;
        }
    }
}
