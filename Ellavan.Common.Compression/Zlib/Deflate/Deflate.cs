using System;

namespace Ellavan.Common.Compression.Zlib.Deflate
{
    /// <summary>
    /// How hard the deflate streams work: Speed packs fastest, Size packs smallest.
    /// </summary>
    public enum DeflateMode
    {
        Speed,
        Default,
        Size
    }

    /// <summary>
    /// Deflate compressor working on buffers, with a preset dictionary (zlib's deflate with
    /// deflateSetDictionary), over SharpZipLib's deflater.
    /// </summary>
    public sealed class Deflater : IDisposable
    {
        private readonly ICSharpCode.SharpZipLib.Zip.Compression.Deflater deflater;

        public Deflater(DeflateMode mode)
        {
            int level = mode == DeflateMode.Speed
                ? ICSharpCode.SharpZipLib.Zip.Compression.Deflater.BEST_SPEED
                : mode == DeflateMode.Size
                    ? ICSharpCode.SharpZipLib.Zip.Compression.Deflater.BEST_COMPRESSION
                    : ICSharpCode.SharpZipLib.Zip.Compression.Deflater.DEFAULT_COMPRESSION;
            deflater = new ICSharpCode.SharpZipLib.Zip.Compression.Deflater(level, false);
        }

        public bool IsFinished
        {
            get { return deflater.IsFinished; }
        }

        public void Reset()
        {
            deflater.Reset();
        }

        public void SetDictionary(byte[] dictionary, int offset, int length)
        {
            deflater.SetDictionary(dictionary, offset, length);
        }

        public void SetInput(byte[] input, int offset, int length)
        {
            deflater.SetInput(input, offset, length);
        }

        public void Flush()
        {
            deflater.Flush();
        }

        public void Finish()
        {
            deflater.Finish();
        }

        /// <summary>
        /// Writes compressed bytes into the buffer and returns how many.
        /// </summary>
        public int Deflate(byte[] output)
        {
            return deflater.Deflate(output);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Deflate decompressor working on buffers, with a preset dictionary, over SharpZipLib's
    /// inflater: the dictionary given before the data is handed over when the stream asks for it.
    /// </summary>
    public sealed class Inflater : IDisposable
    {
        private readonly ICSharpCode.SharpZipLib.Zip.Compression.Inflater inflater;
        private byte[] dictionary;
        private int dictionaryOffset;
        private int dictionaryLength;

        public Inflater(DeflateMode mode)
        {
            inflater = new ICSharpCode.SharpZipLib.Zip.Compression.Inflater(false);
        }

        public void Reset()
        {
            inflater.Reset();
            dictionary = null;
        }

        public void SetInput(byte[] input, int offset, int length)
        {
            inflater.SetInput(input, offset, length);
        }

        public void SetDictionary(byte[] dictionary, int offset, int length)
        {
            this.dictionary = dictionary;
            dictionaryOffset = offset;
            dictionaryLength = length;
        }

        /// <summary>
        /// Writes decompressed bytes into the buffer at the offset and returns how many.
        /// </summary>
        public int Inflate(byte[] output, int offset, int count)
        {
            int read = inflater.Inflate(output, offset, count);
            if (read == 0 && inflater.IsNeedingDictionary && dictionary != null)
            {
                inflater.SetDictionary(dictionary, dictionaryOffset, dictionaryLength);
                read = inflater.Inflate(output, offset, count);
            }
            return read;
        }

        public void Dispose()
        {
        }
    }
}
