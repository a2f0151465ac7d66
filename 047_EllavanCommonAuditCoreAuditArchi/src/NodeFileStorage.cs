/*
 * Stores audit nodes in a file with one Base64 line per node, and reads them back one line at a
 * time from a saved byte offset. The constructor opens or creates a file named from the buffer
 * number, the read offset and a suffix, and holds it with no sharing. Each read moves the offset
 * kept in FileLocation forward. UpdateFile renames the file so its name carries the new offset,
 * and DeleteFile removes the file. The serializer and deserializer are created on first use and
 * then reused by every later call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Ellavan.AuditCore;
using Ellavan.AuditCore.NodeSerialization;

namespace Ellavan.Common.AuditCore.AuditArchive.Storages {

    /// <summary>
    /// Uses a line of data per <see cref="IACNode"/>, where data is an encoded serialized version of the node.
    /// </summary>
    public sealed class NodeFileStorage : IDataStorage<IACNode>, IDisposable
    {
        /// <summary>
        /// Position is both where the next read starts and part of the file name, so reads and
        /// UpdateFile depend on each other through it.
        /// </summary>
        private FileLocation fileInfo;
        private FileStream fileStream;
        private readonly IStorageErrorHandler readErrorHandler;
        private readonly string fileNameSuffix;
        private IACNodeDeserializer deserializer;
        private IACNodeSerializer serializer;

        public NodeFileStorage(string path, string name, int bufferNum, long position, IStorageErrorHandler handler)
        {
            fileNameSuffix = name;
            readErrorHandler = handler;

            // For bufferNum 3, position 0 and name "audit", the file is 3_0_audit.buf under path.
            fileInfo = new FileLocation { FilePath = Path.Combine(path, GetFileName(bufferNum, position)), BufferNumber = bufferNum, Position = position };

            // FileShare.None blocks other handles from opening the file while this instance holds
            // it open.
            if (File.Exists(fileInfo.FilePath)) {
                fileStream = File.Open(fileInfo.FilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            } else {
                fileStream = File.Open(fileInfo.FilePath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None);
            }

        }

        public void AddItem(IACNode node)
        {
            // Encode a serialized version of the node.
            var nodeBytes = EncodeNode(node);

            // Set write position to next row
            fileStream.Position = fileStream.Length;
            // The stream is moved to its end first because reads leave it at the read offset, and
            // an append must never overwrite unread lines.
            fileStream.Write(nodeBytes, 0, nodeBytes.Length);

            // Write a new line
            nodeBytes = Encoding.UTF8.GetBytes(Environment.NewLine);
            fileStream.Write(nodeBytes, 0, nodeBytes.Length);
            
            FileOps.Flush(fileStream.SafeFileHandle);
        }

        public void AddItems(IEnumerable<IACNode> items)
        {
            if (items == null)
                throw new ArgumentNullException("items");

            // Nodes are gathered in memory so the whole batch is appended with one write and one
            // flush; an empty sequence appends nothing.
            using (var dataStream = new MemoryStream())
            {
                foreach (var node in items)
                {
                    // Encode a serialized version of the node.
                    var nodeBytes = EncodeNode(node);
                    dataStream.Write(nodeBytes, 0, nodeBytes.Length);

                    // Write a new line
                    nodeBytes = Encoding.UTF8.GetBytes(Environment.NewLine);
                    dataStream.Write(nodeBytes, 0, nodeBytes.Length);
                }

                // Set write position to next row
                fileStream.Position = fileStream.Length;
                dataStream.WriteTo(fileStream);
                FileOps.Flush(fileStream.SafeFileHandle);
            }
        }

        public IEnumerable<IACNode> GetItems()
        {
            // Returns a lazy sequence; nothing is read until it is enumerated, and reading starts
            // at the current saved offset.
            return GetItemsIterator();
        }

        public void DeleteFile()
        {
            if (deserializer != null)
                deserializer.Dispose();

            // A delete is tried only when the file is present.
            if (!FileOps.IsMissing(fileInfo.FilePath))
                RetryIOFileDelete(fileInfo.FilePath);
        }

        public void UpdateFile()
        {
            // The stream must be closed before the file can be moved, because it was opened with
            // FileShare.None; this method does not reopen it.
            fileStream.Close();
            // Rename the file
            var newFileInfo = new FileInfo(fileInfo.FilePath);
            // The new name uses the current Position, so after reading two 6-byte lines from
            // offset 0, 3_0_audit.buf becomes 3_12_audit.buf.
            newFileInfo.MoveTo(Path.Combine(newFileInfo.Directory.FullName, GetFileName(fileInfo.BufferNumber, fileInfo.Position)));
            fileInfo.FilePath = newFileInfo.FullName;
        }

        private IEnumerable<IACNode> GetItemsIterator()
        {
            IACNode node;
            while (ReadNextNode(out node))
            {
                // An unreadable line gives a null node, which is skipped while reading goes on.
                if (node != null)
                    yield return node;
                // Reopen the file, which was closed by the reader
                fileStream = File.Open(fileInfo.FilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            // The node read by the call that reported the end of the stream is still returned
            // here.
            if (node != null)
                yield return node;
        }

        /// <summary>
        /// Returns: true if there is more data to read, false if no more data is to be read; node will be null if the line could not be read
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private bool ReadNextNode(out IACNode node)
        {
            node = null;
            // Each call seeks back to the saved offset, because the previous reader moved and
            // closed the stream.
            fileStream.Seek(fileInfo.Position, SeekOrigin.Begin);
            using (var sr = new StreamReader(fileStream))
            {
                string line = null;
                try
                {
                    line = sr.ReadLine();
                    if (!string.IsNullOrEmpty(line))
                        node = DecodeNode(line);
                }
                catch (Exception ex)
                {
                    // A decode failure goes to the handler instead of ending the read, and the
                    // line is still counted so the offset moves past it.
                    readErrorHandler.HandleReadError(ex);
                }
                // A 4-character line with a two-byte newline advances Position by 6 bytes; an
                // empty line leaves it unchanged.
                if(!string.IsNullOrEmpty(line))
                    fileInfo.Position += Encoding.UTF8.GetByteCount(line + Environment.NewLine);
                return !sr.EndOfStream; // If this is the end of the stream, stop further reading
            }
        }

        private IACNode DecodeNode(string encodedNode)
        {
            // Deserialize to nodes.
            var input = Encoding.UTF8.GetBytes(encodedNode);
            var nodes = GetDeserializer().DeserializeAll(input, NodeDeSerializationOpts.None);
            // A line must decode to exactly one node; for any other count, every decoded node is
            // disposed and the throw reaches ReadNextNode's error handler.
            if (nodes.Count == 1)
                foreach (var node in nodes)
                    return node; // the collection has no indexer, so the single node is taken by enumeration
            foreach (var node in nodes)
                node.Dispose();
            throw new InvalidOperationException("Can not read node from file. Node file may be corrupt.");
        }

        /// <summary>
        /// Base64 output contains no newline characters, so each serialized node fits on a single
        /// line.
        /// </summary>
        private byte[] EncodeNode(IACNode node)
        {
            // Serialize to bytes.
            var data = GetSerializer().Serialize(node, NodeSerializationOpts.nsoBinaryBase64, true);
            return data.GetData();
        }

        private IACNodeDeserializer GetDeserializer()
        {
            return deserializer ?? (deserializer = ACNodeFactory.MakeDeserializer(NodeSerializationFormat.nsfBinary));
        }

        private IACNodeSerializer GetSerializer()
        {
            return serializer ?? (serializer = ACNodeFactory.MakeSerializer(NodeSerializationFormat.nsfBinary));
        }

        private string GetFileName(int bufferNum, long position)
        {
            // The invariant culture keeps the numbers in the name the same on every locale.
            return string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2}.buf", bufferNum, position, fileNameSuffix);
        }

        public void Dispose()
        {
            if (deserializer != null)
                deserializer.Dispose();

            fileStream.Dispose();
        }

        private static bool RetryIOFileDelete(string filePath)
        {
            return FileOps.Delete(filePath, filePath + StringResources.GetCachedString(1789676262), OpenFlags.Delete);
        }

        private sealed class FileLocation
        {
            public string FilePath;
            public int BufferNumber;
            public long Position;
        }
    }
}
