using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Ellavan.Common.Compression.Zlib.Deflate;
namespace SCMLib.EventAnalysis.Streams
{
    /// <summary>
    /// Packs objects into small deflate blocks held in memory. Each block is compressed against a
    /// window of sampled objects, so one object can be unpacked later without touching other
    /// blocks. Clear must run before the first Pass, because the streams are only created there.
    /// </summary>
    internal class Packer<T> : IDisposable
    {
        /// <summary>
        /// The key is the pass index of a sampled object, always a multiple of objectsPerBlock. The
        /// value is that object's byte offset in dictStream.
        /// </summary>
        private Dictionary<int, int> dictBlocks = new Dictionary<int, int>();
        // обращение через поля, для ускорения доступа
        private MemoryStream dictStream;
        private MemoryStream zipStream;
        private Inflater inflater = new Inflater(DeflateMode.Speed);
        private Deflater deflater = new Deflater(DeflateMode.Speed);
        private BinaryProvider<T> provider;
        private List<ZipBlock4> zipBlocks = new List<ZipBlock4>();
        private int objectsPerBlock, blocksCount;
        private Queue<ZipObject4<T>> queue = new Queue<ZipObject4<T>>();
        private ZipBlock4 curZipBlock;
        private int passedObjectsCount = 0;
        private int packedSize = 0, packedObjectsCount = 0;
        private int initialCapacity = 20;
        private byte[] buf = new byte[1024];
        private MemoryStream ms = new MemoryStream();
        private int prevStart = 0;
        private TimeSpan prevZipBlockLoadTimes;
        private TimeSpan zipBlockLoadTimes;
        private int prevZipBlockLoadCount;
        private int zipBlockLoadCount;
        public Packer(BinaryProvider<T> p, int opb, int bc)
        {
            provider = p;
            objectsPerBlock = opb;
            blocksCount = bc;
        }
        public ZipObject4<T> Pass(T d, IEqualityComparer<T> comp)
        {
            passedObjectsCount++;
            // The first object and every objectsPerBlock-th one after it is serialized into the
            // dictionary. With opb=10, objects 0, 10, 20 and so on are sampled.
            if ((passedObjectsCount - 1) % objectsPerBlock == 0)
            {
                dictBlocks[passedObjectsCount - 1] = (int)dictStream.Position;
                var data = provider.ToByteArray(d);
                dictStream.Write(data, 0, data.Length);
            }
            var result = new ZipObject4<T>(d, comp);
            queue.Enqueue(result);
            // Packing waits until half a window of samples exists. With opb=10 and bc=8, that is
            // 40 objects.
            if (passedObjectsCount >= (objectsPerBlock * blocksCount) / 2)
            {
                // The whole queue is drained only on a block boundary, so the dictionary window
                // always ends on an existing sample.
                if (passedObjectsCount % objectsPerBlock == 0)
                {
                    while (queue.Count > 0)
                    {
                        int start, end;
                        CalcBlocks(out start, out end);
                        // A finished deflater means the current block's stream is closed, so the
                        // next object needs a fresh block and dictionary.
                        if (deflater.IsFinished || curZipBlock == null)
                        {
                            // создаём новый блок
                            curZipBlock = new ZipBlock4();
                            zipBlocks.Add(curZipBlock);
                            curZipBlock.packedDataOffset = (int)zipStream.Position;
                            curZipBlock.dictBlockOffset = dictBlocks[start];
                            curZipBlock.dictLength = dictBlocks[end] - dictBlocks[start];
                            packedSize = 0;
                            // создаём новый словарь
                            if (prevStart != (start << 16) + end)
                            {
                                prevStart = (start << 16) + end;
                                var swStart = DateTime.UtcNow;
                                prevZipBlockLoadTimes += DateTime.UtcNow - swStart;
                                prevZipBlockLoadCount++;
                            }
                            var sw = DateTime.UtcNow;
                            deflater.Reset();
                            deflater.SetDictionary(dictStream.GetBuffer(), dictBlocks[start], curZipBlock.dictLength);
                            zipBlockLoadTimes += DateTime.UtcNow - sw;
                            zipBlockLoadCount++;
                        }
                        queue.Dequeue().Pack(this);
                        packedObjectsCount++;
                        // Every initialCapacity packed objects, the current block's deflate output
                        // is closed out.
                        if (packedObjectsCount % initialCapacity == 0)
                        {
                            PackObjects(deflater, curZipBlock, zipStream);
                        }
                    }
                }
            }
            return result;
        }
        private void PackObjects(Deflater d, ZipBlock4 b, MemoryStream ms)
        {
            d.Finish();
            while (!d.IsFinished)
            {
                var size = d.Deflate(buf);
                if (size == 0)
                {
                    break;
                }
                ms.Write(buf, 0, size);
                b.packedLength += size;
            }
        }
        /// <summary>
        /// The offset is counted in the block's uncompressed bytes, so Unpack can find the object
        /// after inflating the block. The returned value is the index of the block that holds the
        /// object.
        /// </summary>
        public int Pack(T d, out int offset, out int length)
        {
            offset = packedSize;
            ms.Position = 0;
            length = provider.ToByteArray(d, ms);
            packedSize += length;
            deflater.Reset();
            // Packing uses the block's own dictionary range, and Unpack must set exactly the same
            // range.
            deflater.SetDictionary(dictStream.GetBuffer(), curZipBlock.dictBlockOffset, curZipBlock.dictLength);
            deflater.SetInput(ms.GetBuffer(), 0, length);
            deflater.Flush();
            deflater.Finish();
            while (!deflater.IsFinished)
            {
                var size = deflater.Deflate(buf);
                if (size == 0)
                {
                    break;
                }
                zipStream.Write(buf, 0, size);
                curZipBlock.packedLength += size;
            }
            return zipBlocks.Count - 1;
        }
        /// <summary>
        /// A deflate stream cannot be entered mid-way, so the block is inflated from its start
        /// until offset + length bytes are out.
        /// </summary>
        public T Unpack(int zipBlockIndex, int offset, int length)
        {
            var b = zipBlocks[zipBlockIndex];
            if (b.packedLength <= 0)
            {
                throw new ArgumentOutOfRangeException("b.packedLength", b.packedLength, null);
            }
            inflater.Reset();
            inflater.SetInput(zipStream.GetBuffer(), b.packedDataOffset, b.packedLength);
            var target = offset + length;
            // The scratch buffer only grows and is shared with Pack, so each call overwrites the
            // bytes from the previous one.
            if (ms.Length < target)
            {
                ms.SetLength(target);
                ms.Seek(0, SeekOrigin.Begin);
            }
            int totalBytesRead = 0;
            int bytesRead;
            var dictBlockOffset = b.dictBlockOffset;
            var dictLength = b.dictLength;
            var dict = dictStream.GetBuffer();
            // A block with an empty dictionary range is rejected before SetDictionary is called.
            if (dictLength <= 0)
            {
                throw new ArgumentOutOfRangeException("dictLength", dictLength, null);
            }
            inflater.SetDictionary(dict, dictBlockOffset, dictLength);
            do
            {
                bytesRead = inflater.Inflate(ms.GetBuffer(), totalBytesRead, (int)ms.Length - totalBytesRead);
                totalBytesRead += bytesRead;
            }
            while (bytesRead != 0 && totalBytesRead < target);
            return provider.FromByteArray(ms.GetBuffer(), offset, length);
        }
        /// <summary>
        /// Picks the dictionary window [start, end) in pass indices, trailing the packed count by
        /// half a window. The window never reaches past the latest sample and is clamped at zero.
        /// With opb=10, bc=8, 60 passed and 0 packed, the latest sample is 50, start is -40 and
        /// clamps to 0, and end is capped at 50. Both bounds are multiples of opb, so both are keys
        /// in dictBlocks.
        /// </summary>
        private void CalcBlocks(out int start, out int end)
        {
            var value = (passedObjectsCount - 1) / objectsPerBlock * objectsPerBlock;
            start = packedObjectsCount / objectsPerBlock * objectsPerBlock - objectsPerBlock * blocksCount / 2;
            if (start > value - objectsPerBlock * blocksCount)
            {
                start = value - objectsPerBlock * blocksCount;
            }
            if (start < 0)
            {
                start = 0;
            }
            end = start + objectsPerBlock * blocksCount;
            if (end > value)
            {
                end = value;
            }
        }
        public int PackedSize
        {
            get
            {
                int result = 0;
                foreach (var b in zipBlocks)
                {
                    result += b.packedLength;
                }
                return result;
            }
        }
        /// <summary>
        /// Replaces every stream and empties the blocks, so indices returned earlier stop being
        /// valid.
        /// </summary>
        public void Clear()
        {
            // новые потоки и всё очищают
            if (dictStream != null)
            {
                dictStream.Dispose();
            }
            this.dictStream = new MemoryStream();
            this.dictBlocks.Clear();
            if (zipStream != null)
            {
                zipStream.Dispose();
            }
            this.zipStream = new MemoryStream();
            if (ms != null)
            {
                ms.Dispose();
            }
            ms = new MemoryStream();
            queue.Clear();
            zipBlocks.Clear();
            packedObjectsCount = 0;
            curZipBlock = null;
            if (deflater != null)
            {
                deflater.Reset();
            }
            if (inflater != null)
            {
                inflater.Reset();
            }
        }
        /// <summary>
        /// Fields come back base class first. DeclaredOnly stops inherited fields from being listed
        /// twice, and the recursion ends at object.
        /// </summary>
        public static List<FieldInfo> GetAllFields(Type t, BindingFlags flags)
        {
            if (t == typeof(object))
            {
                return new List<FieldInfo>();
            }
            var result = GetAllFields(t.BaseType, flags);
            result.AddRange(t.GetFields(flags | BindingFlags.DeclaredOnly));
            return result;
        }
        #region IDisposable Members

        bool disposed = false;
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (zipStream != null)
                    {
                        zipStream.Dispose();
                    }
                    if (dictStream != null)
                    {
                        dictStream.Dispose();
                    }
                    if (deflater != null)
                    {
                        deflater.Dispose();
                    }
                    if (inflater != null)
                    {
                        inflater.Dispose();
                    }
                }
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
    /// <summary>
    /// Compares by reference identity only, so equal but separate instances count as different.
    /// </summary>
    internal class RefComparer : IEqualityComparer<object>
    {
        public bool Equals(object x, object y)
        {
            return x == y;
        }

        public int GetHashCode(object obj)
        {
            return obj.GetHashCode();
        }
    }
    
}
