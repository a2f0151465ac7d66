/*
 * Streams the lines of a compressed snapshot dump, either a gzip file or the first entry of a zip
 * archive, as strings. The file is opened lazily on the first Read. Reset, Close and Dispose all
 * release the streams and clear the initialized flag. A later Read therefore reopens the file and
 * starts again from the first line.
 */
using System;
using SCMLib.ServerSessions;
using System.IO;
using SCMLib.EventAnalysis.Streams;
using Ellavan.Common.Compression;

namespace SCMLib.WMIObjects
{
    public class SnapshotDumpReader : InputConveyer<string>, IDisposable
    {
        public SnapshotDumpReader(string snapshotDir, SystemSnapshotFile snapshot)
        {
            this.snapshotDir = snapshotDir;
            this.snapshot = snapshot;
        }

        private Stream fs;
        private readonly SystemSnapshotFile snapshot;
        private readonly string snapshotDir;
        private StreamReader sr;
        private bool initialized = false;

        /// <summary>
        /// Runs on every Read, but opens the file only while the reader is not initialized.
        /// </summary>
        private void Initialize()
        {
            if (initialized) return;            
            string path = Funcs.Combine(snapshotDir, this.snapshot.FileName);
            switch (this.snapshot.FileType)
            {
                case SnapshotFileType.File:
                    fs = new GZipStream(path, CompressionMode.Decompress);
                    break;
                case SnapshotFileType.Archive:
                    // The archive stream must be moved to its first entry before reading. An empty
                    // archive, or one whose first entry is a directory, is rejected.
                    fs = new ZipArchiveStream(path, CompressionMode.Decompress);                    
                    var zaentry = ((ZipArchiveStream)fs).GetNextEntry();                    
                    if (zaentry == null || zaentry.IsDirectory) throw new ArgumentException();
                    break;
                default: throw new ArgumentException(string.Format("Unknown snapshotFileType = '{0}'", snapshot.FileType));
            }
            sr = new StreamReader(fs, Globals.EncodingDumpFile);
            initialized = true;
        }



        public string Read()
        {
            Initialize();
            // Returns null once the decompressed content is exhausted, as StreamReader.ReadLine
            // does.
            return sr.ReadLine();
        }

        public void Reset()
        {
            Close();
        }

        public void Close()
        {
            Dispose();
        }

        #region IDisposable Members

        public void Dispose()
        {            
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {                
                if (sr != null) sr.Dispose();
                if (fs != null) fs.Dispose();                
            }
            // Cleared even when disposing is false, so the next Read builds new streams.
            initialized = false;
        }

        #endregion
    }
}
