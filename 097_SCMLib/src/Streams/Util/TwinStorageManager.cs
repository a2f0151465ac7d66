using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.Common.AuditCore.AuditArchive.Storages;
using SCMLib.Storage;

namespace SCMLib.Streams.Util
{
    /// <summary>
    /// A queue of serialized items kept in files, so it survives a restart: items are written into the
    /// writer files (WriterChunkSize a file) and moved into the reader files (ReaderChunkSize a file,
    /// at most MoveChunkSize a move), from which they are read; items read are gone once Update
    /// confirms them, and read again after a restart if it did not.
    /// </summary>
    public class TwinStorageManager : IDisposable
    {
        private readonly NodeStringStorageManager writer;
        private readonly NodeStringStorageManager reader;
        private readonly object sync = new object();
        private readonly List<IDataStorage<byte[]>> readStorages = new List<IDataStorage<byte[]>>();
        private readonly HashSet<IDataStorage<byte[]>> exhausted = new HashSet<IDataStorage<byte[]>>();

        public TwinStorageManager(string path, bool reverseRead, IErrorHandler errorHandler)
        {
            writer = new NodeStringStorageManager(Path.Combine(path, "Writer"), "w", false, errorHandler);
            reader = new NodeStringStorageManager(Path.Combine(path, "Reader"), "r", reverseRead, errorHandler);
        }

        public int WriterChunkSize { get; set; } = 500;

        public int ReaderChunkSize { get; set; } = 500;

        public int MoveChunkSize { get; set; } = 500;

        /// <summary>
        /// When set, a read that finds the reader files empty first moves the written items over.
        /// </summary>
        public bool AutoMoveItems { get; set; }

        public bool IsReaderEmpty
        {
            get
            {
                lock (sync)
                    return !ReaderStorages().Any(s => !exhausted.Contains(s));
            }
        }

        public bool IsEmpty
        {
            get
            {
                lock (sync)
                    return IsReaderEmpty && !WriterStorages().Any();
            }
        }

        public void AddItems(ICollection<byte[]> items)
        {
            lock (sync)
            {
                foreach (var chunk in Chunks(items, WriterChunkSize))
                {
                    var storage = writer.CreateStorage();
                    storage.AddItems(chunk);
                }
            }
        }

        /// <summary>
        /// Moves up to MoveChunkSize written items, oldest first, into new reader files.
        /// </summary>
        public void MoveItems()
        {
            lock (sync)
            {
                var moved = new List<byte[]>();
                foreach (var storage in WriterStorages().ToList())
                {
                    if (moved.Count >= MoveChunkSize)
                        break;
                    moved.AddRange(storage.GetItems());
                    if (!writer.RemoveOldStorage(storage))
                        writer.RemoveNewStorage(storage);
                }
                foreach (var chunk in Chunks(moved, ReaderChunkSize))
                    reader.CreateStorage().AddItems(chunk);
            }
        }

        /// <summary>
        /// The next items to read, up to count; they stay in the queue until Update.
        /// </summary>
        public ICollection<byte[]> GetItems(int count)
        {
            lock (sync)
            {
                if (AutoMoveItems && IsReaderEmpty)
                    MoveItems();

                var result = new List<byte[]>();
                foreach (var storage in ReaderStorages().Where(s => !exhausted.Contains(s)).ToList())
                {
                    if (result.Count >= count)
                        break;
                    if (!readStorages.Contains(storage))
                        readStorages.Add(storage);
                    using (var items = storage.GetItems().GetEnumerator())
                    {
                        bool more = true;
                        while (result.Count < count && (more = items.MoveNext()))
                            result.Add(items.Current);
                        if (!more)
                            exhausted.Add(storage);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Confirms the items read: files read to the end are deleted, the others remember how far
        /// they were read.
        /// </summary>
        public void Update()
        {
            lock (sync)
            {
                foreach (var storage in readStorages)
                {
                    if (exhausted.Contains(storage))
                    {
                        if (!reader.RemoveOldStorage(storage))
                            reader.RemoveNewStorage(storage);
                    }
                    else
                    {
                        storage.UpdateFile();
                    }
                }
                readStorages.Clear();
                exhausted.Clear();
            }
        }

        private IEnumerable<IDataStorage<byte[]>> ReaderStorages()
        {
            return reader.GetOldStorage().Concat(reader.GetNewStorage());
        }

        private IEnumerable<IDataStorage<byte[]>> WriterStorages()
        {
            return writer.GetOldStorage().Concat(writer.GetNewStorage());
        }

        private static IEnumerable<List<byte[]>> Chunks(IEnumerable<byte[]> items, int size)
        {
            var chunk = new List<byte[]>();
            foreach (var item in items)
            {
                chunk.Add(item);
                if (chunk.Count >= Math.Max(1, size))
                {
                    yield return chunk;
                    chunk = new List<byte[]>();
                }
            }
            if (chunk.Count > 0)
                yield return chunk;
        }

        public void Dispose()
        {
            writer.Dispose();
            reader.Dispose();
        }
    }
}
