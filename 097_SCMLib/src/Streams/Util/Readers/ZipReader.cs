using System;
using System.Collections.Generic;
using Ellavan.Common.Compression;

namespace SCMLib.Streams.Util.Readers
{
    /// <summary>
    /// Reads the items of every entry of a zip archive, entry after entry, through the given
    /// deserializer; each CreateInput opens the archive anew.
    /// </summary>
    public class ZipReader<T> : IInputProvider<T>
    {
        private readonly string fileName;
        private readonly IBinarySerializer2<T> serializer;

        public ZipReader(string fileName, IBinarySerializer2<T> serializer)
        {
            if (serializer == null)
                throw new ArgumentNullException("serializer");
            this.fileName = fileName;
            this.serializer = serializer;
        }

        public string FullFileName
        {
            get { return fileName; }
        }

        public IDisposableInputConveyer<T> CreateInput()
        {
            return new EntriesConveyer(new ZipArchiveStream(fileName, CompressionMode.Decompress, false), serializer);
        }

        private sealed class EntriesConveyer : DisposableInputConveyer<T>
        {
            private readonly ZipArchiveStream zip;
            private readonly IBinarySerializer2<T> serializer;
            private IDisposableInputConveyer<T> entryInput;

            public EntriesConveyer(ZipArchiveStream zip, IBinarySerializer2<T> serializer)
            {
                this.zip = zip;
                this.serializer = serializer;
            }

            /// <summary>
            /// The next item of the current entry, else of the next entry; default at the end.
            /// </summary>
            public override T Read()
            {
                while (true)
                {
                    if (entryInput == null)
                    {
                        if (zip.GetNextEntry() == null)
                            return default(T);
                        entryInput = serializer.GetInputConveyer(zip);
                    }
                    T item = entryInput.Read();
                    if (item != null)
                        return item;
                    entryInput = null;
                }
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    zip.Dispose();
            }
        }
    }
}
