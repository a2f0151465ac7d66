using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Ellavan.Common.AuditCore.AuditArchive.Storages {

    /// <summary>
    /// One buffer file of ByteStorageManager, named name_num_firstTimestamp.audit. Each item is one
    /// line of Base64 text, as NodeFileStorage keeps its nodes.
    /// </summary>
    public sealed class ByteFileStorage : IDataStorage<byte[]>, IDisposable
    {
        private readonly string filePath;
        private readonly IErrorHandler errorHandler;
        private FileStream fileStream;
        private long position;

        public ByteFileStorage(string path, string name, int num, long firstTimestamp, IErrorHandler errorHandler)
        {
            this.errorHandler = errorHandler;
            filePath = Path.Combine(path, string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2}.audit", name, num, firstTimestamp));
            // An existing file keeps its content, so items still to be read survive a restart.
            fileStream = File.Open(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
        }

        public void AddItem(byte[] item)
        {
            AddItems(new[] { item });
        }

        public void AddItems(IEnumerable<byte[]> items)
        {
            if (items == null)
                throw new ArgumentNullException("items");

            var data = new StringBuilder();
            foreach (var item in items)
                data.Append(Convert.ToBase64String(item)).Append(Environment.NewLine);

            var bytes = Encoding.ASCII.GetBytes(data.ToString());
            fileStream.Position = fileStream.Length;
            fileStream.Write(bytes, 0, bytes.Length);
            FileOps.Flush(fileStream.SafeFileHandle);
        }

        /// <summary>
        /// Reads on from where the last call stopped; UpdateFile drops what was read from the file.
        /// </summary>
        public IEnumerable<byte[]> GetItems()
        {
            while (true)
            {
                fileStream.Position = position;
                string line = ReadLine();
                if (line == null)
                    yield break;
                position += line.Length + Environment.NewLine.Length;

                byte[] item = null;
                try
                {
                    item = Convert.FromBase64String(line);
                }
                catch (FormatException ex)
                {
                    errorHandler.HandleReadError(ex);
                }
                if (item != null)
                    yield return item;
            }
        }

        /// <summary>
        /// The items read so far leave the file, so a storage opened on it later starts at the
        /// first item not yet taken.
        /// </summary>
        public void UpdateFile()
        {
            var rest = new byte[fileStream.Length - position];
            fileStream.Position = position;
            fileStream.Read(rest, 0, rest.Length);
            fileStream.SetLength(0);
            fileStream.Write(rest, 0, rest.Length);
            FileOps.Flush(fileStream.SafeFileHandle);
            position = 0;
        }

        public void DeleteFile()
        {
            fileStream.Dispose();
            if (!FileOps.IsMissing(filePath))
                File.Delete(filePath);
        }

        public void Dispose()
        {
            fileStream.Dispose();
        }

        /// <summary>
        /// One line of ASCII text without its newline, or null at the end of the file; a last line
        /// without its newline is not a whole item yet.
        /// </summary>
        private string ReadLine()
        {
            var line = new StringBuilder();
            int b;
            while ((b = fileStream.ReadByte()) != -1)
            {
                if (b == '\n')
                    return line.ToString().TrimEnd('\r');
                line.Append((char)b);
            }
            return null;
        }
    }
}
