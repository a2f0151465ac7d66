using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.Common.Compression;

namespace SCMLib.Streams.Util.Writers
{
    /// <summary>
    /// Writes items into the entries of a zip archive: PutEntry starts an entry, each Write puts
    /// the item's bytes (from the binary provider) into it. Close or Dispose finishes the archive.
    /// </summary>
    public class ZipWriter<T> : IOutputConveyer<T>, IDisposable
    {
        private readonly IBinaryProvider<T> provider;
        private ZipArchiveStream zip;

        public ZipWriter(string fileName, IBinaryProvider<T> provider)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");
            FullFileName = Path.GetFullPath(fileName);
            this.provider = provider;
            zip = new ZipArchiveStream(FullFileName, CompressionMode.Compress, false);
        }

        public string FullFileName { get; private set; }

        public void PutEntry(string entryName)
        {
            zip.PutNextEntry(new ZipArchiveEntry(entryName, false) { ModifiedTime = DateTime.Now });
        }

        public void Write(T obj)
        {
            byte[] bytes = provider.ToByteArray(obj);
            zip.Write(bytes, 0, bytes.Length);
        }

        public void Flush()
        {
            zip.Flush();
        }

        public void Close()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (zip != null)
            {
                zip.Dispose();
                zip = null;
            }
        }
    }
}
